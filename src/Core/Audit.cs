using System;
using System.Collections.Generic;
using System.Linq;
namespace NewShip.Core;

/// <summary>
/// Every stock interior piece of the ship, paired with what will happen to it on a given hull,
/// decided once so the plan, the collider approximation and the exported file agree about it.
/// </summary>
public static class Audit
{
    public enum Fate { Moved, Hidden, CollidersOff, Off, Porch, Unseen, Kept }

    public sealed class Result
    {
        public readonly VanillaBoxes.Piece Piece;
        public readonly Fate Fate;
        public readonly Box3 Box;      // where it stands (== Piece.Box unless Moved)
        public readonly string By;     // what decided it
        public Result(VanillaBoxes.Piece piece, Fate fate, Box3 box, string by)
        { Piece = piece; Fate = fate; Box = box; By = by; }

        public bool Remains => Fate == Fate.Kept || Fate == Fate.Moved;
        public override string ToString() => $"{Piece.Path} ({Piece.Kind})";
    }

    // Layers whose pieces are never seen or touched in play.
    static readonly HashSet<int> GhostMeshLayers =
        new() { 13, 14, 22, 23, 27 };
    static readonly HashSet<int> GhostSolidLayers =
        new() { 13, 14, 22, 23,
                26, 27 };

    static bool Under(string path, string root) => path == root || path.StartsWith(root + "/");

    public static List<Result> Follow(HullSpec hull)
    {
        var results = new List<Result>();
        foreach (var p in VanillaBoxes.Inventory)
        {
            bool mesh = p.Kind == PartKind.Mesh;
            var ghosts = mesh ? GhostMeshLayers : GhostSolidLayers;
            // Checks run in order and the first match wins, so a piece on a ghost layer is Unseen
            // even if a later list names it. Layer 26 counts as ghost only for non-mesh parts.
            if (ghosts.Contains(p.Layer)) { results.Add(new(p, Fate.Unseen, p.Box, "layer " + p.Layer)); continue; }

            if (Under(p.Path, Vanilla.ConsoleHelmetPath))
            { results.Add(new(p, mesh ? Fate.Hidden : Fate.CollidersOff, p.Box, Vanilla.ConsoleHelmetPath)); continue; }

            string gone = Vanilla.Deactivate.Concat(Vanilla.PorchOff).FirstOrDefault(r => Under(p.Path, r));
            if (gone != null) { results.Add(new(p, Fate.Off, p.Box, gone)); continue; }
            if (Under(p.Path, "LadderShort")) { results.Add(new(p, Fate.Porch, p.Box, "Porch")); continue; }

            // HideVisual applies only to meshes, and CollidersOff only to non-mesh parts.
            var hide = mesh ? Vanilla.HideVisual.FirstOrDefault(r => Under(p.Path, r)) : null;
            if (hide != null) { results.Add(new(p, Fate.Hidden, p.Box, hide)); continue; }
            var pinched = !mesh ? Vanilla.CollidersOff.FirstOrDefault(r => Under(p.Path, r)) : null;
            if (pinched != null) { results.Add(new(p, Fate.CollidersOff, p.Box, pinched)); continue; }

            var moved = Move(hull, p);
            if (moved != null) { results.Add(moved); continue; }

            // By is null when no KeptOnPurpose root covers the path.
            results.Add(new(p, Fate.Kept, p.Box, Vanilla.KeptOnPurpose.FirstOrDefault(r => Under(p.Path, r))));
        }
        return results;
    }

