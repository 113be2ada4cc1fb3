/*
 * Moves the cozy lights' two strands and the teleporter buttons of bought fixtures onto the hull
 * flying now. Apply runs from the AutoParentToShip Awake postfix for each new piece, and ApplyAll
 * runs it over every existing piece, inactive ones included. Positions are computed from the
 * unlockable's prefab, which Apply never moves. Because of that, running it again for the same
 * piece gives the same result and doesn't add up across calls. Nothing happens without an Applier
 * instance or a hull spec.
 */
using HarmonyLib;
using UnityEngine;
using NewShip.Core;

namespace NewShip
{
    // Bought fixtures that AutoParentToShip places: the cozy lights' strands and the teleporters'
    // buttons follow the hull.
    [HarmonyPatch(typeof(AutoParentToShip), "Awake")]
    internal static class OtherAttachments
    {
        private static void Postfix(AutoParentToShip __instance) => Apply(__instance);

        internal static void ApplyAll()
        {
            // Without an Applier instance, nothing here moves anything.
            if (Applier.Instance == null) return;
            foreach (var root in Object.FindObjectsOfType<AutoParentToShip>(true)) Apply(root);
        }

        private static Vector3 U(Vec3 v) => new Vector3(v.X, v.Y, v.Z);
        private static Vec3 V(Vector3 v) => new Vec3(v.x, v.y, v.z);

        private static void Apply(AutoParentToShip root)
        {
            var hull = Current.Spec;
            // A null spec leaves every fixture where the game put it.
            if (Applier.Instance == null || hull == null) return;
            // 4 cozy lights, 5 teleporter, 19 inverse teleporter.
            if (root.unlockableID is not (4 or 5 or 19)) return;
            var unlockables = StartOfRound.Instance.unlockablesList.unlockables;
            // Guards the list lookup: only ids the list actually holds are used.
            if (root.unlockableID >= unlockables.Count) return;
            var prefab = unlockables[root.unlockableID].prefabObject;
            // The prefab itself is skipped, since its transforms are the untouched reference that
            // every placement reads from.
            if (prefab == null || prefab == root.gameObject) return;

            var self = root.transform;
            // The cozy lights' two strands: the Mothership grows the prefab's spot, the other hulls
            // have their own.
            if (root.unlockableID == 4 && self.Find("CozyLights") != null)
            {
                Strand(self.Find("CozyLights"), prefab.transform.Find("CozyLights"), hull, second: false);
                Strand(self.Find("CozyLights (1)"), prefab.transform.Find("CozyLights (1)"), hull, second: true);
                return;
            }
            // Teleporter buttons: on the Mothership the button follows the start lever; the other
            // hulls have a spot on the console.
            if (root.GetComponent<ShipTeleporter>() == null) return;
            var container = self.Find("ButtonContainer");
            var animContainer = container?.Find("ButtonAnimContainer");
            if (animContainer == null) return;
            Restore.Keep(container);

            var rootRotation = Quaternion.Euler(root.rotationOffset);
            // Turns a ship-space offset into the root's local space: it undoes the root's rotation
            // offset, then divides by its scale. For example, with a scale of 2 on x, a ship-space
            // x of 1 becomes 0.5.
            Vector3 ShipToRoot(Vector3 v)
            {
                var r = Quaternion.Inverse(rootRotation) * v;
                return new Vector3(r.x / self.localScale.x, r.y / self.localScale.y, r.z / self.localScale.z);
            }

            if (hull.Id == HullId.Mothership)
            {
                var lever = Applier.Ship.Find("StartGameLever");
                var slot = prefab.transform.Find("ButtonContainer");
                if (lever == null || slot == null) return;
                // The lever's position in ship space goes to PurchasedFixtures.DeskDelta, and the
                // offset it returns is added to the prefab's own button spot.
                var desk = U(PurchasedFixtures.DeskDelta(V(Applier.Ship.InverseTransformPoint(lever.position))));
                container.localPosition = slot.localPosition + ShipToRoot(desk);
            }
            else
            {
                // The pad is a ship-space point, so the root's position offset comes off before
                // the conversion to local space.
                var pad = U(PurchasedFixtures.ConsoleButton(hull, root.unlockableID == 19));
                // Less the ButtonAnimContainer's own offset, so the button itself lands on the pad.
                var animOffset = container.localRotation * Vector3.Scale(container.localScale, animContainer.localPosition);
                container.localPosition = ShipToRoot(pad - root.positionOffset) - animOffset;
            }
            var lead = container.Find("LongCord")?.GetComponent<Renderer>();
            // The long cord's renderer is turned off after the button moves.
            if (lead != null) { Restore.Keep(lead); lead.enabled = false; }
        }

        private static void Strand(Transform strand, Transform original, HullSpec hull, bool second)
        {
            if (strand == null || original == null) return;
            Restore.Keep(strand);
            if (hull.Id == HullId.Mothership)
            {
                // On the Mothership, the prefab's strand position goes through Mothership.Grow and
                // its scale is multiplied by 1.5.
                strand.localPosition = U(Core.Mothership.Grow(V(original.localPosition)));
                strand.localScale = original.localScale * 1.5f;
                return;
            }
            // Every other hull has a fixed spot for each strand, plus the same fixed rotation.
            strand.localPosition = U(PurchasedFixtures.CozyStrand(hull, second));
            strand.localRotation = Quaternion.Euler(0f, 180f, -2.60826f);
        }
    }
}
