using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GameNetcodeStuff;
using NewShip.Core;
using Unity.Netcode;
using UnityEngine;

namespace NewShip
{
    internal static class Reseat
    {
        /// How close a surface must be to count as touching the piece
        private const float Contact = 0.12f;
        /// The layers a ray looks for a floor on
        private const int FloorMask = (1 << 0) | (1 << 8) | (1 << 11);
        /// The layers that block a new spot
        private const int BlockMask = (1 << 0) | (1 << 8) | (1 << 11) | (1 << 27);
        /// <summary>
        /// Unlockable indices delivered to the host, waiting for the next tick.
        /// </summary>
        private static readonly HashSet<int> deliveredFurniture = new HashSet<int>();
        /// Height above the hull floor that a floor ray starts from
        private const float RayTop = 2.2f;
        /// Enough to try every spot along every wall, and to give up quickly on a ship the piece cannot fit on
        private const int MaxTries = 900;

        /// Top-level names of the vanilla ship's parts
        private static readonly HashSet<string> VanillaTop = new HashSet<string>(VanillaBoxes.Paths.Select(p => p.Split('/')[0]));

        /// The host's furniture layout per hull: piece -> local position and rotation on this ship
        private static readonly Dictionary<int, Dictionary<int, Pose>> memory = new Dictionary<int, Dictionary<int, Pose>>();
        const string MemoryKey = "NewShip_Placed";
        /// The ship upgrades' own catwalks and stairs are children of the ship and should stay wherever they are
        private static readonly string[] OwnNames = { "FallbackPorch", "LadderClimb", "Catwalk", "CatwalkStairs", "NewShipXmas" };

        /// Stray passes left, and when the next one runs
        private static int strayPasses;
        private static float strayAt;
        /// The hull whose remembered furniture goes back once `recallAt` has passed
        private static HullId recallHull;
        /// <summary>
        /// -1 means no recall is pending. Times are realtimeSinceStartup.
        /// </summary>
        private static float recallAt = -1f;

        private static string UnlockableName(PlaceableShipObject placeable) =>
            StartOfRound.Instance.unlockablesList.unlockables[placeable.unlockableID].unlockableName;

        /// A piece that hangs from something above rather than standing on the floor
        private static bool NeedsMount(PlaceableShipObject placeable) =>
            UnlockableName(placeable) == "Disco Ball";

        /// Pieces we check for a surface next to them: the mount above, plus the wall painting
        private static bool CheckedMount(PlaceableShipObject placeable) =>
            NeedsMount(placeable) || UnlockableName(placeable) == "Classic painting";

        /// Set when the host receives a piece, so the next tick puts it in place
        internal static void Delivered(StartOfRound sor, int index)
        {
            // Only the host acts, and only while flying a built hull. Indices with no spawned
            // object are ignored.
            if (!sor.IsServer || Flying == null || !sor.SpawnedShipUnlockables.TryGetValue(index, out GameObject obj) || obj == null) return;
            var placeable = obj.GetComponentInChildren<PlaceableShipObject>();
            if (placeable != null && !WeaponsRack(placeable)) deliveredFurniture.Add(index);
        }

        /// The box the piece's collider would occupy with its pivot at `newPivot`, turned by `turn`
        private static Bounds PoseBounds(Collider col, Vector3 newPivot, Quaternion turn)
        {
            var tf = col.transform;
            var now = col.bounds;
            if (!(col is BoxCollider box))
                return new Bounds(newPivot + turn * (now.center - tf.position), now.size);
            // For a box collider the eight corners are turned and wrapped, so the result stays
            // correct after a rotation. `turn` is applied after the current transform, so it is a
            // change of rotation, not an absolute one. Other colliders keep their current world
            // size and only their centre is turned.
            Bounds b = new Bounds(newPivot + turn * tf.TransformVector(box.center), Vector3.zero);
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sy = -1; sy <= 1; sy += 2)
                    for (int sz = -1; sz <= 1; sz += 2)
                        b.Encapsulate(newPivot + turn * tf.TransformVector(box.center + Vector3.Scale(box.size * 0.5f, new Vector3(sx, sy, sz))));
            return b;
        }

        /// The nearest surface of the ship in `dir`. A surface not facing the ray does not count; furniture counts only when `counter` is set.
        private static bool Surface(Vector3 from, Vector3 dir, float reach, PlaceableShipObject p, bool counter, out RaycastHit hit)
        {
            hit = default;
            foreach (var h in Physics.RaycastAll(from, dir, reach, FloorMask, QueryTriggerInteraction.Ignore))
            {
                // RaycastAll returns hits in no set order, so the nearest accepted hit is kept by
                // comparing distances.
                if (hit.collider != null && h.distance >= hit.distance) continue;
                // The surface must face back along the ray, within about 45 degrees (cos 45° ≈
                // 0.707), so a wall grazed edge-on does not count as a floor or ceiling.
                if (Vector3.Dot(h.normal, -dir) < 0.7f) continue;
                if (h.collider == p.placeObjectCollider) continue;
                if (p.parentObject != null && h.transform.IsChildOf(p.parentObject.transform)) continue;
                var furniture = IsFurniture(h.collider);
                // Furniture is accepted only when `counter` is set. Anything else must be under
                // the ship, so terrain and outside objects never count.
                if (furniture ? !counter : !h.transform.IsChildOf(Ship)) continue;
                hit = h;
            }
            return hit.collider != null;
        }

