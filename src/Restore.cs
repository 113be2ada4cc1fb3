/*
 * Records the state that objects had when first seen, in three maps: transforms (pose, active flag
 * and AutoParentToShip offsets), renderers (enabled) and colliders (enabled, plus a box's centre
 * and size). Keep has to run before a hull changes an object, or the changed state is what gets
 * stored. RestoreAll writes every entry back and empties all three maps, so the Keep calls for the
 * next hull record from scratch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NewShip
{
    // The stock state of everything a hull moves, hides or switches off, so the next hull starts
    // from the stock ship. Only the first Keep of an object counts.
    internal static class Restore
    {
        /// <summary>
        /// Offset and Euler hold the AutoParentToShip position and rotation offsets, and are zero
        /// for a transform without that component.
        /// </summary>
        private struct Pose { public Vector3 Pos, Scale, Offset, Euler; public Quaternion Rot; public bool Active; }

        private static readonly Dictionary<Transform, Pose> poses = new Dictionary<Transform, Pose>();
        private static readonly Dictionary<Renderer, bool> shown = new Dictionary<Renderer, bool>();
        private static readonly Dictionary<Collider, (bool On, Vector3 Center, Vector3 Size)> solids = new Dictionary<Collider, (bool, Vector3, Vector3)>();

        internal static void Keep(Transform t)
        {
            if (t != null && !poses.ContainsKey(t))
            {
                // The AutoParentToShip offsets are stored next to the local pose, so RestoreAll
                // can put both back.
                var glued = t.GetComponent<AutoParentToShip>();
                poses[t] = new Pose { Pos = t.localPosition, Rot = t.localRotation, Scale = t.localScale, Active = t.gameObject.activeSelf,
                                      Offset = glued != null ? glued.positionOffset : default, Euler = glued != null ? glued.rotationOffset : default };
            }
        }

        internal static void Keep(Renderer r)
        {
            if (r != null && !shown.ContainsKey(r)) shown[r] = r.enabled;
        }

        /// <summary>Its enabled state and, for a box, its centre and size.</summary>
        internal static void Keep(Collider c)
        {
            // A collider that is not a box keeps only its enabled state; its zero centre and size
            // are never written back, because RestoreAll sets them only on a BoxCollider.
            if (c != null && !solids.ContainsKey(c))
                solids[c] = c is BoxCollider b ? (c.enabled, b.center, b.size) : (c.enabled, default, default);
        }

        /// <summary>Puts back what still exists and forgets it all.</summary>
        internal static void RestoreAll()
        {
            foreach (var kv in poses)
            {
                var t = kv.Key;
                // Unity's overloaded == also treats a destroyed object as null, so objects
                // destroyed since Keep are skipped rather than throwing.
                if (t == null) continue;
                t.localPosition = kv.Value.Pos;
                t.localRotation = kv.Value.Rot;
                t.localScale = kv.Value.Scale;
                // SetActive is called only when the active state differs.
                if (t.gameObject.activeSelf != kv.Value.Active) t.gameObject.SetActive(kv.Value.Active);
                var glued = t.GetComponent<AutoParentToShip>();
                if (glued != null) { glued.positionOffset = kv.Value.Offset; glued.rotationOffset = kv.Value.Euler; }
            }
            foreach (var kv in shown) if (kv.Key != null) kv.Key.enabled = kv.Value;
            foreach (var kv in solids)
            {
                if (kv.Key == null) continue;
                kv.Key.enabled = kv.Value.On;
                if (kv.Key is BoxCollider b) { b.center = kv.Value.Center; b.size = kv.Value.Size; }
            }
            // Once the maps are cleared, a destroyed object's entry is gone too, so the maps do
            // not grow from one hull swap to the next.
            poses.Clear(); shown.Clear(); solids.Clear();
        }
    }
}
