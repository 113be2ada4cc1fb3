using System.Linq;

namespace NewShip.Core;

/// <summary>
/// Where the horn's mesh and its pull cord go on each hull, in ship space. The mesh stands out
/// from the front (+x) face of its panel by Standoff (Audit.HornTouchesPanel checks it).
/// </summary>
public static class HornLayout
{
    // The pivot lies 0.1501 out from the face; its back then sits 0.11 into the panel (Audit).
    static readonly Vec3 Standoff = new Vec3(0.1501f, 0, 0);

    /// <summary>The centre of a box's front (+x) face.</summary>
    static Vec3 Face(Box3 b) => new Vec3(b.Max.X, b.Center.Y, b.Center.Z);

    /// <summary>
    /// The stock mount face: the centre of the front (+x) face of the stock shell, ShipInside,
    /// the piece that plays the part of the other hulls' front walls (see Host).
    /// </summary>
    public static Vec3 VanillaFace => Face(VanillaBoxes.Inventory.First(p => p.Path == "ShipInside").Box);

    /// <summary>
    /// The stock cord hangs from the room's top (Vanilla.InnerRoom) 0.1 inside the front wall,
    /// midway along it between the monitor wall (Cube.001, to z -6.178) and the bunkbeds (from
    /// z -4.861), the free stretch of that wall in VanillaBoxes.All.
    /// </summary>
    static Vec3 VanillaCord => new Vec3(Vanilla.InnerRoom.Max.X - .1f, Vanilla.InnerRoom.Max.Y, (-6.178f + -4.861f) / 2);

    // The panel each built hull's horn mounts on: its front wall (the Mule's is called rear).
    static string Host(HullId id) => id switch
    {
        HullId.Haulback => "front", HullId.BattleBus => "COL_front", HullId.Lantern => "nose", _ => "rear",
    };

    /// <summary>The horn mesh: off the centre of its panel's front face (Mothership: the grown stock face).</summary>
    public static Vec3 MeshPivot(HullId id)
    {
        if (id == HullId.Vanilla) return VanillaFace + Standoff;
        if (id == HullId.Mothership) return Mothership.Grow(VanillaFace) + Standoff;
        return Face(Catalog.Get(id).Interior.Single(s => s.Name == Host(id)).Box) + Standoff;
    }

    /// <summary>
    /// The cord: the stock spot, grown on the Mothership (it hangs from the grown ceiling inside
    /// the grown front wall), and on the other hulls at the stock offset from the mesh.
    /// </summary>
    public static Vec3 CordPivot(HullId id) =>
        id == HullId.Vanilla ? VanillaCord
        : id == HullId.Mothership ? Mothership.Grow(VanillaCord)
        : MeshPivot(id) + (VanillaCord - MeshPivot(HullId.Vanilla));
}
