using HarmonyLib;
using UnityEngine;
using NewShip.Core;

namespace NewShip
{
    // The ship horn's mesh and its cord sit at fixed spots on the horn's root: they have to follow
    // the hull, also when the hull changes after the horn has spawned.
    [HarmonyPatch]
    internal static class HornMount
    {
        /// <summary>
        /// Matches the spawned clone and an unsuffixed horn alike; a null root never matches.
        /// </summary>
        internal static bool IsHorn(AutoParentToShip root) => root != null && (root.name == "ShipHorn(Clone)" || root.name == "ShipHorn");

        [HarmonyPostfix]
        [HarmonyPatch(typeof(AutoParentToShip), "Awake")]
        private static void OnSpawn(AutoParentToShip __instance) { if (IsHorn(__instance)) Fit(__instance); }

        internal static void HullChanged()
        {
            // Passing true includes inactive objects, so a horn that is hidden now still follows
            // the new hull.
            foreach (var root in Object.FindObjectsOfType<AutoParentToShip>(true))
                if (IsHorn(root)) Fit(root);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(ShipBuildModeManager), "ResetShipObjectToDefaultPosition")]
        private static void OnReset(PlaceableShipObject placeableObject)
        {
            if (IsHorn(placeableObject.parentObject)) Fit(placeableObject.parentObject);
        }

        private static void Fit(AutoParentToShip root)
        {
            var mesh = root.transform.Find("HornMesh");
            var ship = Applier.Ship;
            if (mesh == null || ship == null) return;
            // With no Applier instance the vanilla layout is used.
            var hull = Applier.Instance != null ? Current.Hull : HullId.Vanilla;
            // Local maps a ship-space point into the root's local space: take away the root's
            // position offset, then undo its rotation offset.
            var inverse = Quaternion.Inverse(Quaternion.Euler(root.rotationOffset));
            Vector3 Local(Vec3 p) => inverse * (new Vector3(p.X, p.Y, p.Z) - root.positionOffset);
            mesh.localPosition = Local(HornLayout.MeshPivot(hull));

            var cord = root.GetComponentInChildren<PlaceableShipObject>(true);
            if (cord == null || cord.parentObjectSecondary == null) return;
            // A cord the player has moved stays where it was put.
            var unlockables = StartOfRound.Instance.unlockablesList.unlockables;
            // An id outside the list leaves the cord where it is.
            if (cord.unlockableID < 0 || cord.unlockableID >= unlockables.Count || unlockables[cord.unlockableID].hasBeenMoved) return;
            var wire = cord.parentObjectSecondary;
            wire.localPosition = Local(HornLayout.CordPivot(hull));
            // The cord gets the same inverse of the root's rotation offset that its position went
            // through.
            wire.localRotation = inverse;
        }
    }
}