        /// How far the box `b` reaches from its centre along `dir`
        private static float Reach(Bounds b, Vector3 dir) =>
            Mathf.Abs(dir.x) * b.extents.x + Mathf.Abs(dir.y) * b.extents.y + Mathf.Abs(dir.z) * b.extents.z;

        /// Does the piece rest on something, or touch a wall or a ceiling, in any of the six directions?
        private static bool MountSupported(PlaceableShipObject p, Bounds b)
        {
            foreach (var n in new[] { Vector3.down, Vector3.up, Ship.forward, -Ship.forward, Ship.right, -Ship.right })
                if (Surface(b.center, n, Reach(b, n) + Contact, p, n == Vector3.down, out _)) return true;
            return false;
        }

        /// Hang the piece under the nearest ceiling that leaves it clear of everything else
        private static bool MountFurniture(PlaceableShipObject p, List<Bounds> keepOut, List<Bounds> taken)
        {
            var col = p.placeObjectCollider;
            var b = col.bounds;
            var start = Start(b.center);
            // At most 300 spots are tried for a ceiling.
            foreach (var q in Fit.Candidates(Strict, start, 0).Take(300))
            {
                // The ray starts 1.5 above the spec's zero height and reaches the full room
                // height.
                if (!Surface(Ship.TransformPoint(new Vector3(q.X, 1.5f, q.Z)), Vector3.up, Room.Size.Y, p, counter: false, out var hit)) continue;
                // The candidate sits off the ceiling by its own reach along the normal plus 3 mm.
                // With a downward normal and 0.4 half-height, its centre is 0.403 below the hit.
                var candidate = new Bounds(hit.point + hit.normal * (Reach(b, hit.normal) + 0.003f), b.size);
                if (!Fit.InsideRoom(Room, V(Ship.InverseTransformPoint(candidate.center)), V(candidate.extents)) || keepOut.Any(k => k.Intersects(Body(candidate))) || Blocked(candidate, p, taken)) continue;
                // The pivot is the candidate centre minus the collider's current centre-to-pivot
                // offset, so the collider lands where the candidate was tested.
                Place(p, candidate.center - (b.center - col.transform.position));
                taken.Add(Body(col.bounds));
                return true;
            }
            return false;
        }

        private static StartOfRound Sor => StartOfRound.Instance;
        private static Transform Ship => Applier.Ship;
        /// The hull the ship currently flies as; null while parked at the fallback
        private static HullSpec Flying => Current.Spec != null && Current.Spec.Built ? Current.Spec : null;
        /// The room furniture must stay inside, in spec coordinates
        internal static Box3 Room => Flying?.Room ?? Vanilla.InnerRoom;
        /// Where furniture is reseated - inside the hull's own walls, and clear of them
        internal static Box3 Strict => Flying != null ? Flying.StrictRoom : Shrink(Vanilla.InnerRoom, 0.6f);
        /// <summary>
        /// Only x and z shrink, by `m` on each side. With 0.6, 1.2 comes off each floor axis and
        /// the height is kept.
        /// </summary>
        private static Box3 Shrink(Box3 b, float m) => new Box3(b.Center, new Vec3(b.Size.X - 2f * m, b.Size.Y, b.Size.Z - 2f * m));
        private static Vec3 V(Vector3 v) => new Vec3(v.x, v.y, v.z);

        /// The gun rack is another mod's object that places itself; the furniture pass leaves it alone
        private static bool WeaponsRack(PlaceableShipObject p) => p.GetType().FullName == "HazardPay.GunRackMount";

        /// What the rack currently occupies - a body box each
        private static IEnumerable<Bounds> RackObstacles() => UnityEngine.Object
            .FindObjectsOfType<PlaceableShipObject>()
            .Where(p => WeaponsRack(p) && p.placeObjectCollider != null && p.parentObject != null && !p.parentObject.disableObject)
            .Select(p => Body(p.placeObjectCollider.bounds));

        internal static bool Usable(StartOfRound sor, PlaceableShipObject p)
        {
            // The ID is bounds-checked here. Everything built from Placed can then index the
            // unlockables list directly.
            if (p == null || WeaponsRack(p) || p.placeObjectCollider == null || p.unlockableID < 0 || p.unlockableID >= sor.unlockablesList.unlockables.Count) return false;
            var u = sor.unlockablesList.unlockables[p.unlockableID];
            // Only pieces the crew owns and that are not in storage count.
            return !u.inStorage && (u.hasBeenUnlockedByPlayer || u.alreadyUnlocked);
        }

