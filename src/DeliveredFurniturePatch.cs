using HarmonyLib;
using Unity.Netcode;
using NewShip.Core;

namespace NewShip
{
    // SpawnUnlockable puts a delivered piece where the stock ship has it; the host then hands the
    // index to Reseat, whose next tick puts the piece in place on the hull.
    [HarmonyPatch(typeof(StartOfRound), "SpawnUnlockable")]
    internal static class DeliveredFurniturePatch
    {
        /// <summary>
        /// Runs after the game's own placement, so the hull's seat is found from wherever
        /// SpawnUnlockable put the piece at this index.
        /// </summary>
        private static void Postfix(StartOfRound __instance, int unlockableIndex) => Reseat.Delivered(__instance, unlockableIndex);
    }
}
