using HarmonyLib;
using Unity.Netcode;
using NewShip.Core;

namespace NewShip
{
    // SpawnUnlockable puts a delivered piece inside by its own rule: the Mothership's console bank,
    // whose half-body lies over the deposit box, gets the one sanctioned y shift on
    // Mothership.DeliveredConsole*, else it goes inside the hull, else it drops on the dropship. A new
    // hull's own lift (the Mothership's -3.56 too) lands after that, for client and host alike.
    [HarmonyPatch(typeof(StartOfRound), "SpawnUnlockable")]
    internal static class DeliveredFurniturePatch
    {
        /// <summary>
        /// Runs after the game's own placement, so the hull's lift is added on top of wherever
        /// SpawnUnlockable put the piece at this index.
        /// </summary>
        private static void Postfix(StartOfRound __instance, int unlockableIndex) => Reseat.Delivered(__instance, unlockableIndex);
    }
}