        /// Every usable placeable piece, in unlockable ID order
        internal static List<PlaceableShipObject> Placed() =>
            UnityEngine.Object.FindObjectsOfType<PlaceableShipObject>()
                .Where(p => Usable(Sor, p))
                .OrderBy(p => p.unlockableID).ToList();

        /// Pieces on a socket, or that already fit, keep their place; the rest are moved. `only` limits the pass to pieces just delivered, so placed furniture stays untouched.
        internal static List<PlaceableShipObject> Furniture(List<PlaceableShipObject> pieces, out int stuck, HashSet<int> only = null)
        {
            stuck = 0;
            var placed = new List<PlaceableShipObject>();
            if (Sor == null || Ship == null || ShipBuildModeManager.Instance == null) return placed;
            Physics.SyncTransforms();
            var keepOut = KeepOut();
            var socketed = Socketed();
            // With `only` set, every other piece is an obstacle at its current place. Otherwise
            // `taken` starts empty and fills in ID order, so lower IDs keep their spots first.
            var taken = only == null ? new List<Bounds>() : pieces.Where(p => !only.Contains(p.unlockableID)).Select(p => Body(p.placeObjectCollider.bounds)).ToList();
            // The rack stands free - no socket, but nobody may put a piece on top of it
            taken.AddRange(RackObstacles());
            var moves = new List<PlaceableShipObject>();
            foreach (var p in pieces)
            {
                if (only != null && !only.Contains(p.unlockableID)) continue;
                // Pieces that keep their place are taken first, so moved pieces avoid them.
                if (OnSocket(p, socketed) || Fits(p, taken)) taken.Add(Body(p.placeObjectCollider.bounds));
                else moves.Add(p);
            }
            foreach (var p in moves)
            {
                if (NeedsMount(p))
                {
                    if (MountFurniture(p, keepOut, taken)) placed.Add(p);
                    else
                    {
                        // Leave it where it is instead of dropping it in the middle of the room
                        stuck++;
                        // A piece with no mount stays where it is but still occupies its place.
                        taken.Add(Body(p.placeObjectCollider.bounds));
                        Plugin.Log.LogWarning($"No clear mount for {Name(p)} on this hull");
                    }
                    continue;
                }
                if (Relocate(p, keepOut, taken, out var where)) { placed.Add(p); Plugin.V($"re-seat {Name(p)} at {where}"); }
                else { stuck++; placed.Add(p); }  // stuck furniture still gets synced to clients
            }
            return placed;
        }

        /// Every prop socket on the current spec, resolved on this ship
        private static HashSet<Transform> Socketed()
        {
            var set = new HashSet<Transform>();
            var spec = Flying;
            if (spec == null) return set;
            foreach (var s in spec.Sockets)
            {
                var t = Applier.Resolve(Sor, Ship, s.Drives);
                if (t != null) set.Add(t);
            }
            return set;
        }

        /// A piece counts as on a socket if it sits below a socketed prop, below the ship's horn, or is a vanilla part of the ship still inside the room. The ancestor walk stops at the ship.
        private static bool OnSocket(PlaceableShipObject p, HashSet<Transform> socketed)
        {
            // A piece a player has moved no longer counts as socketed, even if it still sits on
            // its prop.
            if (Sor.unlockablesList.unlockables[p.unlockableID].hasBeenMoved) return false;
            if (HornMount.IsHorn(p.parentObject)) return true;
            var parent = p.parentObject != null ? p.parentObject.transform : p.transform;
            // A vanilla part must be a direct child of the ship and have its collider centre
            // inside the room, with zero margin.
            if (parent.parent == Ship && VanillaTop.Contains(parent.name) &&
                Room.Contains(V(Ship.InverseTransformPoint(p.placeObjectCollider.bounds.center)), 0f))
                return true;
            // Both the parent object's chain and the piece's own chain are checked. Each walk
            // stops before the ship itself.
            for (var t = parent; t != null && t != Ship; t = t.parent)
                if (socketed.Contains(t)) return true;
            for (var t = p.transform; t != null && t != Ship; t = t.parent)
                if (socketed.Contains(t)) return true;
            return false;
        }

        private static bool Fits(PlaceableShipObject p, List<Bounds> taken)
        {
            var collider = p.placeObjectCollider;
            var b = collider.bounds;
            if (!Fit.InsideRoom(Room, V(Ship.InverseTransformPoint(b.center)), V(b.extents))) return false;
            if (Blocked(b, p, taken)) return false;
            if (CheckedMount(p)) return MountSupported(p, b);
            // Wall pieces need no floor. Everything else needs a floor under it.
            return p.AllowPlacementOnWalls || UnderFloor(b, p);
        }

