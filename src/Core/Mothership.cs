using System;
using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core;

/// <summary>
/// The stock ship grown 1.5 times about Pivot; its controls and furniture keep their own size and
/// move (MoveDeltas) to keep their place against the grown walls.
/// </summary>
public static class Mothership
{
    /// <summary>How many times the stock ship grows.</summary>
    public const float K = 1.5f;
    /// <summary>Within this of a wall an object counts as standing against it.</summary>
    const float Reach = 1f;
    /// <summary>A box whose bottom lies below this stands on the floor.</summary>
    const float OnFloor = .15f;

    /// <summary>
    /// The stock room's centre in x and z (the centreline z -6.67 that every Catalog hull shares)
    /// at floor height: heights grow from the floor, as Festive's grown ceiling 4.55·1.5 says,
    /// and the room grows evenly towards the door and the front and to both sides.
    /// </summary>
    public static Vec3 Pivot => new Vec3(Vanilla.InnerRoom.Center.X, 0, Vanilla.InnerRoom.Center.Z);

    public static Vec3 Grow(Vec3 p) => Pivot + (p - Pivot) * K;

    static Box3 Grow(Box3 b) => Box3.FromMinMax(Grow(b.Min), Grow(b.Max));

    public static Box3 Room => Grow(Vanilla.InnerRoom);

    /// <summary>
    /// The stock strict room grown. It was not captured (VanillaBoxes lists only its path), so it
    /// is the inner room inset 0.6 in x and z, as Reseat takes it for the stock ship.
    /// </summary>
    public static Box3 StrictRoom => Grow(new Box3(Vanilla.InnerRoom.Center, Vanilla.InnerRoom.Size - new Vec3(1.2f, 0, 1.2f)));

    /// <summary>
    /// The stock rack point moved like the furniture: against the grown wall with its gap kept, at
    /// its grown place along the wall, and at its own height, since the suits keep their size.
    /// </summary>
    public static Vec3 SuitRack
    {
        get
        {
            var r = Vanilla.SuitRackOffset;
            var d = Shift(new Box3(r, default));
            return new Vec3(r.X + d.X, r.Y, r.Z + d.Z);
        }
    }

    /// <summary>The bounding box of the boxes (default for none).</summary>
    public static Box3 Union(IEnumerable<Box3> boxes)
    {
        bool any = false;
        float x0 = 0, y0 = 0, z0 = 0, x1 = 0, y1 = 0, z1 = 0;
        foreach (var b in boxes)
        {
            Vec3 lo = b.Min, hi = b.Max;
            if (!any) { x0 = lo.X; y0 = lo.Y; z0 = lo.Z; x1 = hi.X; y1 = hi.Y; z1 = hi.Z; any = true; continue; }
            x0 = Math.Min(x0, lo.X); y0 = Math.Min(y0, lo.Y); z0 = Math.Min(z0, lo.Z);
            x1 = Math.Max(x1, hi.X); y1 = Math.Max(y1, hi.Y); z1 = Math.Max(z1, hi.Z);
        }
        return Box3.FromMinMax(new Vec3(x0, y0, z0), new Vec3(x1, y1, z1));
    }

    /// <summary>
    /// How far each stock object of VanillaBoxes.All moves on the grown ship. An object moves
    /// with its group (a driven object with its Anchors companions and riders), so the start
    /// lever, which has no bounds of its own, stays on its panel. The delta is Grow(a) - a for
    /// an anchor point a of the group's bounds (Shift). Objects boundsOf knows nothing of in
    /// their whole group are left out.
    /// </summary>
    public static Dictionary<string, Vec3> MoveDeltas(Func<string, Box3?> boundsOf)
    {
        var deltas = new Dictionary<string, Vec3>();
        foreach (var group in VanillaBoxes.All.Keys.GroupBy(Head))
        {
            var boxes = group.Select(boundsOf).Where(b => b.HasValue).Select(b => b.Value).ToList();
            if (boxes.Count == 0) continue;
            var delta = Shift(Union(boxes));
            foreach (var path in group) deltas[path] = delta;
        }
        return deltas;
    }

    static string Head(string path) =>
        Anchors.Riders.TryGetValue(path, out var r) ? r.Drives
            : Anchors.Driven.FirstOrDefault(d => Anchors.For(d).Companions.Contains(path)) ?? path;

    /// <summary>
    /// Grow(a) - a, where a is chosen per axis: in x and z the wall the box stands against
    /// (within Reach, the stock walls from Vanilla.InnerRoom's ends and Festive.VanillaWalls), so
    /// its gap to the grown wall stays, else its centre, which keeps its share of the room; in y
    /// the floor for a box standing on it (no lift), else its centre, so things on the desk, on
    /// the walls and under the ceiling ride up with the grown surface they sit on.
    /// </summary>
    static Vec3 Shift(Box3 b)
    {
        var (lo0, hi0) = Festive.VanillaWalls(b.Min.X);
        var (lo1, hi1) = Festive.VanillaWalls(b.Max.X);
        var a = new Vec3(
            Pick(b.Min.X, b.Max.X, Vanilla.InnerRoom.Min.X, Vanilla.InnerRoom.Max.X),
            b.Min.Y < OnFloor ? 0 : b.Center.Y,
            Pick(b.Min.Z, b.Max.Z, Math.Min(lo0, lo1), Math.Max(hi0, hi1)));
        return Grow(a) - a;
    }

    static float Pick(float min, float max, float wallLo, float wallHi)
    {
        float lo = min - wallLo, hi = wallHi - max;
        return Math.Min(lo, hi) > Reach ? (min + max) / 2 : lo < hi ? wallLo : wallHi;
    }
}
