using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using NewShip.Core;
using UnityEngine;

namespace NewShip
{
    // Puts a hull on the ship. It lives on the hull's root object, a direct child of the ship, and
    // every collider under that root counts as the hull's own (Reseat, SaveFix).
    internal sealed class Applier : MonoBehaviour
    {
        internal static Applier Instance;
        internal static Transform Ship => StartOfRound.Instance?.elevatorTransform;

        private const string RootName = "NewShipHull";
        private const string SorHead = "StartOfRound.";

        /// <summary>Top-level names of the stock ship's parts.</summary>
        private static readonly HashSet<string> StockTop = new HashSet<string>(VanillaBoxes.Paths.Select(p => p.Split('/')[0]));

        /// <summary>Where a moved object goes, in ship space, worked out from its stock pose before anything moves.</summary>
        private struct Target
        {
            public Transform T;
            public Vector3 Pos, LocalScale;
            public Quaternion Rot;
            public float Scale, ParentScale;
            public int Depth;
        }

        private static Vector3 U(Vec3 v) => new Vector3(v.X, v.Y, v.Z);
        private static Vec3 V(Vector3 v) => new Vec3(v.x, v.y, v.z);

        /// <summary>
        /// Puts the stock ship back, then the hull on it. False when there is no round to apply it to.
        /// </summary>
        internal static bool Apply(HullId id)
        {
            var sor = StartOfRound.Instance;
            var ship = Ship;
            if (sor == null || ship == null) return false;
            ClearScene();
            var root = new GameObject(RootName);
            root.transform.SetParent(ship, false);
            Instance = root.AddComponent<Applier>();

            var spec = Catalog.Get(id);
            if (spec != null)
            {
                var plan = new Dictionary<Transform, Target>();
                if (spec.Id == HullId.Mothership) Grow(spec, sor, ship, plan);
                else
                {
                    Follow(spec, ship);
                    Sockets(spec, sor, ship, plan);
                }
                Pin(ship, plan.Values);
                Box(ship, Vanilla.InnerRoomBoundsPath, spec.Room);
                Box(ship, Vanilla.StrictRoomBoundsPath, spec.StrictRoom);
                Box(ship, Vanilla.ShipBoundsPath, spec.Bounds);
                if (!spec.NoBundle) Dress(spec, ship, root);
                Plugin.V($"{spec.DisplayName}: {plan.Count} stock objects moved");
            }
            Physics.SyncTransforms();
            HornMount.HullChanged();
            OtherAttachments.ApplyAll();
            Reseat.AfterApply();
            return true;
        }

        /// <summary>
        /// Forgets the scene's hull for a new round: what still stands of the old one goes back to
        /// stock and its root goes.
        /// </summary>
        internal static void ClearScene()
        {
            Restore.RestoreAll();
            if (Instance != null)
            {
                // Off at once, so its colliders leave the physics scene before the deferred destroy.
                Instance.gameObject.SetActive(false);
                Destroy(Instance.gameObject);
            }
            Instance = null;
        }

        /// <summary>
        /// What a socket drives: a path under the ship (" (unchanged)" stripped), or a StartOfRound
        /// Transform field, "StartOfRound.x" or an element "StartOfRound.x[i]". Null when not found.
        /// </summary>
        internal static Transform Resolve(StartOfRound sor, Transform ship, string drives)
        {
            if (string.IsNullOrEmpty(drives)) return null;
            if (!drives.StartsWith(SorHead)) return ship != null ? ship.Find(drives.Replace(" (unchanged)", "")) : null;
            if (sor == null) return null;
            string field = drives.Substring(SorHead.Length);
            int i = -1, open = field.IndexOf('[');
            if (open >= 0)
            {
                if (!int.TryParse(field.Substring(open + 1).TrimEnd(']'), out i) || i < 0) return null;
                field = field.Substring(0, open);
            }
            object value = AccessTools.Field(typeof(StartOfRound), field)?.GetValue(sor);
            if (open < 0) return value as Transform;
            return value is IList<Transform> list && i < list.Count ? list[i] : null;
        }