        /// Collider bounds a little smaller than the item the player sees.
        internal static Bounds Body(Bounds b)
        {
            var s = b.size;
            // Body insets x and z by 10% per side, raises the bottom by the smaller of 0.15 and
            // 30% of the height, and lowers the top by 5%, so the floor a piece stands on does not
            // count as overlapping it. A 1 x 2 x 1 box from y 0 to 2 becomes x 0.1..0.9 and y
            // 0.15..1.9.
            var min = b.min + new Vector3(s.x * 0.1f, Mathf.Min(0.15f, s.y * 0.3f), s.z * 0.1f);
            var max = b.max - new Vector3(s.x * 0.1f, s.y * 0.05f, s.z * 0.1f);
            // Raise and drop together take at most 35% of the height, so this only catches a
            // zero-height box, which still gets a 5 cm body.
            if (max.y <= min.y) max.y = min.y + 0.05f;
            var res = new Bounds();
            res.SetMinMax(min, max);
            return res;
        }

        private static bool Blocked(Bounds b, PlaceableShipObject self, List<Bounds> taken)
        {
            var body = Body(b);
            foreach (var o in taken)
                if (o.Intersects(body)) return true;
            // The overlap box is axis-aligned, matching the Bounds it was built from.
            foreach (var c in Physics.OverlapBox(body.center, body.extents, Quaternion.identity, BlockMask, QueryTriggerInteraction.Ignore))
                if (!Ignore(c, self)) return true;
            return false;
        }

        private static bool Ignore(Collider c, PlaceableShipObject self)
        {
            var tf = c.transform;
            if (self != null)
            {
                if (c == self.placeObjectCollider || tf.IsChildOf(self.transform)) return true;
                if (self.parentObject != null && tf.IsChildOf(self.parentObject.transform)) return true;
                if (self.parentObjectSecondary != null && tf.IsChildOf(self.parentObjectSecondary)) return true;
            }
            return c.GetComponentInParent<GrabbableObject>() != null ||
                   c.GetComponentInParent<PlayerControllerB>() != null ||
                   c.GetComponentInParent<EnemyAI>() != null ||
                   IsFurniture(c) ||
                   c.gameObject.layer == 26;
        }

        /// Furniture and objects that follow the ship
        private static bool IsFurniture(Collider c) =>
            c.GetComponentInParent<AutoParentToShip>() != null || c.GetComponentInParent<PlaceableShipObject>() != null;

        private static bool UnderFloor(Bounds b, PlaceableShipObject self)
        {
            // The ray starts 0.3 above the box bottom and reaches 1, so a floor up to 0.7 below
            // the bottom still counts.
            var origin = new Vector3(b.center.x, b.min.y + 0.3f, b.center.z);
            return Floor(origin, 1f, self, out _);
        }

        /// The nearest floor below `from` within `reach` that is not ignored
        private static bool Floor(Vector3 from, float reach, PlaceableShipObject self, out RaycastHit floor)
        {
            floor = default;
            var ray = Physics.RaycastAll(from, Vector3.down, reach, FloorMask, QueryTriggerInteraction.Ignore);
            // Hits are sorted so the nearest one that is not ignored is the floor.
            Array.Sort(ray, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in ray)
            {
                if (!Ignore(h.collider, self)) { floor = h; return true; }
            }
            return false;
        }

        /// Everything a new spot must not cover: the ship's interaction triggers, the door and the player spawns
        private static List<Bounds> KeepOut()
        {
            var list = new List<Bounds>();
            // A spot is a box from the transform up to 2 above it, `r` wide on x and z. The door
            // gets 2.2 and each spawn 0.9.
            void Spot(Transform t, float r) { if (t != null) list.Add(new Bounds(t.position + Vector3.up, new Vector3(r, 2f, r))); }
            // Without ship bounds, a 40 m cube around the ship decides which triggers count.
            var bounds = Sor.shipBounds != null ? Sor.shipBounds.bounds : new Bounds(Ship.position, Vector3.one * 40f);
            foreach (var d in UnityEngine.Object.FindObjectsOfType<InteractTrigger>())
            {
                var trigger = d != null ? d.GetComponent<Collider>() : null;
                if (trigger == null || !trigger.enabled || !bounds.Intersects(trigger.bounds)) continue;
                if (trigger.GetComponentInParent<PlayerControllerB>() != null || trigger.GetComponentInParent<GrabbableObject>() != null || trigger.GetComponentInParent<EnemyAI>() != null || IsFurniture(trigger)) continue;
                var box = trigger.bounds;
                // Expand grows the size, so this adds 0.25 on each side in x and z.
                box.Expand(new Vector3(0.5f, 0f, 0.5f));
                list.Add(box);
            }
            Spot(Sor.shipDoorNode, 2.2f);
            if (Sor.playerSpawnPositions != null) foreach (var t in Sor.playerSpawnPositions) Spot(t, 0.9f);
            return list;
        }

