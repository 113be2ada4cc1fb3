using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using NewShip.Core;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NewShip;

/// <summary>
/// The save side. The hull choice, where moved pieces were remembered and whether the hull's stock
/// furniture has been stored are written with the game's save on the host.
/// </summary>
internal static class SaveFix
{
    private const string HullKey = "NewShip_Hull";
    private const string StoredKey = "NewShip_DefaultStored";

    private static bool storedThisSave;

    /// <summary>
    /// The save just finished loading: make this ship match what was aboard when it left, or, the
    /// first time a hull loads anywhere, put the furniture it ships stowed away.
    /// </summary>
    internal static void AfterLoad()
    {
        StartOfRound sor = StartOfRound.Instance;
        Transform ship = Applier.Ship;
        if (sor == null || ship == null || ShipBuildModeManager.Instance == null) { return; }

        string file = GameNetworkManager.Instance.currentSaveFileName;
        int saved = 0;
        // A missing key or a failed read counts as hull 0.
        try { saved = ES3.KeyExists(HullKey, file) ? ES3.Load<int>(HullKey, file) : 0; }
        catch (Exception e) { Plugin.Log.LogWarning($"Couldn't read the save's hull: {e.Message}"); }

        Reseat.LoadMemory(file);

        // Cleared on every load so a previous save's run isn't written into this one.
        storedThisSave = false;
        int boxed = Current.Spec == null ? 0 : StoreDefaults(sor, ship, file);

        List<PlaceableShipObject> placed = Reseat.Placed();
        int reset = 0, remembered = 0;
        bool swapped = saved != (int)Current.Hull;
        if (swapped)
        {
            // Positions are remembered under the hull the save last flew, before the reset below
            // wipes them, so they can be recalled if that hull comes back.
            Reseat.Remember((HullId)saved, placed, true);
            foreach (PlaceableShipObject p in placed)
            {
                // Only moved pieces are reset. The rest already stand at their default.
                if (!sor.unlockablesList.unlockables[p.unlockableID].hasBeenMoved) { continue; }
                ShipBuildModeManager.Instance.ResetShipObjectToDefaultPosition(p);
                if (p.parentObject != null) { p.parentObject.MoveToOffset(); }
                reset++;
            }
            // Moved transforms reach the physics scene only at the next simulation step. Syncing
            // now lets the recall and re-seat overlap checks see the reset positions.
            Physics.SyncTransforms();
            remembered = Reseat.Recall(Current.Hull, placed).Count;
        }

        // An unchanged vanilla ship needs no re-seating or sweep and logs nothing.
        if (!swapped && Current.Hull == HullId.Vanilla) { return; }

        List<PlaceableShipObject> reseated = Reseat.Furniture(placed, out int failed);
        int strayed = DropStrayScrap();

        Plugin.Log.LogInfo($"{Current.Spec?.DisplayName ?? "Vanilla ship"}: save last flew {(HullId)saved}; " +
                           $"{boxed} pieces put in storage, {reset} moved pieces reset, " +
                           $"{remembered} put back where players had them on this ship, " +
                           $"{reseated.Count} pieces re-seated ({failed} with no clear spot), {strayed} scrap moved inside");
    }

    /// <summary>
    /// A new hull was just applied during a game: leave build mode, re-hang the suits, reset moved
    /// furniture, re-seat the pieces and sweep stray scrap back inside.
    /// </summary>
    internal static void AfterLiveSwap(HullId was)
    {
        StartOfRound sor = StartOfRound.Instance;
        Transform ship = Applier.Ship;
        if (sor == null || ship == null) { return; }

        ShipBuildModeManager bmm = ShipBuildModeManager.Instance;
        if (bmm is { InBuildMode: true }) { bmm.CancelBuildMode(true); }

        // The landing reshuffles what's on the rack; do it now rather than on the next land.
        MethodInfo positionSuits = AccessTools.Method(typeof(StartOfRound), "PositionSuitsOnRack");
        // If the method isn't found, the rack is left until the next landing.
        positionSuits?.Invoke(sor, null);

        List<PlaceableShipObject> placed = Reseat.Placed();
        bool host = NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        // Only the host remembers and recalls positions, because only the host writes the save.
        if (host) { Reseat.Remember(was, placed, true); }

        int reset = 0;
        foreach (PlaceableShipObject p in placed)
        {
            // Unmoved pieces are not reset, but their parent still moves to its offset under the
            // new hull.
            if (!sor.unlockablesList.unlockables[p.unlockableID].hasBeenMoved)
            {
                if (p.parentObject != null) { p.parentObject.MoveToOffset(); }
                continue;
            }
            bmm?.ResetShipObjectToDefaultPosition(p);
            if (p.parentObject != null) { p.parentObject.MoveToOffset(); }
            reset++;
        }
        Physics.SyncTransforms();

        List<PlaceableShipObject> reseated = Reseat.Furniture(placed, out int failed);
        int strayed = DropStrayScrap();
        if (host) { Reseat.RecallSoon(Current.Hull); }

        Plugin.Log.LogInfo($"{Current.Spec?.DisplayName ?? "vanilla ship"} (was {was}): {reset} moved pieces reset, " +
                           $"{reseated.Count} pieces re-seated ({failed} with no clear spot), {strayed} scrap moved inside");
    }