    static Result Move(HullSpec hull, VanillaBoxes.Piece p)
    {
        foreach (var s in hull.Sockets)
        {
            // Sockets with no driven node, driven by StartOfRound, or marked (unchanged) never
            // move anything.
            if (s.Drives == null || s.Drives.StartsWith("StartOfRound.") || s.Drives.Contains("(unchanged)")) continue;
            var anchor = Anchors.For(s.Drives);
            var rider = Anchors.Riders.Keys.FirstOrDefault(r => Under(p.Path, r));
            // A piece under a rider path moves only with the socket its rider names, even when it
            // also lies under s.Drives. The monitor screen sits under ShipModels2b/MonitorWall yet
            // follows the button panel.
            if (rider != null ? Anchors.Riders[rider].Drives != s.Drives
                              : !new[] { s.Drives }.Concat(anchor.Companions).Any(r => Under(p.Path, r))) continue;
            Vec3 pivot; float baked = anchor.VanillaYaw;
            if (anchor.Kind == AnchorKind.Camera)
            {
                if (!VanillaBoxes.Cameras.TryGetValue(s.Drives, out var c)) return null;  // a camera we did not measure: do not guess
                pivot = c.Pos; baked = c.YawDeg;
            }
            else if (anchor.Kind == AnchorKind.Floor)
            {
                // Floor pieces move with no turn and scale 1, so the socket's yaw and scale are
                // ignored. A missing pivot returns null without trying later sockets, which leaves
                // the piece Kept.
                var floor = Layout.VanillaPivot(s.Drives); if (floor == null) return null;
                return new Result(p, Fate.Moved, Layout.Move(p.Box, floor.Value, s.Pos, 0, 1), s.Name);
            }
            else
            {
                var node = Layout.Anchor(s.Drives); if (node == null) return null;
                pivot = node.Value;  // Mount: becomes the host
            }
            var body = rider is null ? p.Box : new Box3(p.Box.Center + Anchors.Push(rider), p.Box.Size);
            return new Result(p, Fate.Moved, Layout.Move(body, pivot, s.Pos, Anchors.Turn(baked, s.Yaw), s.Scale), s.Name);
        }
        return null;
    }

    /// <summary>
    /// Does the horn's mount actually touch the panel it mounts to? On other hulls than the two
    /// stock ones, the host's outer +x face must lie 80..140mm from the mount's back, and the
    /// mount's y/z extents must lie fully within the host's.
    /// </summary>
    public static bool HornTouchesPanel(HullId id, Vec3 pivot)
    {
        if (id == HullId.Mothership || id == HullId.Vanilla)
        {
            var face = id == HullId.Mothership ? Mothership.Grow(HornLayout.VanillaFace) : HornLayout.VanillaFace;
            return (pivot - new Vec3(0.1501f, 0, 0)).Near(face, 0.025f);
        }
        // Any hull not named here uses the part called rear. Single throws unless exactly one
        // interior part has that name.
        string name = id switch { HullId.Haulback => "front", HullId.BattleBus => "COL_front", HullId.Lantern => "nose", _ => "rear" };
        var host = Catalog.Get(id).Interior.Single(s => s.Name == name).Box;
        // The mount's back lies 0.2602 behind the pivot in x. Example: pivot.X 2.0 and host.Max.X
        // 1.85 give a gap of 0.1102, within range.
        float gap = host.Max.X - (pivot.X - 0.2602f);
        return gap >= 0.08f && gap <= 0.14f
            && pivot.Y - 0.64f >= host.Min.Y && pivot.Y + 0.64f <= host.Max.Y
            && pivot.Z - 0.65f >= host.Min.Z && pivot.Z + 0.65f <= host.Max.Z;
    }

    /// <summary>Distance in meters from a box to the nearest of a hull's room, proxies and interior pieces. Zero means it touches or overlaps one.</summary>
    public static float GapToHull(HullSpec hull, Box3 b)
    {
        float gap = Gap(b, hull.Room);
        foreach (var p in hull.Proxies) gap = Math.Min(gap, Gap(b, p.Bounds));
        foreach (var s in hull.Interior) gap = Math.Min(gap, Gap(b, s.Box));
        return gap;
    }

    static float Gap(Box3 a, Box3 b)
    {
        float dx = Math.Max(0, Math.Max(a.Min.X - b.Max.X, b.Min.X - a.Max.X));
        float dy = Math.Max(0, Math.Max(a.Min.Y - b.Max.Y, b.Min.Y - a.Max.Y));
        float dz = Math.Max(0, Math.Max(a.Min.Z - b.Max.Z, b.Min.Z - a.Max.Z));
        // Per-axis separation is zero on any axis where the boxes overlap. Boxes apart by 0.3 in x
        // and 0.4 in z while overlapping in y give 0.5.
        return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }
}