        /// Where a search for a piece starts, in spec coordinates; a point outside the room is carried over with Map
        private static Vec3 Start(Vector3 world)
        {
            var local = V(Ship.InverseTransformPoint(world));
            // A point in the room, with a -0.2 margin, is used as it is.
            return Room.Contains(local, -0.2f) ? local : Map(local);
        }

        /// Carry a point from the vanilla room over to the strict one, scaled on both floor axes
        internal static Vec3 Map(Vec3 p)
        {
            var src = Vanilla.InnerRoom; var dst = Strict;
            // Both floor axes are scaled in proportion and clamped to 0..1, so a point outside
            // lands on the edge. With a vanilla X range of -5..5 and a strict X range of -3..3, X
            // 2.5 gives a fraction of 0.75 and maps to 1.5. Y is kept.
            var fx = Mathf.Clamp01((p.X - src.Min.X) / src.Size.X);
            var fz = Mathf.Clamp01((p.Z - src.Min.Z) / src.Size.Z);
            return new Vec3(dst.Min.X + fx * dst.Size.X, p.Y, dst.Min.Z + fz * dst.Size.Z);
        }

        private static bool Relocate(PlaceableShipObject p, List<Bounds> keepOut, List<Bounds> taken, out Vec3 where)
        {
            var col = p.placeObjectCollider;
            var bounds = col.bounds;
            var offset = bounds.center - col.transform.position;

            var start = Start(bounds.center);
            int tries = 0;
            foreach (var q in Fit.Candidates(Strict, start, 0))
            {
                if (++tries > MaxTries) break;
                // The ray starts RayTop above the spec's zero height and reaches 1.2 further down,
                // 3.4 in all.
                var world = Ship.TransformPoint(new Vector3(q.X, RayTop, q.Z));
                if (!Floor(world, RayTop + 1.2f, p, out var floor)) continue;
                // Only a floor at the hull's deck height counts
                var deckY = Ship.InverseTransformPoint(floor.point).y;
                // A hit above 1.3 in ship space is a table top or a shelf, not the deck.
                if (deckY < Room.Min.Y || deckY > 1.3f) continue;
                // x and z are chosen so the collider centre, not the pivot, lands on the
                // candidate. Height is the floor plus the piece's own yOffset.
                var pivot = new Vector3(world.x - offset.x, floor.point.y + p.yOffset, world.z - offset.z);
                var candidate = new Bounds(pivot + offset, bounds.size);
                if (!Fit.InsideRoom(Room, V(Ship.InverseTransformPoint(candidate.center)), V(candidate.extents))) continue;
                var body = Body(candidate);
                if (keepOut.Any(k => k.Intersects(body))) continue;
                if (Blocked(candidate, p, taken)) continue;
                Place(p, pivot);
                taken.Add(body);
                where = q;
                return true;
            }

            // Still put it on the floor, at the closest spot inside the room
            where = Clamp(start, Strict);
            var world2 = Ship.TransformPoint(new Vector3(where.X, RayTop, where.Z));
            // With no floor under the clamped spot, the ship origin's height is used.
            var fy = Floor(world2, RayTop + 1.2f, p, out var f2) ? f2.point.y : Ship.TransformPoint(Vector3.zero).y;
            var pivot2 = new Vector3(world2.x - offset.x, fy + p.yOffset, world2.z - offset.z);
            Place(p, pivot2);
            // The fallback spot is taken too, so later pieces do not land on it.
            taken.Add(Body(new Bounds(pivot2 + offset, bounds.size)));
            Plugin.Log.LogWarning($"No clear floor for {Name(p)}; put it inside at {where} anyway");
            return false;
        }

        private static Vec3 Clamp(Vec3 p, Box3 r) =>
            new Vec3(Mathf.Clamp(p.X, r.Min.X, r.Max.X), p.Y, Mathf.Clamp(p.Z, r.Min.Z, r.Max.Z));

        private static void Place(PlaceableShipObject p, Vector3 target)
            => Place(p, target, p.mainMesh.transform.eulerAngles);

        private static void Place(PlaceableShipObject p, Vector3 target, Vector3 euler)
        {
            ShipBuildModeManager.Instance.PlaceShipObject(target, euler, p, false);
            if (p.parentObject != null) p.parentObject.MoveToOffset();  // doors, signs, the security case
            // Later overlap and ray checks in the same pass must see the new position.
            Physics.SyncTransforms();
        }

        internal static string Name(PlaceableShipObject p) =>
            p.parentObject != null ? p.parentObject.name : p.name;