    /// <summary>
    /// Called after the game saves, on the host only.
    /// </summary>
    internal static void Save()
    {
        string file = GameNetworkManager.Instance.currentSaveFileName;
        // A vanilla ship on a save that never held the key writes nothing. Once the key exists,
        // vanilla is written too, so a switch back is recorded.
        if (Current.Hull == HullId.Vanilla && !ES3.KeyExists(HullKey, file)) { return; }

        ES3.Save(HullKey, (int)Current.Hull, file);
        Reseat.SaveMemory(file);
        // The flag is written only after StoreDefaults ran during this session, which makes
        // storage happen once per save.
        if (storedThisSave) { ES3.Save(StoredKey, true, file); }
    }

    /// <summary>
    /// The hull's stock furniture goes into storage the first time it runs. Nothing a player moved
    /// is carted off. Run again, it does nothing.
    /// </summary>
    private static int StoreDefaults(StartOfRound sor, Transform ship, string file)
    {
        bool done = false;
        try { done = ES3.KeyExists(StoredKey, file) && ES3.Load<bool>(StoredKey, file); }
        catch (Exception e) { Plugin.Log.LogWarning($"Couldn't read the stored-furniture flag: {e.Message}"); }
        if (done) { return 0; }

        int stored = 0;
        foreach (string path in Current.Spec?.StoredByDefault ?? Array.Empty<string>())
        {
            Transform t = ship.Find(path);
            PlaceableShipObject p = t != null ? t.GetComponentInChildren<PlaceableShipObject>(true) : null;
            // Also guards the index into the unlockables list.
            if (p == null || p.parentObject == null || p.unlockableID < 0 ||
                p.unlockableID >= sor.unlockablesList.unlockables.Count) { Plugin.V($"store: {path} not found"); continue; }

            UnlockableItem item = sor.unlockablesList.unlockables[p.unlockableID];
            if (item.inStorage || !item.canBeStored) { continue; }
            // A moved flag with a non-zero placed position marks a piece a player placed.
            if (item.hasBeenMoved && item.placedPosition != Vector3.zero) { continue; } // a player moved this; leave it

            item.inStorage = true;
            p.parentObject.disableObject = true;
            stored++;
        }
        storedThisSave = true;
        return stored;
    }

    private static Vec3 V(Vector3 v) => new(v.x, v.y, v.z);

    /// <summary>
    /// Grabbable scrap counted as in the ship room but lying outside the room box, or stuck in the
    /// hull's own colliders, is moved to one of the ship's inside spots and dropped to the floor.
    /// </summary>
    internal static int DropStrayScrap()
    {
        StartOfRound sor = StartOfRound.Instance;
        Transform ship = Applier.Ship;
        if (sor == null || ship == null) { return 0; }

        Box3 room = Reseat.Room;
        Transform[] spots = sor.insideShipPositions;
        if (spots == null || spots.Length == 0) { return 0; }

        int moved = 0;
        foreach (GrabbableObject g in Object.FindObjectsOfType<GrabbableObject>())
        {
            if (g == null || !g.isInShipRoom || g.isHeld || g.isHeldByEnemy) { continue; }
            Vector3 local = ship.InverseTransformPoint(g.transform.position);
            if (room.Contains(V(local), -0.1f) && !HitsHullPoint(g.transform.position)) { continue; }

            // The spot comes from the item's network id, so each peer that runs this picks the
            // same spot for the same item. For example, id 17 with 4 spots gives spot 1.
            Vector3 at = spots[(int)(g.NetworkObjectId % (ulong)spots.Length)].position;
            // Placed half a unit up so the fall starts above the floor.
            g.transform.position = at + Vector3.up * 0.5f;
            g.FallToGround();
            moved++;
        }
        return moved;
    }

    /// <summary>True when the little sphere at <paramref name="p"/> overlaps a non-trigger collider
    /// that belongs to the hull's own object.</summary>
    private static bool HitsHullPoint(Vector3 p)
    {
        if (Applier.Instance == null) { return false; }
        Transform root = Applier.Instance.transform;
        // The query uses every layer with a radius of 0.05, and triggers are ignored.
        return Physics.OverlapSphere(p, 0.05f, ~0, QueryTriggerInteraction.Ignore)
                      .Any(c => c.transform.IsChildOf(root));
    }
}

/// <summary>
/// Writes the hull id and the related state into the save whenever the host saves the game.
/// </summary>
[HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.SaveGame))]
internal static class SaveHullPatch
{
    private static void Postfix()
    {
        // Clients skip this, so only the host writes hull state.
        if (GameNetworkManager.Instance == null || !GameNetworkManager.Instance.isHostingGame) { return; }
        try { SaveFix.Save(); }
        catch (Exception e) { Plugin.Log.LogWarning($"Couldn't save the hull: {e.Message}"); }
    }
}