        /// <summary>The Mothership: the stock shell grown about Mothership.Pivot, the kit moved by
        /// Mothership.MoveDeltas at its own size, and the round's nodes grown with the shell (the
        /// ones outside it too).</summary>
        private static void Grow(HullSpec spec, StartOfRound sor, Transform ship, Dictionary<Transform, Target> plan)
        {
            // The rack point moves like the furniture (SuitRackStart), as the other hulls' SuitRack socket moves it.
            Plan(plan, ship, sor.rightmostSuitPosition, _ => U(spec.SuitRackStart), Quaternion.identity, 1f);
            foreach (var kv in Mothership.MoveDeltas(MeshBounds).Where(kv => Kit(kv.Key)))
            {
                var delta = U(kv.Value);
                Plan(plan, ship, ship.Find(kv.Key), p => p + delta, Quaternion.identity, 1f);
            }
            Vector3 Grown(Vector3 p) => U(Mothership.Grow(V(p)));
            for (int i = 0; i < ship.childCount; i++)
            {
                var t = ship.GetChild(i);
                if (StockTop.Contains(t.name) && !Kit(t.name)) Plan(plan, ship, t, Grown, Quaternion.identity, Mothership.K);
            }
            var nodes = new[] { sor.middleOfShipNode, sor.shipDoorNode, sor.magnetPoint }
                .Concat(sor.playerSpawnPositions ?? Array.Empty<Transform>()).Concat(sor.insideShipPositions ?? Array.Empty<Transform>());
            foreach (var t in nodes)
                if (t != null && !plan.Keys.Any(p => t.IsChildOf(p))) Plan(plan, ship, t, Grown, Quaternion.identity, 1f);
        }

        /// <summary>A driven stock object, one of its companions or a rider: the kit that keeps its size.</summary>
        private static bool Kit(string path) =>
            Anchors.Driven.Contains(path) || Anchors.Riders.ContainsKey(path) || Anchors.Driven.Any(d => Anchors.For(d).Companions.Contains(path));

        /// <summary>The bounds of a stock object's meshes, as Festive measures them for the Mothership.</summary>
        private static Box3? MeshBounds(string path)
        {
            var boxes = VanillaBoxes.All.TryGetValue(path, out var o) ? o.Parts.Where(p => p.Kind == PartKind.Mesh).Select(p => p.Box).ToList() : new List<Box3>();
            return boxes.Count != 0 ? Mothership.Union(boxes) : (Box3?)null;
        }

        /// <summary>Audit's plan for the stock pieces: Hidden loses its renderers, CollidersOff its
        /// colliders, Off is switched off; Porch, Kept and Unseen stay, and Moved is the sockets' job.</summary>
        private static void Follow(HullSpec spec, Transform ship)
        {
            foreach (var r in Audit.Follow(spec))
            {
                if (r.Fate is not (Audit.Fate.Hidden or Audit.Fate.CollidersOff or Audit.Fate.Off)) continue;
                foreach (var t in FindAll(ship, r.Piece.Path))
                {
                    if (r.Fate == Audit.Fate.Off) { Restore.Keep(t); t.gameObject.SetActive(false); }
                    else if (r.Fate == Audit.Fate.Hidden) foreach (var c in Own<Renderer>(t)) { Restore.Keep(c); c.enabled = false; }
                    else foreach (var c in Own<Collider>(t)) { Restore.Keep(c); c.enabled = false; }
                }
            }
        }

        /// <summary>Every object at the path: stock names repeat ("Bunkbeds/Collider").</summary>
        private static List<Transform> FindAll(Transform root, string path)
        {
            var level = new List<Transform> { root };
            foreach (var name in path.Split('/'))
                level = level.SelectMany(t => Enumerable.Range(0, t.childCount).Select(t.GetChild)).Where(c => c.name == name).ToList();
            return level;
        }

        private static IEnumerable<T> Own<T>(Transform t) where T : Component =>
            t.GetComponentsInChildren<T>(true).Where(c => c.transform == t);

        /// <summary>
        /// Each socket's object onto the socket, as Audit moves its pieces (Layout.Pose): a Floor
        /// object shifted by the socket less its stock footprint centre; a Mount or Node turned
        /// about its anchor from its stock yaw to the socket's and scaled by the socket's scale; a
        /// camera about its captured pose. Companions move with it, riders too after their push.
        /// "StartOfRound.x" nodes go to the socket; "(unchanged)" stays.
        /// </summary>
        private static void Sockets(HullSpec spec, StartOfRound sor, Transform ship, Dictionary<Transform, Target> plan)
        {
            foreach (var s in spec.Sockets)
            {
                string d = s.Drives;
                if (d == null || d.Contains("(unchanged)")) continue;
                var at = U(s.Pos);
                if (d.StartsWith(SorHead)) { Plan(plan, ship, Resolve(sor, ship, d), _ => at, Quaternion.identity, 1f); continue; }
                var a = Anchors.For(d);
                var t = ship.Find(d);
                var pivot = Layout.Pose(s, out float turnDeg, out float scale);
                // A plain node never captured turns about its own pivot.
                if (pivot == null && a.Kind == AnchorKind.Node && t != null) pivot = V(ship.InverseTransformPoint(t.position));
                if (pivot == null) { Plugin.V($"socket {s.Name}: no stock pose for {d}"); continue; }
                var turn = Quaternion.Euler(0f, turnDeg, 0f);
                var from = U(pivot.Value);
                Vector3 Map(Vector3 p) => at + turn * ((p - from) * scale);
                Plan(plan, ship, t, Map, turn, scale);
                foreach (var path in a.Companions) Plan(plan, ship, ship.Find(path), Map, turn, scale);
                foreach (var rider in Anchors.RidersOf(d))
                {
                    var push = U(Anchors.Push(rider));
                    Plan(plan, ship, ship.Find(rider), p => Map(p + push), turn, scale);
                }
            }
            // A rider whose socket this hull lacks keeps its stock place, even when its parent moves.
            foreach (var rider in Anchors.Riders.Keys) Plan(plan, ship, ship.Find(rider), p => p, Quaternion.identity, 1f);
        }