        /// Push the new positions out to clients through the build mode's server RPC, sent as the host
        internal static void Sync(IEnumerable<PlaceableShipObject> pieces)
        {
            var network = NetworkManager.Singleton;
            var mgr = ShipBuildModeManager.Instance;
            if (network == null || !network.IsServer || mgr == null || GameNetworkManager.Instance?.localPlayerController == null) return;
            // The host's own client ID is sent as the one who placed the piece.
            var me = (int)GameNetworkManager.Instance.localPlayerController.playerClientId;
            foreach (var p in pieces)
            {
                var net = p.parentObject != null ? p.parentObject.GetComponent<NetworkObject>() : p.GetComponentInParent<NetworkObject>();
                if (net == null || !net.IsSpawned) continue;
                var u = Sor.unlockablesList.unlockables[p.unlockableID];
                mgr.PlaceShipObjectServerRpc(u.placedPosition, u.placedRotation, net, me);
            }
        }

        internal static void ClearMemory() { memory.Clear(); }

        /// Remember a ship's furniture; `replace` throws the hull's old memory away first
        internal static void Remember(HullId hull, IEnumerable<PlaceableShipObject> pieces, bool replace)
        {
            if (!memory.TryGetValue((int)hull, out var map)) memory[(int)hull] = map = new Dictionary<int, Pose>();
            if (replace) map.Clear();
            var inv = Quaternion.Inverse(Ship.rotation);
            foreach (var p in pieces)
            {
                var u = Sor.unlockablesList.unlockables[p.unlockableID];
                // A zero position with no player move means the piece was never placed, so it is
                // not remembered.
                if (!u.hasBeenMoved || u.placedPosition == Vector3.zero) continue;  // never placed by a player
                // Poses are stored relative to the ship, so they survive the ship moving or
                // turning.
                map[p.unlockableID] = new Pose { Pos = Ship.InverseTransformPoint(u.placedPosition), Rot = (inv * Quaternion.Euler(u.placedRotation)).eulerAngles };
            }
        }

        /// Put the remembered furniture back where it was left, wherever it still fits on this hull
        internal static List<PlaceableShipObject> Recall(HullId hull, List<PlaceableShipObject> pieces)
        {
            var done = new List<PlaceableShipObject>();
            if (!memory.TryGetValue((int)hull, out var map) || map.Count == 0) return done;
            Physics.SyncTransforms();
            var bounds = RackObstacles().ToList();   // The rack is a wall too
            // Every piece starts as an obstacle at its current body. A placed piece's entry is
            // replaced by its new body, and each piece leaves out its own entry.
            var placed = pieces.ToDictionary(p => p, p => Body(p.placeObjectCollider.bounds));
            foreach (var p in pieces)
            {
                if (!map.TryGetValue(p.unlockableID, out var pose)) continue;
                var col = p.placeObjectCollider;
                var pivot = Ship.TransformPoint(pose.Pos);
                var rotation = Ship.rotation * Quaternion.Euler(pose.Rot);
                // The turn passed is the change from the mesh's current rotation to the remembered
                // one, which is what PoseBounds expects.
                var b = PoseBounds(col, pivot, rotation * Quaternion.Inverse(p.mainMesh.transform.rotation));
                var taken = placed.Where(kv => kv.Key != p).Select(kv => kv.Value).Concat(bounds).ToList();
                if (!Fit.InsideRoom(Room, V(Ship.InverseTransformPoint(b.center)), V(b.extents))) continue;  // Not on this hull
                if (Blocked(b, p, taken)) continue;
                if (CheckedMount(p) && !MountSupported(p, b)) continue;  // Same rule Fits applies at placement time
                Place(p, pivot, rotation.eulerAngles);
                placed[p] = Body(b);
                done.Add(p);
            }
            return done;
        }

