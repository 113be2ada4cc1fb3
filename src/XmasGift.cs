using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace NewShip;

// A Gift box under the ship's tree, spawned on the host on the first landing of each quota while
// Christmas is on. The save remembers the quota and day it was dealt on, so a reload
// doesn't roll it again. F6 drops one at once.

internal static class XmasGift
{
    const string SaveKey = "NewShip_XmasGiftQuota";

    // days spent when it was dealt
    const string SaveDays = "NewShip_XmasGiftDays";
    static bool wasLanded;

    /// <summary>Landing tick, every frame from the StartOfRound.Update postfix (Net).</summary>
    internal static void Tick()
    {
        var start = StartOfRound.Instance;
        var nm = NetworkManager.Singleton;
        // Only the host spawns. Elsewhere the edge state is cleared, so a host whose first tick
        // finds the ship landed treats it as a landing.
        if (start == null || nm == null || !nm.IsServer)
        {
            wasLanded = false;
            return;
        }
        bool landed = start.shipHasLanded;
        // Acts only on the rising edge of shipHasLanded, once per landing.
        if (landed && !wasLanded && Plugin.GiftBox.Value && Plugin.Xmas != null && Plugin.Xmas.On)
        {
            // A failed drop is logged so that later landing ticks keep running.
            try
            {
                Drop(false);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"The Christmas Gift box failed: {e}");
            }
        }
        wasLanded = landed;
    }

    /// <summary>Why a drop can't happen, null when it can.</summary>
    internal static string Blocked()
    {
        var start = StartOfRound.Instance;
        var nm = NetworkManager.Singleton;
        if (start == null || nm == null || !nm.IsServer)
            return "only the host";
        // XmasDeco.GiftSpot is where the tree actually is.
        if (!XmasDeco.Up || XmasDeco.GiftSpot == null)
            return "Christmas is off";
        var level = RoundManager.Instance != null ? RoundManager.Instance.currentLevel : null;
        if (!start.shipHasLanded || level == null || level.spawnableScrap == null || level.spawnableScrap.Count == 0)
            return "land on a moon first";
        return null;
    }

    /// <summary>
    /// Vanilla Gift box under the tree: the item list's box, spawned the way round scrap is
    /// (fallTime 0, isInShipRoom and isInElevator true, SyncScrapValuesClientRpc with a value
    /// in the item's range times the round's scrap multiplier). F6 forces it; auto is once a quota.
    /// </summary>
    internal static string Drop(bool force)
    {
        var block = Blocked();
        if (block != null)
        {
            if (force)
                return block;
            Plugin.V($"No Christmas Gift box: {block}");
            return null;
        }
        var start = StartOfRound.Instance;
        var tod = TimeOfDay.Instance;
        int fulfilled = tod != null ? tod.timesFulfilledQuota : 0;
        int days = start.gameStats != null ? start.gameStats.daysSpent : 0;
        string save = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.currentSaveFileName : null;
        if (!force && save != null)
        {
            // -1 when the save has no entry yet.
            int dealt = ES3.Load(SaveKey, save, -1);
            int dealtAt = ES3.Load(SaveDays, save, -1);
            // Once a box has been dealt for this quota, automatic drops stay off while daysSpent
            // is at or past the recorded day. Forced drops skip this check and record nothing.
            if (dealt == fulfilled && days >= dealtAt)
                return null;
        }
        Item box = null;
        // The first item whose prefab carries GiftBoxItem is used as the box.
        foreach (var it in start.allItemsList.itemsList)
        {
            if (it != null && it.spawnPrefab != null && it.spawnPrefab.GetComponent<GiftBoxItem>() != null)
            {
                box = it;
                break;
            }
        }
        if (box == null)
        {
            Plugin.Log.LogWarning("No Gift box in the item list");
            return "the game has no Gift box";
        }
        var parent = start.elevatorTransform;
        // GiftSpot is in ship-local space; the box starts 0.15 above it.
        var at = Applier.Ship.TransformPoint(XmasDeco.GiftSpot.Value + Vector3.up * 0.15f);
        // Parented to the elevator so it moves with the ship.
        var go = Object.Instantiate(box.spawnPrefab, at, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), parent);
        var grab = go.GetComponent<GrabbableObject>();
        grab.fallTime = 0f;
        grab.isInShipRoom = true;
        grab.isInElevator = true;
        var net = go.GetComponent<NetworkObject>();
        // Spawned before the value sync, because the RPC refers to it by NetworkObjectReference,
        // which needs a spawned object.
        net.Spawn();
        float scrapMul = RoundManager.Instance != null ? RoundManager.Instance.scrapValueMultiplier : 1f;
        // An integer roll in [minValue, maxValue), times the multiplier, truncated and never under
        // 1. A roll of 50 at 0.4 gives 20.
        int value = Mathf.Max(1, (int)(Random.Range(box.minValue, box.maxValue) * scrapMul));
        grab.SetScrapValue(value);
        RoundManager.Instance?.SyncScrapValuesClientRpc(new NetworkObjectReference[] { net }, new[] { value });
        if (!force && save != null)
        {
            ES3.Save(SaveKey, fulfilled, save);
            ES3.Save(SaveDays, days, save);
        }
        Plugin.Log.LogInfo($"Christmas Gift box under the tree (quota {fulfilled + 1}{(force ? ", F6" : "")})");

        HUDManager.Instance?.DisplayTip("Merry Christmas", "There's a Gift box under the ship's tree.", false, false, "LC_Tip1");

        return force ? "a Gift box is under the tree" : null;
    }
}