        /// <summary>Plans t's move from its stock pose: its ship-space point mapped, turned, and
        /// scaled by scale. The first plan of an object counts.</summary>
        private static void Plan(Dictionary<Transform, Target> plan, Transform ship, Transform t, Func<Vector3, Vector3> map, Quaternion turn, float scale)
        {
            if (t == null || plan.ContainsKey(t)) return;
            int depth = 0;
            for (var p = t.parent; p != null; p = p.parent) depth++;
            plan[t] = new Target
            {
                T = t, Depth = depth, Scale = scale, LocalScale = t.localScale, ParentScale = ScaleIn(ship, t.parent),
                Pos = map(ship.InverseTransformPoint(t.position)),
                Rot = turn * (Quaternion.Inverse(ship.rotation) * t.rotation),
            };
        }

        /// <summary>Parents first, so each object lands where planned whatever its parent did.</summary>
        private static void Pin(Transform ship, IEnumerable<Target> plan)
        {
            foreach (var m in plan.OrderBy(m => m.Depth))
            {
                Restore.Keep(m.T);
                m.T.position = ship.TransformPoint(m.Pos);
                m.T.rotation = ship.rotation * m.Rot;
                m.T.localScale = m.LocalScale * (m.Scale * m.ParentScale / ScaleIn(ship, m.T.parent));
                // A piece the game keeps glued to the ship by offsets (closet, cabinet, bunks) takes its new place as them.
                var glued = m.T.GetComponent<AutoParentToShip>();
                if (glued != null) { glued.positionOffset = m.Pos; glued.rotationOffset = m.Rot.eulerAngles; }
            }
        }

        /// <summary>How many ship units one unit of t's space spans (1 outside any parent).</summary>
        private static float ScaleIn(Transform ship, Transform t) =>
            t == null ? 1f : (ship.InverseTransformPoint(t.TransformPoint(Vector3.right)) - ship.InverseTransformPoint(t.position)).magnitude;

        /// <summary>Sets the box collider at the path so it covers the ship-space box.</summary>
        private static void Box(Transform ship, string path, Box3 box)
        {
            var t = ship.Find(path);
            var col = t != null ? t.GetComponent<BoxCollider>() : null;
            if (col == null) return;
            Restore.Keep(col);
            var local = new Bounds();
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z);
                var p = t.InverseTransformPoint(ship.TransformPoint(corner));
                if (i == 0) local = new Bounds(p, Vector3.zero); else local.Encapsulate(p);
            }
            col.center = local.center;
            col.size = local.size;
        }

        /// <summary>The hull's model from its bundle next to NewShip.dll, its catwalk, and the bus's rig.</summary>
        private static void Dress(HullSpec spec, Transform ship, GameObject root)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location) ?? ".", spec.BundleFile ?? "");
            var bundle = File.Exists(file) ? AssetBundle.LoadFromFile(file) : null;
            var prefab = bundle != null ? bundle.LoadAsset<GameObject>(spec.Prefab) : null;
            GameObject hull = prefab != null ? Instantiate(prefab, root.transform, false) : null;
            if (bundle != null) bundle.Unload(false);
            if (hull == null)
            {
                Plugin.Log.LogError($"No {spec.Prefab} in {file}; the {spec.DisplayName} flies without its model");
                hull = root;
            }
            CatwalkRig.Build(ship, hull, spec.Id);
            if (spec.Id == HullId.BattleBus) hull.AddComponent<BusRig>();
        }
    }

    // A teleporter pad placed, reset or spawned at its saved spot drags its button along: the buttons go back to their spots.
    [HarmonyPatch]
    internal static class ButtonsFollow
    {
        private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(ShipBuildModeManager), "PlaceShipObject");
            yield return AccessTools.Method(typeof(ShipBuildModeManager), "ResetShipObjectToDefaultPosition");
            yield return AccessTools.Method(typeof(StartOfRound), "SpawnUnlockable");
        }

        private static void Postfix() => OtherAttachments.ApplyAll();
    }
}