        internal static void LoadMemory(string file)
        {
            memory.Clear();
            string data = null;
            try { if (ES3.KeyExists(MemoryKey, file)) data = ES3.Load<string>(MemoryKey, file); }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't read the remembered furniture: " + e.Message); }
            if (string.IsNullOrEmpty(data)) return;
            foreach (var part in data.Split(';'))
            {
                var f = part.Split(',');
                // Eight fields per entry: hull, unlockable ID, three position and three rotation
                // values, for example "2,5,1.5,0,-3,0,90,0". Malformed entries are dropped.
                if (f.Length != 8) continue;
                var v = new float[6];
                // The single & is needed because both parses must run: with && the second out
                // variable would not be definitely assigned when the first parse fails, so `id`
                // could not be used below.
                bool ok = int.TryParse(f[0], out var hull) & int.TryParse(f[1], out var id);
                for (int i = 0; i < 6; i++) ok &= float.TryParse(f[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
                if (!ok) continue;
                if (!memory.TryGetValue(hull, out var map)) memory[hull] = map = new Dictionary<int, Pose>();
                map[id] = new Pose { Pos = new Vector3(v[0], v[1], v[2]), Rot = new Vector3(v[3], v[4], v[5]) };
            }
        }

        /// Store every hull's remembered furniture in the save file, the current layout included
        internal static void SaveMemory(string file)
        {
            // The current hull's memory is replaced with its live layout before writing.
            if (Sor != null && Ship != null) Remember(Current.Hull, Placed(), replace: true);
            var data = new StringBuilder();
            foreach (var h in memory)
                foreach (var kv in h.Value)
                {
                    if (data.Length > 0) data.Append(';');
                    data.Append(h.Key).Append(',').Append(kv.Key);
                    foreach (var x in new[] { kv.Value.Pos.x, kv.Value.Pos.y, kv.Value.Pos.z, kv.Value.Rot.x, kv.Value.Rot.y, kv.Value.Rot.z })
                        data.Append(',').Append(x.ToString("0.###", CultureInfo.InvariantCulture));
                }
            // An empty string is still written when the key exists, so cleared memory replaces the
            // old entry. No key is created for nothing.
            if (data.Length > 0 || ES3.KeyExists(MemoryKey, file)) ES3.Save(MemoryKey, data.ToString(), file);
        }

        /// Objects on the ship that are neither furniture nor known parts and sit outside the new hull or in its walls are moved inside. `names` collects what moved.
        internal static int Strays(List<string> names = null)
        {
            var hull = Flying;
            var ship = Ship;
            if (hull == null || ship == null || !Plugin.SnapOthers.Value) return 0;
            int moved = 0;
            for (int i = 0; i < ship.childCount; i++)
            {
                var t = ship.GetChild(i);
                if (!t.gameObject.activeInHierarchy || Known(t)) continue;
                if (!Visible(t, out var b)) continue;
                var local = V(ship.InverseTransformPoint(b.center));
                // Objects already inside the hull, with a 0.05 margin, and clear of its walls stay
                // put.
                if (hull.Room.Contains(local, 0.05f) && !InHullWall(b)) continue;
                // Objects outside the vanilla room, with a 0.3 margin, were never inside the ship
                // and are left alone.
                if (!Vanilla.InnerRoom.Contains(local, 0.3f)) continue;
                // An object whose bottom is below 0.6 in ship space is treated as standing on the
                // floor.
                bool floor = ship.InverseTransformPoint(b.min).y < 0.6f;
                var where = Clamp(Map(local), hull.StrictRoom);
                var shift = SpotFor(ship, hull, b, where, floor);
                Restore.Keep(t);
                t.position += shift;
                moved++;
                names?.Add(t.name);
                Plugin.V($"re-seat {t.name}: {local} -> {V(ship.InverseTransformPoint(b.center + shift))}");
            }
            if (moved > 0) Physics.SyncTransforms();
            return moved;
        }

        /// The offset that moves a stray's box `wb` to a spot near `to` (spec coords) that is clear of the hull's walls - flat on the floor below when `onFloor`
        private static Vector3 SpotFor(Transform ship, HullSpec hull, Bounds wb, Vec3 to, bool onFloor)
        {
            var fallback = Vector3.zero;
            var found = false;
            int tries = 0;
            // The target itself is tried first, then up to 299 nearby candidates.
            foreach (var q in new[] { to }.Concat(Fit.Candidates(hull.StrictRoom, to, 0)))
            {
                if (++tries > 300) break;
                var here = ship.TransformPoint(new Vector3(q.X, onFloor ? RayTop : to.Y, q.Z));
                Vector3 pos;
                if (onFloor)
                {
                    if (!Floor(here, RayTop + 1.2f, null, out var floor)) continue;
                    // The box bottom goes 1 cm above the floor: floor height plus half the box
                    // height plus 0.01.
                    pos = new Vector3(here.x, floor.point.y + (wb.center.y - wb.min.y) + 0.01f, here.z);
                }
                else
                {
                    pos = here;
                    // Keep it under the ceiling
                    float cap = ship.TransformPoint(new Vector3(0f, hull.Room.Max.Y - 0.1f, 0f)).y;
                    // The top is kept 0.1 below the room's ceiling.
                    if (pos.y + wb.extents.y > cap) pos.y = cap - wb.extents.y;
                }
                var qb = new Bounds(pos, wb.size);
                // The first reachable spot is kept as a fallback even if it is in a wall.
                if (!found) { fallback = pos - wb.center; found = true; }
                if (!InHullWall(qb)) return pos - wb.center;
            }
            // With no spot found at all, the object goes straight to the target point.
            return found ? fallback : ship.TransformPoint(new Vector3(to.X, to.Y, to.Z)) - wb.center;
        }

        /// Parts of the ship and objects the game looks after itself
        private static bool Known(Transform t)
        {
            if (Applier.Instance != null && t == Applier.Instance.transform) return true;
            if (VanillaTop.Contains(t.name) || OwnNames.Contains(t.name)) return true;
            if (t.name.StartsWith("CrewAwards")) return true;
            return t.GetComponentInChildren<GrabbableObject>(true) != null ||
                   t.GetComponentInChildren<PlaceableShipObject>(true) != null ||
                   t.GetComponent<AutoParentToShip>() != null ||
                   t.GetComponentInChildren<UnlockableSuit>(true) != null ||
                   t.GetComponentInChildren<PlayerControllerB>(true) != null ||
                   t.GetComponentInChildren<EnemyAI>(true) != null;
        }

        private static bool Visible(Transform t, out Bounds b)
        {
            b = default;
            bool any = false;
            foreach (var r in t.GetComponentsInChildren<Renderer>())
            {
                if (!r.enabled || r is ParticleSystemRenderer) continue;  // Particle bounds are not the object's
                if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
            }
            return any;
        }

        /// Does the inset box overlap any of the hull's own colliders?
        private static bool InHullWall(Bounds b)
        {
            if (Applier.Instance == null) return false;
            var root = Applier.Instance.transform;
            var body = Body(b);
            // The box is shrunk again to 60%, all layers are checked, and only colliders under the
            // hull's root count.
            return Physics.OverlapBox(body.center, body.extents * 0.6f, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore).Any(c => c.transform.IsChildOf(root));
        }

        /// Start the stray passes after a hull is applied
        internal static void AfterApply() { strayPasses = 3; strayAt = 0; }

        /// Put the hull's remembered furniture back two seconds from now, once the hull has settled
        internal static void RecallSoon(HullId hull) { recallHull = hull; recallAt = Time.realtimeSinceStartup + 2f; }

        /// Scene cleanup: a hull's memory is per session, and pending work never lands
        internal static void ClearSession() { strayPasses = 0; recallAt = -1; deliveredFurniture.Clear(); ClearMemory(); }

        /// Runs the pending work: delivered furniture, the stray passes and the recall (host only)
        internal static void Tick()
        {
            if (deliveredFurniture.Count > 0 && Flying != null && ShipBuildModeManager.Instance != null && GameNetworkManager.Instance?.localPlayerController != null)
            {
                Sync(Furniture(Placed(), out _, deliveredFurniture));
                // Delivered pieces are handled once. The set is emptied even for pieces that found
                // no spot.
                deliveredFurniture.Clear();
            }
            var now = Time.realtimeSinceStartup;
            if (strayPasses > 0 && now >= strayAt && Sor != null && Ship != null)
            {
                strayPasses--;
                // Three spaced passes: objects still arrive seconds after the ship does
                strayAt = now + (strayPasses == 2 ? 3f : 7f);
                try
                {
                    var names = new List<string>();
                    var moved = Strays(names);
                    if (moved > 0) Plugin.Log.LogInfo($"{Flying?.DisplayName}: moved {moved} other object(s) inside: {string.Join(", ", names)}");
                }
                catch (Exception e)
                {
                    // No retry: the next pass would most likely fail the same way
                    Plugin.Log.LogError($"Re-seating other objects failed: {e}");
                    strayPasses = 0;
                }
            }
            if (recallAt > 0 && now >= recallAt)
            {
                // Cleared before the checks, so a recall runs at most once, even when the hull has
                // changed since.
                recallAt = -1;
                if (recallHull != Current.Hull || Sor == null || NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer) return;
                try
                {
                    var back = Recall(recallHull, Placed());
                    Sync(back);
                    if (back.Count > 0) Plugin.Log.LogInfo($"{Flying?.DisplayName ?? "vanilla ship"}: {back.Count} piece(s) back where players put them on this ship");
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError($"Putting the remembered furniture back failed: {e}");
                }
            }
        }

        /// Move everything inside the ship now: the host moves furniture, stray objects and scrap for everyone, a client only its own stray objects
        internal static string Now()
        {
            if (Sor == null || Ship == null) return "not in a game";
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer)
            {
                var seated = Furniture(Placed(), out var stuck);
                Sync(seated);
                var scrap = SaveFix.DropStrayScrap();
                var moved = Strays();
                Net.SendReseat();
                Plugin.Log.LogInfo($"Re-seat now: {seated.Count} furniture moved ({stuck} with no clear spot), {moved} other objects, {scrap} scrap");
                return $"re-seated {seated.Count} furniture, {moved} other objects and {scrap} scrap for everyone";
            }
            var strays = Strays();
            return $"re-seated {strays} other objects on your screen; the host moves furniture and scrap";
        }

        /// Called by Net when the host ran Now: everyone re-seats their own scrap and stray objects
        internal static void OnHostReseat()
        {
            var dropped = SaveFix.DropStrayScrap();
            var moved = Strays();
            Plugin.Log.LogInfo($"The host re-seated the ship: {moved} other objects, {dropped} scrap");
        }

        private struct Pose { public Vector3 Pos; public Vector3 Rot; }
    }
}
