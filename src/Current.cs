using NewShip.Core;

namespace NewShip
{
    // The hull this peer flies now.
    internal static class Current
    {
        internal static HullId Hull { get; private set; } = HullId.Vanilla;

        /// <summary>Null for the vanilla ship.</summary>
        internal static HullSpec Spec => Catalog.Get(Hull);

        /// <summary>
        /// Flies the hull from now on and applies it to the ship if a round exists (else the next
        /// round start applies it). A live swap then resets and re-seats what stood on the old one; a live swap to the
        /// same hull does nothing.
        /// </summary>
        internal static void Set(HullId hull, string reason, bool live = false)
        {
            var was = Hull;
            // A live change to the hull flown now swaps nothing (a hello that only carries a new Christmas field).
            if (live && hull == was) return;
            // Set first: the Applier's last steps read Current.
            Hull = hull;
            bool applied = Applier.Apply(hull);
            Plugin.Log.LogInfo($"Flying the {Spec?.DisplayName ?? "vanilla ship"} ({reason}){(applied ? "" : "; no ship yet")}");
            if (live && applied) SaveFix.AfterLiveSwap(was);
        }

        /// <summary>A new round starts from the vanilla ship; nothing is applied.</summary>
        internal static void Reset() => Hull = HullId.Vanilla;

        /// <summary>A round exists and the ship is in orbit, not on a moon.</summary>
        internal static bool InOrbit(StartOfRound sor) => sor != null && sor.inShipPhase && !sor.shipHasLanded;
    }
}