/// <summary>
/// Moves the suit rack. <c>StartOfRound.SpawnUnlockable</c> and <c>PositionSuitsOnRack</c> both build
/// the rack's position from vanilla's spot; retarget both at the current hull's rack origin.
/// </summary>
[HarmonyPatch]
internal static class SuitRackPatch
{
    internal static int Replaced;

    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(StartOfRound), "SpawnUnlockable");
        yield return AccessTools.Method(typeof(StartOfRound), "PositionSuitsOnRack");
    }

    /// <summary>Where the rack stands under the current hull.
    /// Called from both methods' transpilers below.</summary>
    public static Vector3 Origin()
    {
        Vec3 o = SuitRack.Origin(Current.Spec);
        return new Vector3(o.X, o.Y, o.Z);
    }

    /// <summary>
    /// Replaces the three float loads of the vanilla rack offset and the <c>Vector3(float,float,float)</c>
    /// construction that follows them with a call to <see cref="Origin"/>. Exactly one match per
    /// method is expected.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
    {
        var code = new List<CodeInstruction>(instructions);
        var ctor = AccessTools.Constructor(typeof(Vector3), new[] { typeof(float), typeof(float), typeof(float) });
        var origin = AccessTools.Method(typeof(SuitRackPatch), nameof(Origin));

        int n = 0;
        // Stops early enough that four instructions are always available to compare.
        for (int i = 0; i + 3 < code.Count; i++)
        {
            if (Is(code[i], Vanilla.SuitRackOffset.X) && Is(code[i + 1], Vanilla.SuitRackOffset.Y) && Is(code[i + 2], Vanilla.SuitRackOffset.Z) &&
                code[i + 3].opcode == OpCodes.Newobj && Equals(code[i + 3].operand, ctor))
            {
                var call = new CodeInstruction(OpCodes.Call, origin);
                // The labels and exception blocks of the first removed load move onto the call, so
                // branches that targeted the old sequence still land on it.
                CodeInstructionExtensions.MoveLabelsTo(code[i], call);
                CodeInstructionExtensions.MoveBlocksTo(code[i], call);
                // Four instructions become one, so i points at the call and the scan continues
                // after it.
                code.RemoveRange(i, 4);
                code.Insert(i, call);
                n++;
            }
        }
        // Counts across both methods, so two means each method was patched once.
        Replaced += n;
        if (n != 1) { Plugin.Log?.LogWarning($"Suit rack: expected one rack offset in {original?.Name}, found {n}; suits may hang at the vanilla spot"); }
        return code;
    }

    private static bool Is(CodeInstruction c, float v)
        => c.opcode == OpCodes.Ldc_R4 && c.operand is float f && Mathf.Abs(f - v) < 0.0001f;
}

/// <summary>
/// After <c>PositionSuitsOnRack</c> has run, suits whose <c>AutoParentToShip.positionOffset</c> lies
/// on the vanilla rack line are shifted by the difference between the hull's rack origin and the
/// vanilla one. Translated rather than recomputed, so each suit keeps its place in the line.
/// </summary>
[HarmonyPatch(typeof(StartOfRound), "PositionSuitsOnRack")]
internal static class SuitRackShift
{
    /// <summary>
    /// Runs after other postfixes, so it sees the offsets they leave.
    /// </summary>
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    private static void Postfix(StartOfRound __instance)
    {
        HullSpec spec = Current.Spec;
        // Vanilla's suits already hang on the vanilla line.
        if (spec == null || spec.Id == HullId.Vanilla) { return; }
        if (__instance == null || __instance.rightmostSuitPosition == null) { return; }

        Vec3 v = Vanilla.SuitRackOffset;
        var vanilla = new Vector3(v.X, v.Y, v.Z);
        Vector3 delta = SuitRackPatch.Origin() - vanilla;
        Vector3 axis = __instance.rightmostSuitPosition.forward;

        int moved = 0;
        foreach (UnlockableSuit suit in Object.FindObjectsOfType<UnlockableSuit>())
        {
            AutoParentToShip auto = suit.GetComponent<AutoParentToShip>();
            if (auto == null) { continue; }
            Vector3 across = auto.positionOffset - vanilla;
            // Skips suits whose distance off the vanilla line along the rack axis exceeds 0.02.
            // With an x axis, an offset of (0.5, 0.01, 0) from vanilla is 0.01 off and gets
            // shifted.
            if ((across - Vector3.Project(across, axis)).magnitude > 0.02f) { continue; } // not on this rack's line
            auto.positionOffset += delta;
            moved++;
        }
        if (moved > 0) { Plugin.V($"suit rack: {moved} suits moved from the vanilla rack line onto {spec.DisplayName}'s"); }
    }
}
