namespace NewShip.Core;

/// <summary>Where bought fixtures go on a hull (ship space): the teleporter buttons and the cozy lights.</summary>
public static class PurchasedFixtures
{
    /// <summary>
    /// The Mothership's desk change measured at the start lever: how far the lever stands from
    /// its stock spot (its captured pivot), which is the move the grown desk's kit made
    /// (Mothership.MoveDeltas gives the lever's group one delta). The buttons on the desk follow.
    /// </summary>
    public static Vec3 DeskDelta(Vec3 leverShipPos) => leverShipPos - VanillaBoxes.All["StartGameLever"].Pivot;

    /// <summary>
    /// The teleporter's button pad on the lever's control panel (ControlPanelWTexture, which moves
    /// with the lever): over the panel's middle in x, on its top, 0.25 in from either end along
    /// it, the teleporter at the +z end and the inverse one at the -z end (the end nearer the
    /// hangar door lever). Offsets are the stock ones from VanillaBoxes, relative to the lever's
    /// anchor, turned and scaled onto the hull's "Lever" socket like the lever itself.
    /// </summary>
    public static Vec3 ConsoleButton(HullSpec hull, bool inverse)
    {
        var lever = Layout.Anchor("StartGameLever").Value;
        var panel = VanillaBoxes.All["ControlPanelWTexture"].Parts[0].Box;
        var off = new Vec3(panel.Center.X - lever.X, panel.Max.Y - lever.Y, (inverse ? -1 : 1) * (panel.Size.Z / 2 - .25f));
        var s = hull.Socket("Lever");
        if (s == null) return lever + off;
        return s.Pos + Anchors.TurnY(off * s.Scale, Anchors.Turn(Anchors.For("StartGameLever").VanillaYaw, s.Yaw));
    }

    /// <summary>
    /// A cozy light strand along the top of one long wall (the low-z wall first, the high-z one
    /// second), mid-way along the room and 0.1 off the wall: 0.15 under the ceiling there, which
    /// is the lowest interior solid above head height over that spot, else the hull's ceiling.
    /// </summary>
    public static Vec3 CozyStrand(HullSpec hull, bool second)
    {
        var room = hull.Room;
        float x = room.Center.X, z = second ? room.Max.Z - .1f : room.Min.Z + .1f;
        float top = hull.CeilingAt(z);
        foreach (var w in hull.Interior)
        {
            var b = w.Box;
            if (b.Min.Y > Festive.Headroom && b.Min.Y < top && b.Min.X <= x && x <= b.Max.X && b.Min.Z <= z && z <= b.Max.Z)
                top = b.Min.Y;
        }
        return new Vec3(x, top - .15f, z);
    }
}
