/*
 * Works out where to put holiday decorations inside and outside a ship hull, and what space each
 * decoration takes up. RoomOf and VanillaRoom describe a hull as a Room: its interior box, wall
 * lines, ceiling, furniture bodies, interaction triggers, solids, keep-out boxes, eave line and
 * roof patches. Place proposes garlands, lights, a tree with presents and a gift, stockings, a
 * candy cane, wreaths, eave lights, icicles, snow and a door wreath. Boxes turns each candidate
 * into boxes, and Blocker tests those boxes against the Room. A rejected candidate adds to a count
 * in the shared Misses table. For runs this once per hull id under a lock and caches the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NewShip.Core;

public static class Festive
{
    /// <summary>
    /// Used as the lowest height any ceiling-lights box may reach, as the cap on eye height in
    /// Reach, and as the wreath soffit floor; it equals Room.TreeHeight's default.
    /// </summary>
    public const float Headroom = 2.2f;
    public const float GarlandThick = .24f;
    public const float GarlandOff = .16f;     // centre 0.16 off the wall
    public const float LightsThick = .08f;
    /// <summary>
    /// Extra depth added below each icicle span box in Boxes, so icicles claim space under their
    /// line.
    /// </summary>
    public const float IcicleLen = .45f;
    /// <summary>
    /// Blocker grows every trigger by TriggerKeep on each side; ReachKeep is the radius passed to
    /// SegmentHits around the reach line.
    /// </summary>
    public const float TriggerKeep = .4f;
    public const float ReachKeep = .25f;

    static Vec3 V(float x, float y, float z) => new Vec3(x, y, z);

    /// <summary>
    /// Keeps the centre and adds m on each side, so each size grows by 2m: a 1-wide trigger grown
    /// by TriggerKeep becomes 1.8 wide.
    /// </summary>
    static Box3 Grow(Box3 b, float m) => new Box3(b.Center, b.Size + V(2f * m, 2f * m, 2f * m));

    /// <summary>
    /// An Interact part becomes a trigger named owner/part that carries the socket's facing. Any
    /// other part becomes a body only if its Body flag is set. Parts that are neither are dropped.
    /// </summary>
    static void AddParts(Room r, string owner, IEnumerable<Layout.Piece> pieces, Vec3 facing)
    {
        foreach (var p in pieces)
        {
            if (p.Kind == PartKind.Interact)
                r.Triggers.Add(($"{owner}/{p.Name}", p.Box, facing));
            else if (p.Body)
                r.Bodies.Add(($"{owner}/{p.Name}", p.Box));
        }
    }

    /// <summary>
    /// Builds a throwaway Socket at the origin just to read the Facing it computes from yaw, so
    /// vanilla anchors share the socket facing convention.
    /// </summary>
    static Vec3 Facing(float yaw) => new Socket("", V(0f, 0f, 0f), yaw, null, 1f).Facing;

    /// <summary>
    /// The placement input. Place reads only these fields, and every decoration check goes through
    /// Blocker against Triggers, Bodies, Solids and Keep.
    /// </summary>
    public sealed class Room
    {
        public HullId Hull;
        public Box3 Inside;
        /// <summary>
        /// Called with a z value: the centre z of a box, or a point's z.
        /// </summary>
        public Func<float, float> CeilingAt;
        /// <summary>
        /// DoorX and FrontX are the low and high x ends of the room. FreeRuns, TreeSpot,
        /// NearestSide and FloorGift all measure from them.
        /// </summary>
        public float DoorX, FrontX, GarlandY, LightsY;
        /// <summary>
        /// Fixed wall lines, used by WallAt whenever WallsAt is null.
        /// </summary>
        public float WallLoZ, WallHiZ;
        /// <summary>
        /// The x range used by the ceiling lights, the garland straights and the wreath scan.
        /// </summary>
        public float RunX0, RunX1;
        /// <summary>
        /// Optional wall lines that vary with x; null on custom hulls.
        /// </summary>
        public Func<float, (float A, float B)> WallsAt;
        public List<(string Name, Box3 Box)> Bodies = new();
        public List<(string Name, Box3 Box, Vec3 Facing)> Triggers = new();
        /// <summary>
        /// Blocker always checks Solids, but checks Bodies only when its furniture flag is true.
        /// </summary>
        public List<(string Name, Box3 Box)> Solids = new();
        public Box3? Bunks;      // bbox of the bunkbeds, for the stockings
        public Box3? Closet;     // bbox of the storage cupboard
        public Vec3 ClosetFacing;
        /// <summary>
        /// Any positive overlap with a Keep box blocks, reported as "plaque wall".
        /// </summary>
        public List<Box3> Keep = new();
        public float EaveX0, EaveX1, EaveY, EaveLoZ, EaveHiZ;
        public Vec3 DoorWreath;
        public float TreeHeight = 2.2f;
        /// <summary>
        /// Both builders make this box flat (equal min and max height) and TreeSpot stands the tree
        /// on its top.
        /// </summary>
        public Box3? ShelfTree;
        /// <summary>
        /// Each entry is a raised floor for the tree search: top height, x range, z range.
        /// </summary>
        public List<(float Top, float X0, float X1, float Z0, float Z1)> UpperFloors = new();
        /// <summary>
        /// One Snow decoration is made per entry.
        /// </summary>
        public List<Box3> Roofs = new();
    }

    /// <summary>A custom hull, read out of its own spec: furniture and triggers
    /// from its sockets, walls from its interior, eaves and roofs from its body.</summary>
    public static Room RoomOf(HullId id)
    {
        // These two hulls are not looked up in Catalog; VanillaRoom builds them.
        if (id == HullId.Vanilla) return VanillaRoom(false);
        if (id == HullId.Mothership) return VanillaRoom(true);
        var h = Catalog.Get(id);
        // An unknown id gives null, which For turns into an empty decoration list.
        if (h == null) return null;
        var r = new Room { Hull = id, Inside = h.Room, CeilingAt = h.CeilingAt };
        foreach (var s in h.Sockets)
            if (s.Drives == "CrewAwards plaque wall")
            {
                var pos = s.Pos;
                // A plaque socket places no furniture. Instead it reserves a keep box centred at
                // height 2: 0.6 thick across the facing axis, 2.6 along the wall, and 2.4 tall
                // (from 0.8 to 3.2).
                var ext = Math.Abs(s.Facing.X) > .5f ? new Vec3(.3f, 1.2f, 1.3f) : new Vec3(1.3f, 1.2f, .3f);
                r.Keep.Add(Box3.FromMinMax(
                    new Vec3(pos.X, 2f, pos.Z) - ext,
                    new Vec3(pos.X, 2f, pos.Z) + ext));
            }
            else AddParts(r, s.Name, Layout.Place(s), s.Facing);
        // Each suit slot from Layout.Suits becomes its own body, SuitRack/suit0, suit1 and so on.
        var suits = Layout.Suits(h, h.SuitCapacity);
        for (int i = 0; i < suits.Count; i++)
            r.Bodies.Add(($"SuitRack/suit{i}", suits[i]));
        foreach (var w in h.Interior)
            r.Solids.Add((w.Name, w.Box));
        // Bunk bounds are the union of every part placed from a socket named Bunks.
        var kits = r.Bodies.Where(b => b.Name.StartsWith("Bunks/")).Select(b => b.Box).ToList();
        if (kits.Count > 0) r.Bunks = Mothership.Union(kits);
        var cl = h.Socket("Closet");
        var clB = r.Bodies.Where(b => b.Name.StartsWith("Closet/")).Select(b => b.Box).ToList();
        // The closet is set only when closet parts and the Closet socket both exist; otherwise no
        // candy cane is tried.
        if (clB.Count > 0 && cl != null) { r.Closet = Mothership.Union(clB); r.ClosetFacing = cl.Facing; }

        float x0, x1, half, wallH, eaveY, eaveHalf;
        var cabinetTree = false;
        // Per-hull numbers: x0 and x1 span the length, half is the half-width, and eaveHalf is
        // half plus the eave overhang. Any other custom hull returns null here, even though its
        // bodies were already gathered.
        switch (id)
        {
            case HullId.BattleBus:
                x0 = -8.6f; x1 = 8.6f; half = 3.55f; wallH = 3.35f; eaveY = 3.35f; eaveHalf = half + .15f;
                r.GarlandY = wallH - .06f;
                r.LightsY = wallH + .55f;
                cabinetTree = true;
                break;
            case HullId.Haulback:
                x0 = -8.6f; x1 = 8.4f; half = 3.5f; wallH = 4.2f; eaveY = 4.5f; eaveHalf = half + .3f;
                r.GarlandY = wallH - .35f;
                r.LightsY = wallH - .2f;
                break;
            case HullId.Lantern:
                x0 = -8.6f; x1 = 7.4f; half = 4f; wallH = 3.6f; eaveY = 3.8999999f; eaveHalf = half + .28f;
                r.GarlandY = wallH - .3f;
                r.LightsY = 3.3400002f;
                break;
            case HullId.Mule:
                x0 = -8.6f; x1 = 9.4f; half = 4.4f; wallH = 4f; eaveY = 4.3f; eaveHalf = half + .25f;
                r.GarlandY = wallH - .3f;
                r.LightsY = wallH - .2f;
                r.ShelfTree = Box3.FromMinMax(Catalog.D(-3f, -half, 2.75f), Catalog.D(3.8f, -half + .75f, 2.75f));
                break;
            default:
                return null;
        }
        // The hull corners go through Catalog.D; the door end and front end come from the x of the
        // mapped corners, and the walls start at their z.
        var lo = Catalog.D(x0, -half, 0f);
        var hi = Catalog.D(x1, half, 0f);
        r.DoorX = lo.X; r.FrontX = hi.X;
        r.WallLoZ = lo.Z; r.WallHiZ = hi.Z;
        var len = hi.X - lo.X;
        var midZ = (lo.Z + hi.Z) / 2f;
        // long, thin, full-height interior pieces are walls
        foreach (var wb in h.Interior.Select(w => w.Box)
                     .Where(w => w.Size.X > .4f * len && w.Size.Z < .4f && w.Max.Y > 2f))
        {
            // A wall piece in the low half touching within 0.3 of the low edge pulls WallLoZ in to
            // its inner face. For example, with lo.Z at -3.5 and a piece whose Max.Z is -3.3,
            // WallLoZ becomes -3.3. Max and Min keep the innermost piece.
            if (wb.Max.Z < midZ && wb.Min.Z <= lo.Z + .3f)
                r.WallLoZ = Math.Max(r.WallLoZ, wb.Max.Z);
            if (wb.Min.Z > midZ && wb.Max.Z >= hi.Z - .3f)
                r.WallHiZ = Math.Min(r.WallHiZ, wb.Min.Z);
        }
        // Runs are inset 0.9 from the door end and 0.6 from the front end.
        r.RunX0 = lo.X + .9f;
        r.RunX1 = hi.X - .6f;

        if (cabinetTree)
        {
            // The cabinet top becomes a flat line along x, 0.1 in from each end at the cabinet's
            // centre z. If there is no cabinet, ShelfTree stays null and TreeSpot searches the
            // floor.
            var cab = r.Bodies.Where(o => o.Name == "FileCabinet/FileCabinet").Select(o => (Box3?)o.Box).FirstOrDefault();
            if (cab.HasValue)
            {
                var c = cab.Value;
                r.ShelfTree = Box3.FromMinMax(new Vec3(c.Min.X + .1f, c.Max.Y, c.Center.Z),
                    new Vec3(c.Max.X - .1f, c.Max.Y, c.Center.Z));
            }
        }
        if (id == HullId.Lantern)
        {
            Box3? SolidNamed(string n) => r.Solids.Where(o => o.Name == n).Select(o => (Box3?)o.Box).FirstOrDefault();
            var aft = SolidNamed("loft_aft");
            var fwd = SolidNamed("loft_fwd");
            var loftT = SolidNamed("loft_T");
            var loftF = SolidNamed("loft_F");
            // All four named loft solids are needed. The floor height is loft_aft's bottom, x runs
            // from aft's max to fwd's min, and z runs from loft_T's max to loft_F's min.
            if (aft.HasValue && fwd.HasValue && loftT.HasValue && loftF.HasValue)
                r.UpperFloors.Add((aft.Value.Min.Y, aft.Value.Max.X, fwd.Value.Min.X, loftT.Value.Max.Z, loftF.Value.Min.Z));
        }
        r.EaveX0 = lo.X; r.EaveX1 = hi.X;
        r.EaveY = eaveY;
        // Each eave line is pushed 0.04 further out than the overhang.
        r.EaveLoZ = Catalog.D(0, -eaveHalf, 0).Z - .04f;
        r.EaveHiZ = Catalog.D(0, eaveHalf, 0).Z + .04f;

        var bodies = h.Proxies.Where(x => x.Part == HullPart.Body).ToList();
        // For each body, roof or loft proxy, its top face (inset 0.05, 0.1 thick) is cut around
        // every other body proxy whose bottom lies within 0.15 of that top and whose footprint is
        // at least 2 in area. Pieces narrower than 0.4 in x or z are dropped.
        foreach (var p in bodies.Where(x => x.Name == "body" || x.Name == "roof" || x.Name == "loft"))
        {
            var b = p.Bounds;
            if (id == HullId.BattleBus && p.Name == "body") continue;
            // With a roof top at 3.35, a proxy starting at 3.4 with a 3-unit footprint cuts it;
            // one starting at 3.6 does not.
            var seen = bodies.Where(o => o != p)
                .Where(o => Math.Abs(o.Bounds.Min.Y - b.Max.Y) < .15f && o.Bounds.Size.X * o.Bounds.Size.Z >= 2)
                .ToList();
            var free = new List<Box3> { Box3.FromMinMax(
                new Vec3(b.Min.X + .05f, b.Max.Y, b.Min.Z + .05f),
                new Vec3(b.Max.X - .05f, b.Max.Y + .1f, b.Max.Z - .05f)) };
            foreach (var o in seen)
                free = free.SelectMany(f => Cut(f, o.Bounds)).ToList();
            r.Roofs.AddRange(free.Where(pc => pc.Size.X >= .4f && pc.Size.Z >= .4f));
        }

        var doorPanel = h.Socket("DoorPanel");
        // With no DoorPanel socket, front is false and the wreath goes on the -2.9 side.
        var front = doorPanel != null && doorPanel.Pos.Z < Catalog.RoomCentreZ;
        var spot = Catalog.D(0f, front ? 2.9f : -2.9f, 0f).Z;
        // The x lies past the low end by the overhang plus 0.06. On BattleBus the overhang is
        // 0.15, so the wreath sits at lo.X - 0.21.
        r.DoorWreath = new Vec3(lo.X - (eaveHalf - half) - .06f, 2.7f, spot);
        return r;
    }

    /// <summary>The vanilla ship as a Room; the mothership comes through the
    /// same gate, deltas carrying her furniture.</summary>
    static Room VanillaRoom(bool mother)
    {
        var inner = Vanilla.InnerRoom;
        // Vanilla has no deltas, so TryGetValue leaves each offset at its default. The mothership
        // gets per-object moves computed from mesh bounds.
        var deltas = mother ? Mothership.MoveDeltas(path => MeshBounds(path)) : new Dictionary<string, Vec3>();
        // The mothership scales heights by 1.5: ceiling 4.55 becomes 6.825, garland 3.75 becomes
        // 5.625, lights 4.25 becomes 6.375.
        var k = mother ? 1.5f : 1f;
        var inside = mother ? Mothership.Room : inner;
        var ceil = 4.55f * k;
        var r = new Room
        {
            Hull = mother ? HullId.Mothership : HullId.Vanilla,
            Inside = inside,
            CeilingAt = _ => ceil,
            GarlandY = 3.75f * k,
            LightsY = 4.25f * k,
            TreeHeight = mother ? 3f : Headroom
        };
        foreach (var (path, o) in VanillaBoxes.All)
        {
            deltas.TryGetValue(path, out var d);
            var facing = Facing(Anchors.For(path).VanillaYaw);
            foreach (var p in o.Parts)
            {
                // Ghost and swinging parts are skipped. On the mothership, the electric lights are
                // scaled corner by corner with Mothership.Grow rather than moved. Everything else
                // is moved by its delta and keeps its size.
                if (Layout.Ghost(p) || Layout.Swing(path, p)) continue;
                var b = mother && path == "ShipElectricLights"
                    ? Box3.FromMinMax(Mothership.Grow(p.Box.Min), Mothership.Grow(p.Box.Max))
                    : new Box3(p.Box.Center + d, p.Box.Size);
                if (p.Kind == PartKind.Interact)
                    r.Triggers.Add(($"{path}/{p.Name}", b, facing));
                else if (p.Kind is PartKind.Body or PartKind.Solid)
                    r.Bodies.Add(($"{path}/{p.Name}", b));
            }
        }
        var rack = mother ? Mothership.SuitRack : Vanilla.SuitRackOffset;
        // The rack box spans 0.3 past each end of a 2.34 run, from 1.9 below to 0.2 above the rack
        // point, and from -0.1 to +0.6 in z.
        r.Bodies.Add(("SuitRack", Box3.FromMinMax(
            new Vec3(rack.X - .3f, rack.Y - 1.9f, rack.Z - .1f),
            new Vec3(rack.X + 2.3400002f + .3f, rack.Y + .2f, rack.Z + .6f))));

        Box3 Moved(string path)
        {
            // The path needs mesh or inventory bounds; if MeshBounds returns null, reading .Value
            // throws.
            var box = MeshBounds(path).Value;
            deltas.TryGetValue(path, out var dv);
            return new Box3(box.Center + dv, box.Size);
        }
        r.Bunks = Moved("Bunkbeds");
        r.Closet = Moved("StorageCloset");
        r.ClosetFacing = Facing(Anchors.For("StorageCloset").VanillaYaw);
        r.DoorX = inside.Min.X; r.FrontX = inside.Max.X;
        r.WallLoZ = inside.Min.Z; r.WallHiZ = inside.Max.Z;
        var pivot = Mothership.Pivot;
        if (mother)
            r.WallsAt = x => VanillaWalls(pivot.X + (x - pivot.X) / k) is var (a, b)
                ? (pivot.Z + k * (a - pivot.Z), pivot.Z + k * (b - pivot.Z)) : (0, 0);
        else
            r.WallsAt = VanillaWalls;
        // Runs are inset 1.25 from the door end and 0.8 from the front end.
        r.RunX0 = inside.Min.X + 1.25f;
        r.RunX1 = inside.Max.X - .8f;

        // The eaves, roof patch and door wreath are fixed vanilla points; the mothership pushes
        // them through Mothership.Grow.
        Vec3 Map(Vec3 p) => mother ? Mothership.Grow(p) : p;
        var ep = Map(new Vec3(-7.4f, 4.75f, -10.6f));
        var ep2 = Map(new Vec3(9.6f, 4.75f, -2.75f));
        r.EaveX0 = ep.X; r.EaveX1 = ep2.X; r.EaveY = ep.Y;
        r.EaveLoZ = ep.Z; r.EaveHiZ = ep2.Z;
        r.Roofs.Add(Box3.FromMinMax(Map(new Vec3(-7.2f, 4.85f, -10.4f)),
            Map(new Vec3(4.8f, 4.95f, -2.95f))));
        r.DoorWreath = Map(new Vec3(-7.75f, 2.6f, -4.15f));
        return r;

        // the bounds of a vanilla object's meshes, else of its inventory pieces
        static Box3? MeshBounds(string path)
        {
            // Takes the union of the object's Mesh parts. If there are none, it uses inventory
            // Body pieces whose path equals the given path or lies under path + "/"; the slash
            // keeps a sibling sharing the prefix from matching. With nothing found it returns
            // null.
            var boxes = VanillaBoxes.All.TryGetValue(path, out var obj)
                ? obj.Parts.Where(p => p.Kind == PartKind.Mesh).Select(p => p.Box).ToList()
                : new List<Box3>();
            if (boxes.Count == 0)
                boxes = VanillaBoxes.Inventory
                    .Where(p => p.Kind == PartKind.Body && (p.Path == path || p.Path.StartsWith(path + "/")))
                    .Select(p => p.Box).ToList();
            return boxes.Count != 0 ? Mothership.Union(boxes) : (Box3?)null;
        }
    }

    /// <summary>
    /// Returns the name of the first thing the box hits, or null. The checks run in order: each
    /// trigger (grown by TriggerKeep, then its reach line), then bodies when furniture is true,
    /// then solids, then keep boxes. Bodies and solids need more than 0.02 overlap, so touching is
    /// allowed; triggers and keep boxes block on any overlap.
    /// </summary>
    public static string Blocker(Room r, Box3 b, bool furniture = true, bool skipOwnShelves = false)
    {
        foreach (var (n, tb, f) in r.Triggers)
        {
            if (skipOwnShelves && IsClosetShelf(n) && Layout.Overlap(b, tb) <= 0f)
                continue; // a shelf's own trigger only counts where the box actually enters it
            if (Layout.Overlap(b, Grow(tb, TriggerKeep)) > 0f) return n;
            var (fa, fb) = Reach(tb, f);
            // Also blocks a box that crosses the line a player's hand takes to the trigger, with
            // "(reach)" added to the name.
            if (Layout.SegmentHits(fa, fb, b, ReachKeep)) return $"{n} (reach)";
        }
        if (furniture)
            foreach (var (n, tb) in r.Bodies)
                if (Layout.Overlap(b, tb) > .02f) return n;
        foreach (var (n, tb) in r.Solids)
            if (Layout.Overlap(b, tb) > .02f) return n;
        foreach (var k in r.Keep)
            if (Layout.Overlap(b, k) > 0f) return "plaque wall";
        return null;
    }

    /// <summary>
    /// Cuts the hole's footprint out of a in x and z, returning up to four pieces that keep a's
    /// height range. The x strips run the full depth; the z strips are clipped to the hole's x
    /// range, so pieces never overlap. Example: with a spanning x 0..4 and z 0..2, and a hole at x
    /// 1..2, z 0.5..3, the result is x 0..1, x 2..4, and x 1..2 with z 0..0.5. A hole that only
    /// touches an edge leaves a whole.
    /// </summary>
    static IEnumerable<Box3> Cut(Box3 a, Box3 hole)
    {
        if (hole.Max.X <= a.Min.X || hole.Min.X >= a.Max.X ||
            hole.Max.Z <= a.Min.Z || hole.Min.Z >= a.Max.Z) { yield return a; yield break; }
        var y0 = a.Min.Y; var y1 = a.Max.Y;
        var hx0 = Math.Max(a.Min.X, hole.Min.X); var hx1 = Math.Min(a.Max.X, hole.Max.X);
        if (hole.Min.X > a.Min.X) yield return Box3.FromMinMax(new Vec3(a.Min.X, y0, a.Min.Z), new Vec3(hole.Min.X, y1, a.Max.Z));
        if (hole.Max.X < a.Max.X) yield return Box3.FromMinMax(new Vec3(hole.Max.X, y0, a.Min.Z), new Vec3(a.Max.X, y1, a.Max.Z));
        if (hole.Min.Z > a.Min.Z) yield return Box3.FromMinMax(new Vec3(hx0, y0, a.Min.Z), new Vec3(hx1, y1, hole.Min.Z));
        if (hole.Max.Z < a.Max.Z) yield return Box3.FromMinMax(new Vec3(hx0, y0, hole.Max.Z), new Vec3(hx1, y1, a.Max.Z));
    }

    /// <summary>
    /// Matches both custom-hull Closet socket parts and vanilla StorageCloset triggers.
    /// </summary>
    public static bool IsClosetShelf(string name) =>
        name.StartsWith("Closet/") || name.StartsWith("StorageCloset/");

    /// <summary>The player's reach line toward a trigger: from the hand, 0.9 out
    /// along the facing, back to the trigger at head height at most.</summary>
    public static (Vec3, Vec3) Reach(Box3 trigger, Vec3 facing)
    {
        var c = trigger.Center;
        // The eye sits at the trigger centre with its height clamped to 0.3..Headroom. The hand is
        // 0.9 out along the facing, with its height limited to at most 1.9 and the eye height,
        // then raised to at least 1. A trigger at height 0.5 gives an eye at 0.5 and a hand at 1;
        // one at 3 gives an eye at 2.2 and a hand at 1.9.
        var eye = new Vec3(c.X, Math.Max(.3f, Math.Min(c.Y, Headroom)), c.Z);
        var hand = eye + facing * .9f;
        hand = new Vec3(hand.X, Math.Max(1f, Math.Min(eye.Y, 1.9f)), hand.Z);
        return (hand, eye);
    }

    /// <summary>
    /// Returns n + 1 points on the straight line from a to b, each lowered by sag·4t(1−t): zero at
    /// the ends and the full sag at the midpoint. It needs n ≥ 1, since n = 0 divides zero by zero.
    /// </summary>
    public static List<Vec3> Sagged(Vec3 a, Vec3 b, float sag, int n)
    {
        var pts = new List<Vec3>(n + 1);
        for (int i = 0; i <= n; i++)
        {
            var t = (float)i / n;
            var p = a + (b - a) * t;
            pts.Add(new Vec3(p.X, p.Y - sag * 4f * t * (1f - t), p.Z));
        }
        return pts;
    }

    /// <summary>
    /// Always uses 8 segments, so each span yields 8 boxes. Each box bounds two neighbouring sagged
    /// points, padded by th/2 on every side and extended drop further down.
    /// </summary>
    public static IEnumerable<Box3> SpanBoxes(Vec3 a, Vec3 b, float sag, float th, float drop = 0f)
    {
        var pts = Sagged(a, b, sag, 8);
        for (int i = 0; i + 1 < pts.Count; i++)
        {
            var c = pts[i];
            var d = pts[i + 1];
            yield return Box3.FromMinMax(
                new Vec3(Math.Min(c.X, d.X) - th / 2f, Math.Min(c.Y, d.Y) - th / 2f - drop, Math.Min(c.Z, d.Z) - th / 2f),
                new Vec3(Math.Max(c.X, d.X) + th / 2f, Math.Max(c.Y, d.Y) + th / 2f, Math.Max(c.Z, d.Z) + th / 2f));
        }
    }

    /// <summary>The volume a decoration takes up, as boxes.</summary>
    public static IEnumerable<Box3> Boxes(Deco d)
    {
        switch (d.Kind)
        {
            case DecoKind.Garland:
            case DecoKind.Lights:
            case DecoKind.RoofLights:
            case DecoKind.Icicles:
            {
                // Garlands use the thicker box, the light kinds the thinner one, and icicles also
                // reach IcicleLen lower. A chain of k points gives 8(k−1) boxes.
                var th = d.Kind == DecoKind.Garland ? GarlandThick : LightsThick;
                var drop = d.Kind == DecoKind.Icicles ? IcicleLen : 0f;
                for (int i = 0; i + 1 < d.Pts.Length; i++)
                    foreach (var b in SpanBoxes(d.Pts[i], d.Pts[i + 1], d.Sag, th, drop))
                        yield return b;
                break;
            }
            case DecoKind.Snow:
                // Snow stores its patch as the min and max corners.
                yield return Box3.FromMinMax(d.Pts[0], d.Pts[1]);
                break;
            case DecoKind.Tree:
            {
                // A square footprint two radii wide, rising Size from the base point.
                var rad = TreeRadius(d.Size);
                var p = d.Pts[0];
                yield return Box3.FromMinMax(new Vec3(p.X - rad, p.Y, p.Z - rad), new Vec3(p.X + rad, p.Y + d.Size, p.Z + rad));
                break;
            }
            case DecoKind.Presents:
                // A 0.4 cube sits on each of the six spots from PresentSpots.
                foreach (var s in PresentSpots(d))
                    yield return Box3.FromMinMax(new Vec3(s.X - .2f, s.Y, s.Z - .2f), new Vec3(s.X + .2f, s.Y + .4f, s.Z + .2f));
                break;
            case DecoKind.Wreath:
            {
                var c = d.Pts[0];
                var hs = d.Size / 2f;
                // A square of side Size, 2·LightsThick thick across whichever axis Out mostly
                // points along, shifted out by LightsThick so it stands off the wall.
                var ext = Math.Abs(d.Out.X) > .5f ? new Vec3(LightsThick, hs, hs) : new Vec3(hs, hs, LightsThick);
                yield return Box3.FromMinMax(c - ext + d.Out * LightsThick, c + ext + d.Out * LightsThick);
                break;
            }
            case DecoKind.Stockings:
                foreach (var p in d.Pts)
                {
                    var m = p + d.Out * .07f;
                    var ext = Math.Abs(d.Out.X) > .5f ? new Vec3(.07f, .3f, .14f) : new Vec3(.14f, .3f, .07f);
                    // Each stocking is 0.6 tall (0.55 below to 0.05 above its point), pushed 0.07
                    // out from the surface.
                    yield return Box3.FromMinMax(new Vec3(m.X - ext.X, p.Y - .55f, m.Z - ext.Z),
                        new Vec3(m.X + ext.X, p.Y + .05f, m.Z + ext.Z));
                }
                break;
            case DecoKind.CandyCane:
            {
                var t = d.Pts[0] + d.Out * .04f;
                // The cane hangs 0.8 below its hook point, which is pushed 0.04 along Out.
                yield return Box3.FromMinMax(new Vec3(t.X - LightsThick, t.Y - .8f, t.Z - LightsThick),
                    new Vec3(t.X + LightsThick, t.Y + LightsThick, t.Z + LightsThick));
                break;
            }
            case DecoKind.Gift:
                yield return Box3.FromMinMax(d.Pts[0] - new Vec3(.25f, 0f, .25f), d.Pts[0] + new Vec3(.25f, .45f, .25f));
                break;
        }
    }

    /// <summary>
    /// A height of 2.2 gives a radius of 0.682.
    /// </summary>
    public static float TreeRadius(float h) => h * .31f;

    public static List<Vec3> PresentSpots(Deco d)
    {
        // The seed depends only on the tree's x, so the same tree gets the same spots on every
        // run.
        var rnd = new Random(1225 + (int)(d.Pts[0].X * 100f));
        var c = d.Pts[0];
        var spots = new List<Vec3>();
        var face = (float)Math.Atan2(d.Out.Z, d.Out.X);
        for (int i = 0; i < 6; i++)
        {
            // The six angles fan out from Out at (i−2.5)·0.42, covering −1.05 to +1.05 rad, each
            // jittered by up to ±0.075. The distance runs from 0.75 to 1.0 of Size.
            var ang = face + (i - 2.5f) * .42f + (float)(rnd.NextDouble() - .5) * .15f;
            var dist = d.Size * (.75f + .25f * (float)rnd.NextDouble());
            spots.Add(new Vec3(c.X + (float)Math.Cos(ang) * dist, c.Y, c.Z + (float)Math.Sin(ang) * dist));
        }
        return spots;
    }

    static void Miss(Room r, string what, string why)
    {
        // A null reason is ignored, so callers can pass a Blocker result straight in.
        if (why == null) return;
        var key = $"{r.Hull} {what}: {why}";
        Misses[key] = Misses.TryGetValue(key, out var n) ? n + 1 : 1;
    }

    /// <summary>
    /// Shared by all hulls and calls, and only ever added to here, so counts pile up across
    /// placements.
    /// </summary>
    public static readonly Dictionary<string, int> Misses = new();

    /// <summary>
    /// Unknown hulls cache an empty list too, so they are looked up only once.
    /// </summary>
    static readonly Dictionary<HullId, List<Deco>> cache = new();

    /// <summary>The festive dressing for this hull, placed once and cached by id.</summary>
    public static List<Deco> For(HullId id)
    {
        // Each id is placed once; every caller gets the same list instance.
        lock (cache)
        {
            if (cache.TryGetValue(id, out var hit)) return hit;
            var room = RoomOf(id);
            var made = room == null ? new List<Deco>() : Place(room);
            cache[id] = made;
            return made;
        }
    }

    /// <summary>
    /// Decorations are checked against the Room, not against each other, except that wreaths avoid
    /// any tree already in deco. So the tree must be placed before the wreaths, and the bunk-front
    /// stockings test reads the earlier stockings result.
    /// </summary>
    public static List<Deco> Place(Room r)
    {
        var deco = new List<Deco>();
        // garlands along each straight run of wall, wherever the run is free
        void ZigZag(bool lo, Vec3 facing, string tag)
        {
            int n = 0;
            foreach (var (x0, x1, wall) in Straights(r, lo))
            {
                // The garland line sits GarlandOff in from the wall, toward the room.
                var z = lo ? wall + GarlandOff : wall - GarlandOff;
                // At each x, a short 0.12 garland stub with 0.34 of drop is tested; clear runs
                // shorter than 1.4 are dropped.
                foreach (var (A, B) in FreeRuns(r, x0, x1, x => SpanBoxes(new Vec3(x - .06f, r.GarlandY, z),
                    new Vec3(x + .06f, r.GarlandY, z), 0f, GarlandThick, .34f), 1.4f))
                {
                    // Hooks are spaced about 1.35 apart, with at least 2. A 4.0 run gives
                    // round(2.96) + 1 = 4 hooks, at 0, 1.33, 2.67 and 4.
                    int hooks = Math.Max(2, (int)Math.Round((B - A) / 1.35f) + 1);
                    var pts = Enumerable.Range(0, hooks).Select(i => new Vec3(
                        A + (B - A) * i / (hooks - 1), r.GarlandY, z)).ToArray();
                    deco.Add(new Deco { Name = $"garland_{tag}{n++}", Kind = DecoKind.Garland, Pts = pts,
                        Sag = .3f, Out = facing });
                }
            }
        }
        ZigZag(true, new Vec3(0, 0, 1), "T");
        ZigZag(false, new Vec3(0, 0, -1), "F");

        // string lights zig-zagging from wall to wall under the ceiling
        var steps = Math.Max(3, (int)Math.Round((r.RunX1 - r.RunX0) / 2.2f));
        var prev = default(Vec3);
        int ln = 0;
        for (int i = 0; i <= steps; i++)
        {
            var x = r.RunX0 + (r.RunX1 - r.RunX0) * i / steps;
            var lo = i % 2 == 0;
            // Takes z inset from the wall chosen for this step, and height from LightsAt, which
            // stays under the ceiling at that z.
            Vec3 At(float inset)
            {
                var (wa, wb) = WallAt(r, x);
                var z = lo ? wa + inset : wb - inset;
                return new Vec3(x, LightsAt(r, z), z);
            }
            // The first point is used at a 0.35 inset without any check.
            var pt = At(.35f);
            if (i > 0)
            {
                // Takes the first inset whose sagged span from prev is unblocked, starts at or
                // above Headroom, and stays 0.05 under the ceiling.
                var hit = new[] { .35f, .6f, .9f, 1.2f, 1.5f }.Select(At)
                    .Where(q => SpanBoxes(prev, q, .32f, LightsThick).All(b => Blocker(r, b) == null
                        && b.Min.Y >= Headroom && b.Max.Y <= r.CeilingAt(b.Center.Z) - .05f))
                    .Select(q => (Vec3?)q)
                    .FirstOrDefault();
                if (hit.HasValue)
                {
                    pt = hit.Value;
                    deco.Add(new Deco { Name = $"lights_{ln++}", Kind = DecoKind.Lights, Pts = new[] { prev, pt },
                        Sag = .32f, Out = new Vec3(0, -1, 0) });
                }
                else
                    foreach (var b in SpanBoxes(prev, pt, .32f, LightsThick))
                        Miss(r, $"lights span {i}", Blocker(r, b) ?? (b.Min.Y < Headroom ? "headroom"
                            : b.Max.Y > r.CeilingAt(b.Center.Z) - .05f ? "ceiling" : null));
            }
            // prev moves on even after a failed span, so the next span starts from the unchecked
            // default point.
            prev = pt;
        }

        var tree = TreeSpot(r);
        if (tree != null) deco.AddRange(tree);

        // stockings on the bunks: the end nearer the middle first, then the
        // far end, then along the side facing the room
        if (r.Bunks is { } bb)
        {
            // furniture is false, so the bunks' own bodies (and vanilla bodies generally) cannot
            // block stockings; the first reason found is returned.
            string WhyBlocked(Deco c) => Boxes(c).Select(b => Blocker(r, b, false)).FirstOrDefault(x => x != null);
            var mid = (r.DoorX + r.FrontX) / 2f;
            // Compares each bunk end's distance to the middle of DoorX..FrontX.
            var minFirst = Math.Abs(bb.Min.X - mid) < Math.Abs(bb.Max.X - mid);
            foreach (var atMin in new[] { minFirst, !minFirst })
            {
                var ex = atMin ? bb.Min.X : bb.Max.X;
                // Hung at 0.62 of the bunk height, at 0.17, 0.39, 0.61 and 0.83 of the bunk depth,
                // facing out from that end along x.
                var y = bb.Min.Y + bb.Size.Y * .62f;
                var stockings = new Deco { Name = "stockings", Kind = DecoKind.Stockings,
                    Pts = Enumerable.Range(0, 4).Select(i => new Vec3(ex, y,
                        bb.Min.Z + bb.Size.Z * (.17f + .22f * i))).ToArray(), Out = new Vec3(atMin ? -1 : 1, 0, 0) };
                var why = WhyBlocked(stockings);
                // The first end that fits wins; the other end is then not tried.
                if (why == null) { deco.Add(stockings); break; }
                Miss(r, "stockings " + (atMin ? "lo" : "hi"), why);
            }
            if (deco.All(x => x.Kind != DecoKind.Stockings))
            {
                var midZ = (r.WallLoZ + r.WallHiZ) / 2f;
                // The long side tried is the one nearer the room's middle z, with its stockings
                // facing out from the bunks.
                var minSide = Math.Abs(bb.Min.Z - midZ) < Math.Abs(bb.Max.Z - midZ);
                var fz = minSide ? bb.Min.Z : bb.Max.Z;
                var y = bb.Min.Y + bb.Size.Y * .62f;
                // The x positions step by 0.16, giving 0.26, 0.42, 0.58 and 0.74 of the bunks'
                // length.
                var stockings = new Deco { Name = "stockings", Kind = DecoKind.Stockings,
                    Pts = Enumerable.Range(0, 4).Select(i => new Vec3(
                        bb.Min.X + bb.Size.X * (.26f + .16f * i), y, fz)).ToArray(), Out = new Vec3(0, 0, minSide ? -1 : 1) };
                var why = WhyBlocked(stockings);
                if (why == null) deco.Add(stockings); else Miss(r, "stockings front", why);
            }
        }
        if (r.Closet is { } cu)
        {
            // The closet's depth along its facing; a facing of (1,0,0) gives Size.X.
            var cd = cu.Size.X * Math.Abs(r.ClosetFacing.X) + cu.Size.Z * Math.Abs(r.ClosetFacing.Z);
            var hung = false;
            foreach (float row in new[] { 0f, .15f, .3f })
            foreach (float side in new[] { -1, 1 })
            {
                // Stops once one cane hangs, and skips rows deeper than half the depth minus 0.12.
                if (hung || row > cd / 2 - .12f) break;
                // The facing turned a quarter turn in x–z, flipped by side, picks the closet's
                // left or right face.
                var along = new Vec3(-r.ClosetFacing.Z, 0, r.ClosetFacing.X) * side;
                // The hook is at one side face of the closet, 0.45 above its centre, stepped
                // back from the front by the row.
                var hook = cu.Center + new Vec3(along.X * cu.Size.X / 2, 0, along.Z * cu.Size.Z / 2) + new Vec3(0f, .45f, 0f)
                    - r.ClosetFacing * row;
                var c = new Deco { Name = "candy_cane", Kind = DecoKind.CandyCane, Pts = new[] { hook },
                    Out = along };
                // The hook must lie within Inside under Contains with a −0.2 margin. Blocker runs
                // with furniture off and shelf triggers counted only on real overlap. Any
                // non-closet body overlapping by more than 0.02 also blocks; closet bodies never
                // do.
                var why = !r.Inside.Contains(hook, -.2f) ? "room" : Boxes(c)
                    .Select(b => Blocker(r, b, false, true) ??
                        r.Bodies.Where(s => !s.Name.StartsWith("Closet") && !s.Name.StartsWith("StorageCloset") && Layout.Overlap(b, s.Box) > .02f)
                            .Select(s => s.Name).FirstOrDefault())
                    .FirstOrDefault(x => x != null);
                if (why == null) { deco.Add(c); hung = true; }
                else Miss(r, $"candy_cane side {side} hook {hook}", why);
            }
        }
        // a wreath on each long wall, on a flat stretch as near the middle as is free
        foreach (var (lo, facing, tag) in new[] { (true, new Vec3(0, 0, 1), "T"), (false, new Vec3(0, 0, -1), "F") })
        {
            float WallSide(float at) => lo ? WallAt(r, at).Item1 : WallAt(r, at).Item2;
            // The wreath hangs 0.75 below the garland line; if that leaves less than 0.3 above
            // Headroom, a fixed 2.52 is used. GarlandY 3.75 gives 3.0, and BattleBus's 3.29 gives
            // 2.54.
            var soffit = r.GarlandY - .75f;
            if (soffit - .3f < Headroom) soffit = 2.52f;
            float bestX = float.NaN, bestZ = 0;
            var mid = (r.RunX0 + r.RunX1) / 2;
            // Scans every 0.1 within the run, inset 0.5, and keeps the clear spot nearest the
            // middle. The wreath stands 0.02 off the wall. It must clear Blocker and be more than
            // 1.2 in x or 1.5 in z from any placed tree.
            for (var x = r.RunX0 + .5f; x <= r.RunX1 - .5f; x += .1f)
            {
                var wall = WallSide(x);
                // a span across a step in the wall is no place for it
                if (Math.Abs(WallSide(x - .35f) - wall) > .02f ||
                    Math.Abs(WallSide(x + .35f) - wall) > .02f) continue;
                var z = lo ? wall + .02f : wall - .02f;
                var probe = new Deco { Kind = DecoKind.Wreath, Pts = new[] { new Vec3(x, soffit, z) }, Size = .6f, Out = facing };
                if (Boxes(probe).All(b => Blocker(r, b) == null) &&
                    deco.Where(t => t.Kind == DecoKind.Tree).All(
                        t => Math.Abs(t.Pts[0].X - x) > 1.2f || Math.Abs(t.Pts[0].Z - z) > 1.5f))
                    if (float.IsNaN(bestX) || Math.Abs(x - mid) < Math.Abs(bestX - mid))
                    { bestX = x; bestZ = z; }
            }
            // If no spot clears, that wall gets no wreath, and nothing is logged.
            if (!float.IsNaN(bestX)) deco.Add(new Deco { Name = $"wreath_{tag}", Kind = DecoKind.Wreath,
                Pts = new[] { new Vec3(bestX, soffit, bestZ) }, Size = .6f, Out = facing });
        }
        // outside: roof lights and icicles along both eaves
        void Eaves(float z, string tag)
        {
            // Hooks are spaced about 1.6 apart, with at least 2. The lights face away from the
            // room: −z on the low eave.
            var hooks = Math.Max(2, (int)Math.Round((r.EaveX1 - r.EaveX0) / 1.6f) + 1);
            var pts = Enumerable.Range(0, hooks).Select(i => new Vec3(
                r.EaveX0 + (r.EaveX1 - r.EaveX0) * i / (hooks - 1), r.EaveY, z)).ToArray();
            deco.Add(new Deco { Name = "roof_lights_" + tag, Kind = DecoKind.RoofLights, Pts = pts,
                Sag = .12f, Out = new Vec3(0, 0, tag == "T" ? -1 : 1), Outside = true });
            // Icicles span only the two end hooks, lowered 0.04, as a single chain.
            deco.Add(new Deco { Name = "icicles_" + tag, Kind = DecoKind.Icicles,
                Pts = new[] { pts[0] + new Vec3(0, -.04f, 0), pts[pts.Length - 1] + new Vec3(0, -.04f, 0) },
                Out = new Vec3(0, 0, tag == "T" ? -1 : 1), Outside = true });
        }
        Eaves(r.EaveLoZ, "T");
        Eaves(r.EaveHiZ, "F");
        // snow over every roof patch
        int n = 0;
        foreach (var ro in r.Roofs)
            deco.Add(new Deco { Name = $"snow_{n++}", Kind = DecoKind.Snow, Outside = true,
                Pts = new[] { ro.Min, ro.Max } });
        // The door wreath faces −x and is added without any check.
        deco.Add(new Deco { Name = "door_wreath", Kind = DecoKind.Wreath,
            Pts = new[] { r.DoorWreath },
            Size = .7f, Out = new Vec3(-1, 0, 0), Outside = true });
        return deco;
    }

    /// <summary>
    /// Lights hang at LightsY, capped 0.15 below the ceiling at z.
    /// </summary>
    static float LightsAt(Room r, float z) { return Math.Min(r.LightsY, r.CeilingAt(z) - .15f); }

    /// <summary>The room's two wall lines at x.</summary>
    public static (float, float) WallAt(Room r, float x) => r.WallsAt?.Invoke(x) ?? (r.WallLoZ, r.WallHiZ);

    /// <summary>Stretches of one wall with a steady line: (from, to, wall z).</summary>
    static IEnumerable<(float, float, float)> Straights(Room r, bool lo)
    {
        float Side(float at) => lo ? WallAt(r, at).Item1 : WallAt(r, at).Item2;
        var start = r.RunX0;
        var wall = Side(r.RunX0);
        var last = r.RunX0;
        // Samples every 0.1. A jump of more than 0.02 in the wall closes the stretch at the last
        // sample before it, and the stretch is kept if longer than 0.5. The 0.0001 lets the final
        // sample survive float drift.
        for (var x = r.RunX0 + .1f; x <= r.RunX1 + .0001f; x += .1f)
        {
            var w = Side(x);
            if (Math.Abs(w - wall) > .02f)
            {
                if (last - start > .5f) yield return (start, last, wall);
                start = x;
                wall = w;
            }
            last = x;
        }
        if (last - start > .5f) yield return (start, last, wall);
    }

    public static (float, float) VanillaWalls(float x)
    {
        // Constant below 2.4 and above 4.6, linear in between: x = 3.5 gives t = 0.5 and walls at
        // (−9.565, −3.76).
        if (x <= 2.4f) return (-8.77f, -4.61f);
        if (x >= 4.6f) return (-9.98f, -3.32f);
        var t = (x - 2.4f) / 2.1999998f;
        return (-9.15f + -.8299999f * t, -4.2f + .8799999f * t);
    }

    /// <summary>Runs along x where every box is clear and under the ceiling,
    /// at least minLen long.</summary>
    static IEnumerable<(float, float)> FreeRuns(Room r, float x0, float x1, Func<float, IEnumerable<Box3>> boxesAt, float minLen)
    {
        float? start = null;
        var last = x0;
        for (var x = x0; x <= x1 + .0001f; x += .1f)
        {
            // Each x sampled 0.1 apart counts as clear only if every box passes Blocker and stays
            // 0.03 under the ceiling; a run ends at the last clear sample.
            if (boxesAt(x).All(b => Blocker(r, b) == null && b.Max.Y <= r.CeilingAt(b.Center.Z) - .03f))
            {
                if (!start.HasValue) start = x;
                last = x;
            }
            else if (start.HasValue)
            {
                if (last - start.Value >= minLen) yield return (start.Value, last);
                start = null;
            }
        }
        if (start.HasValue && last - start.Value >= minLen) yield return (start.Value, last);
    }

    /// <summary>The tree with its presents and a gift: on a shelf where the hull
    /// has one, else the best clear spot against a wall.</summary>
    static List<Deco> TreeSpot(Room r)
    {
        if (r.ShelfTree.HasValue)
        {
            var shelf = r.ShelfTree.Value;
            // Tries offsets from the shelf centre outward, alternating sides, up to half the
            // shelf's length each way; the tree is 1 tall and faces the room's middle z.
            for (var f = .5f; f <= 1f; f += .05f)
                foreach (var sign in new[] { 1f, -1f })
                {
                    var alongX = shelf.Size.X >= shelf.Size.Z;
                    var off = sign * (f - .5f);
                    var at = alongX
                        ? new Vec3(shelf.Center.X + off * shelf.Size.X, shelf.Max.Y, shelf.Center.Z)
                        : new Vec3(shelf.Center.X, shelf.Max.Y, shelf.Center.Z + off * shelf.Size.Z);
                    var t = new Deco { Name = "tree", Kind = DecoKind.Tree, Pts = new[] { at }, Size = 1f,
                        Out = new Vec3(0, 0, shelf.Center.Z < (r.WallLoZ + r.WallHiZ) / 2f ? 1 : -1) };
                    var box = Boxes(t).First();
                    if (box.Max.Y > r.CeilingAt(at.Z) - .05f)
                        Miss(r, "shelf tree", "ceiling");
                    else if (Blocker(r, box) != null &&
                             Blocker(r, Box3.FromMinMax(new Vec3(box.Min.X, box.Min.Y + .03f, box.Min.Z), box.Max)) != null)
                        Miss(r, $"shelf tree@{at}", Blocker(r, Box3.FromMinMax(new Vec3(box.Min.X, box.Min.Y + .03f, box.Min.Z), box.Max)));
                    else
                    {
                        var found = new List<Deco> { t };
                        // A shelf tree gets no presents, only a floor gift from the wall spots; if
                        // every shelf spot fails, the floor search runs.
                        found.AddRange(FloorGift(r, null));
                        if (found.Count == 1) Miss(r, "gift", "no clear floor spot");
                        return found;
                    }
                }
        }
        var height = r.TreeHeight;
        var rad = TreeRadius(height);
        Deco best = null, bestGifts = null;
        var bestScore = float.MaxValue;
        // The main floor runs from 2.6 past the door end to the front end; the loft floor also
        // keeps rad + 0.1 from its start.
        var floors = new List<(float Top, float X0, float X1, float Z0, float Z1)>
            { (0f, r.DoorX + 2.6f, r.FrontX, r.WallLoZ, r.WallHiZ) };
        floors.AddRange(r.UpperFloors);
        foreach (var fl in floors)
            foreach (var gap in new[] { .08f, .2f })
                foreach (var loSide in new[] { true, false })
                    for (var x = fl.X0 + (fl.Top > 0f ? rad + .1f : 0f); x <= fl.X1 - rad - .1f; x += .1f)
                    {
                        var z0 = fl.Z0;
                        var z1 = fl.Z1;
                        // On the main floor with varying walls, z is narrowed to the tightest wall
                        // lines across the tree's footprint.
                        if (fl.Top <= 0f && r.WallsAt != null)
                            for (var dx = -rad; dx <= rad + .001f; dx += .1f)
                            {
                                var (wa, wb) = WallAt(r, x + dx);
                                z0 = Math.Max(z0, wa);
                                z1 = Math.Min(z1, wb);
                            }
                        var z = loSide ? z0 + rad + gap : z1 - rad - gap;
                        var dir = loSide ? 1f : -1f;
                        var at = new Vec3(x, fl.Top, z);
                        var tree = new Deco { Name = "tree", Kind = DecoKind.Tree, Pts = new[] { at },
                            Size = height, Out = new Vec3(0, 0, dir) };
                        var gifts = new Deco { Name = "presents", Kind = DecoKind.Presents, Pts = new[] { at },
                            Size = rad + .25f, Out = new Vec3(0, 0, dir) };
                        // Box bottoms are raised to 0.03 above the floor so the floor itself never
                        // blocks.
                        var boxes = Boxes(tree).Concat(Boxes(gifts))
                            .Select(b => Box3.FromMinMax(new Vec3(b.Min.X, Math.Max(b.Min.Y, fl.Top + .03f), b.Min.Z), b.Max))
                            .ToList();
                        string why = null;
                        foreach (var b in boxes)
                        {
                            why = Blocker(r, b) ?? (b.Max.Y > r.CeilingAt(b.Center.Z) - .1f ? "ceiling"
                                : !r.Inside.Contains(b.Min, .01f) || !r.Inside.Contains(b.Max, .01f) ? "room" : null);
                            if (why != null) break;
                        }
                        if (why != null)
                        {
                            Miss(r, "tree", why);
                            Miss(r, $"tree@{gap:0.00}{(dir > 0f ? "T" : "F")}{x:0.0}", why);
                        }
                        else
                        {
                            // Lower is better: the distance to the nearest end wall or tall piece,
                            // up to 0.15 for lying toward the door, 0.5 for the wider gap, and 1
                            // for a raised floor. A tree 0.3 from its neighbour at mid-length with
                            // the narrow gap on the main floor scores 0.375.
                            var score = NearestSide(r, Boxes(tree).First()) + .15f * (r.FrontX - x) / (r.FrontX - r.DoorX)
                                + (gap > .1f ? .5f : 0f) + (fl.Top > 0f ? 1f : 0f);
                            if (score < bestScore)
                            {
                                bestScore = score;
                                best = tree;
                                bestGifts = gifts;
                            }
                        }
                    }
        // With no clear spot, Place gets null and adds no tree, presents or gift.
        if (best == null) return null;
        var placed = new List<Deco> { best, bestGifts };
        placed.AddRange(FloorGift(r, best));
        return placed;
    }

    /// <summary>Distance from the box to the nearest end wall or tall piece
    /// beside it along x.</summary>
    static float NearestSide(Room r, Box3 b)
    {
        // Starts from the end walls. Only pieces at least 1 tall that come within 0.2 of the box
        // in z count, and a piece overlapping the box in x is ignored.
        var best = Math.Min(b.Min.X - r.DoorX, r.FrontX - b.Max.X);
        foreach (var d in r.Bodies.Select(o => o.Box).Concat(r.Solids.Select(s => s.Box)))
        {
            if (d.Max.Z < b.Min.Z - .2f || d.Min.Z > b.Max.Z + .2f || d.Size.Y < 1f) continue;
            if (d.Max.X <= b.Min.X) best = Math.Min(best, b.Min.X - d.Max.X);
            else if (d.Min.X >= b.Max.X) best = Math.Min(best, d.Min.X - b.Max.X);
        }
        return best;
    }

    /// <summary>One gift on the floor: near the tree if there is one, else
    /// along the walls.</summary>
    static IEnumerable<Deco> FloorGift(Room r, Deco tree)
    {
        var spots = new List<Vec3>();
        if (tree != null)
        {
            var c = tree.Pts[0];
            var dist = TreeRadius(tree.Size) + .75f;
            // Spots lie within about ±1.2 rad of the tree's Out, at its radius plus 0.75, lifted
            // 0.05.
            for (var a = -1.2f; a <= 1.2f; a += .2f)
            {
                var ang = (float)Math.Atan2(tree.Out.Z, tree.Out.X) + a;
                spots.Add(new Vec3(c.X + (float)Math.Cos(ang) * dist, c.Y + .05f, c.Z + (float)Math.Sin(ang) * dist));
            }
        }
        // Wall spots every 0.25 from 2 past the door end to 1 before the front, 0.6 off each wall,
        // tried after any tree spots.
        for (var x = r.DoorX + 2f; x < r.FrontX - 1f; x += .25f)
        {
            var (wa, wb) = WallAt(r, x);
            spots.Add(new Vec3(x, .05f, wa + .6f));
            spots.Add(new Vec3(x, .05f, wb - .6f));
        }
        foreach (var s in spots)
        {
            var g = new Deco { Name = "gift", Kind = DecoKind.Gift, Pts = new[] { s } };
            // The first clear spot wins, so there is at most one gift, and none if every spot is
            // blocked.
            if (Boxes(g).All(b => Blocker(r, b) == null))
            {
                yield return g;
                break;
            }
        }
    }
}
