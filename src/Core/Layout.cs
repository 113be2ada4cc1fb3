using System;
using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core;

/// <summary>
/// The rules that carry a stock object's captured boxes (VanillaBoxes.All) onto a hull's socket,
/// shared by Audit and Festive, plus the box tests the decorations use.
/// </summary>
public static class Layout
{
    public sealed class Piece
    {
        public readonly string Name;
        public readonly PartKind Kind;
        public readonly Box3 Box;
        /// <summary>A solid furniture body (mesh or collider) that decorations keep out of.</summary>
        public readonly bool Body;
        public Piece(string name, PartKind kind, Box3 box, bool body) { Name = name; Kind = kind; Box = box; Body = body; }
    }

    // Parts that move when used: the lever handles, the light switch's toggle, the vent's hinged
    // cover and the closet's two open doors (StorageCloset/Cube.000 and Cube.002, each with its
    // own door trigger "Cube" under it). Matched on the part's full path.
    static readonly string[] Swinging =
    {
        "HangarDoorLever", "MagnetLever/LeverSwitchHandle", "LightSwitchContainer/LightSwitch/Switch",
        "VentEntrance/Hinge", "StorageCloset/Cube.000", "StorageCloset/Cube.002",
    };

    static bool Under(string path, string root) => path == root || path.StartsWith(root + "/");

    static bool Same(Box3 a, Box3 b) => a.Min.Near(b.Min, 1e-4f) && a.Max.Near(b.Max, 1e-4f);

    /// <summary>
    /// A part's full path under the ship: the Inventory piece under the object with the same box
    /// (both tables hold the same numbers), else the object's path joined with the part's name.
    /// </summary>
    static string PathOf(string obj, Part p) =>
        VanillaBoxes.Inventory.FirstOrDefault(i => Under(i.Path, obj) && Same(i.Box, p.Box))?.Path
        ?? (obj == p.Name || obj.EndsWith("/" + p.Name) ? obj : obj + "/" + p.Name);

    /// <summary>
    /// Never met in play: scan nodes and the build-mode placement helpers (PlacementCollider,
    /// PlacementBounds, PlacementBlocker), by name, and unnamed pieces on their layers (22 scan
    /// nodes, 26 placement colliders, 27 blockers), e.g. FileCabinet/Cube (2).
    /// </summary>
    public static bool Ghost(Part p) =>
        p.Name.StartsWith("ScanNode") || p.Name.StartsWith("Placement")
        || p.Kind != PartKind.Mesh && VanillaBoxes.Inventory.Any(i => i.Kind != PartKind.Mesh && (i.Layer is 22 or 26 or 27) && Same(i.Box, p.Box));

    /// <summary>Does this part of the object at path move when used (see Swinging)?</summary>
    public static bool Swing(string path, Part p)
    {
        var full = PathOf(path, p);
        return Swinging.Any(r => Under(full, r));
    }

    /// <summary>
    /// The bounds of the object's own body: its parts met in play, riders left out, still ones if
    /// it has any, meshes if it has any. The closet's open doors and the riding monitor screen
    /// thus stay out of the closet's and the monitor wall's bounds.
    /// </summary>
    static Box3? BodyOf(string drives)
    {
        if (drives == null || !VanillaBoxes.All.TryGetValue(drives, out var o)) return null;
        var ps = o.Parts.Where(p => !Ghost(p) && !Anchors.Riders.ContainsKey(PathOf(drives, p))).ToList();
        var still = ps.Where(p => !Swing(drives, p)).ToList();
        if (still.Count > 0) ps = still;
        var mesh = ps.Where(p => p.Kind == PartKind.Mesh).ToList();
        if (mesh.Count > 0) ps = mesh;
        return ps.Count > 0 ? Mothership.Union(ps.Select(p => p.Box)) : (Box3?)null;
    }

    /// <summary>
    /// The point a Floor object's socket stands for: the centre of its body's footprint, at floor
    /// height (y 0). Not the object's transform pivot: the Terminal's pivot is 1.0 up and the
    /// closet's sits on a corner, while the Catalog's floor sockets stand on the floor and keep
    /// half a body's depth from the wall (Closet 0.51, Terminal 0.99, Bunks 0.8 x scale).
    /// Null for an object never captured.
    /// </summary>
    public static Vec3? VanillaPivot(string drives) =>
        BodyOf(drives) is { } b ? new Vec3(b.Center.X, 0, b.Center.Z) : (Vec3?)null;

    /// <summary>
    /// The point a Mount object turns and scales about: the centre of its body. The Catalog's
    /// monitor sockets give half the wall's depth times the scale from the wall (0.91 at 0.8,
    /// 0.858 at 0.75) and land it between the bus's dashboard top (1.05) and wall top (3.35);
    /// its pivot, on the top corner, would put it through the floor. For the other mounts the
    /// centre lies within 0.1 of the pivot. A plain Node (the ceiling lights) turns about its
    /// transform pivot, which the Catalog's light sockets match (lamp tops at the socket).
    /// </summary>
    public static Vec3? Anchor(string drives)
    {
        var kind = Anchors.For(drives).Kind;
        if (kind == AnchorKind.Floor) return VanillaPivot(drives);
        if (kind == AnchorKind.Node)
            return drives != null && VanillaBoxes.All.TryGetValue(drives, out var o) ? o.Pivot : (Vec3?)null;
        return BodyOf(drives)?.Center;
    }

    /// <summary>
    /// How a socket carries its object, as Audit.Follow moves it: the stock point that lands on
    /// the socket (Anchor, or a camera's captured pose; null when not captured), the turn about it
    /// from the stock yaw to the socket's, and the scale. A Floor object only shifts (no turn, scale 1).
    /// </summary>
    public static Vec3? Pose(Socket s, out float turn, out float scale)
    {
        var anchor = Anchors.For(s.Drives);
        Vec3? pivot = null; float yaw = anchor.VanillaYaw;
        if (anchor.Kind != AnchorKind.Camera) pivot = Anchor(s.Drives);
        else if (VanillaBoxes.Cameras.TryGetValue(s.Drives, out var c)) { pivot = c.Pos; yaw = c.YawDeg; }
        bool floor = anchor.Kind == AnchorKind.Floor;
        turn = floor ? 0 : Anchors.Turn(yaw, s.Yaw);
        scale = floor ? 1 : s.Scale;
        return pivot;
    }

    /// <summary>
    /// Anchors.Move on each corner, the offset from the pivot scaled first, boxed again
    /// axis-aligned.
    /// </summary>
    public static Box3 Move(Box3 box, Vec3 pivot, Vec3 socketPos, float turnDeg, float scale)
    {
        var corners = new List<Box3>();
        for (int i = 0; i < 8; i++)
        {
            var c = new Vec3((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z);
            corners.Add(new Box3(Anchors.Move(pivot + (c - pivot) * scale, pivot, socketPos, turnDeg), default));
        }
        return Mothership.Union(corners);
    }

    /// <summary>
    /// The socket's object with its companions and riders, moved onto the socket (Pose). Only
    /// parts met in play (not Ghost, not Swing), as Festive's stock room keeps them; Body is set
    /// for meshes and colliders, not triggers.
    /// </summary>
    public static IEnumerable<Piece> Place(Socket s)
    {
        var list = new List<Piece>();
        var d = s.Drives;
        if (d == null || d.StartsWith("StartOfRound.") || d.Contains("(unchanged)")) return list;
        var pivot = Pose(s, out float turn, out float scale);
        if (pivot == null) return list;
        var members = new[] { d }.Concat(Anchors.For(d).Companions).Concat(Anchors.RidersOf(d));
        foreach (var m in members)
        {
            if (!VanillaBoxes.All.TryGetValue(m, out var o)) continue;
            var push = Anchors.Push(m);
            foreach (var p in o.Parts)
            {
                // A part under another socket's rider moves with that socket, not this one.
                var rider = Anchors.Riders.Keys.FirstOrDefault(r => Under(PathOf(m, p), r));
                if (rider != null && Anchors.Riders[rider].Drives != d) continue;
                if (Ghost(p) || Swing(m, p)) continue;
                var box = Move(new Box3(p.Box.Center + push, p.Box.Size), pivot.Value, s.Pos, turn, scale);
                list.Add(new Piece(p.Name, p.Kind, box, p.Kind is PartKind.Mesh or PartKind.Solid or PartKind.Body));
            }
        }
        return list;
    }

    /// <summary>
    /// The boxes of n suits on the hull's rack, suit i at SuitRackStart + SuitRackDir · 0.18·i.
    /// A suit hangs 1.9 below its hook and rises 0.2 above it, reaches 0.1 behind the rack and
    /// 0.6 in front of it, and 0.3 to either side along it: Festive's stock rack box
    /// (hook line plus 0.3 at each end), cut per suit.
    /// </summary>
    public static List<Box3> Suits(HullSpec hull, int count)
    {
        var dir = hull.SuitRackDir;
        float yaw = Anchors.YawOf(dir);
        var shape = Box3.FromMinMax(new Vec3(-.3f, -1.9f, -.1f), new Vec3(.3f, .2f, .6f));
        var suits = new List<Box3>();
        for (int i = 0; i < count; i++)
            suits.Add(Move(shape, default, hull.SuitRackStart + dir * (Vanilla.SuitSpacing * i), yaw, 1));
        return suits;
    }

    /// <summary>How deep the boxes overlap: the smallest per-axis overlap; 0 or less when apart.</summary>
    public static float Overlap(Box3 a, Box3 b) => Math.Min(
        Math.Min(Math.Min(a.Max.X, b.Max.X) - Math.Max(a.Min.X, b.Min.X), Math.Min(a.Max.Y, b.Max.Y) - Math.Max(a.Min.Y, b.Min.Y)),
        Math.Min(a.Max.Z, b.Max.Z) - Math.Max(a.Min.Z, b.Min.Z));

    /// <summary>Does the segment a→b pass through the box grown by margin on every side (slab test)?</summary>
    public static bool SegmentHits(Vec3 a, Vec3 b, Box3 box, float margin)
    {
        float[] o = { a.X, a.Y, a.Z }, d = { b.X - a.X, b.Y - a.Y, b.Z - a.Z };
        float[] lo = { box.Min.X - margin, box.Min.Y - margin, box.Min.Z - margin };
        float[] hi = { box.Max.X + margin, box.Max.Y + margin, box.Max.Z + margin };
        float t0 = 0, t1 = 1;
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(d[i]) < 1e-9f)
            {
                if (o[i] < lo[i] || o[i] > hi[i]) return false;
                continue;
            }
            float ta = (lo[i] - o[i]) / d[i], tb = (hi[i] - o[i]) / d[i];
            t0 = Math.Max(t0, Math.Min(ta, tb));
            t1 = Math.Min(t1, Math.Max(ta, tb));
            if (t0 > t1) return false;
        }
        return true;
    }
}
