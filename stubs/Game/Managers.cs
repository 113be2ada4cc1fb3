// Stand-in for the game's managers (global namespace): GameNetworkManager (the save), HUDManager (tips), RoundManager
// (the moon and its scrap), TimeOfDay (quota and deadline), SelectableLevel and Item.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    /// <summary>The save's name, which is also its file in the working folder (see ES3).</summary>
    public string currentSaveFileName = "Save1";
    public bool isHostingGame;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;

    /// <summary>On the host: writes every unlockable's state (unlocked, in storage, moved, placed pose) and the days into the save.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame()
    {
        StartOfRound sor = StartOfRound.Instance;
        if (!isHostingGame || sor == null) { return; }
        string file = currentSaveFileName;
        foreach (UnlockableItem u in sor.unlockablesList.unlockables)
        {
            string k = "Unlockable." + u.unlockableName;
            ES3.Save(k + ".unlocked", u.hasBeenUnlockedByPlayer, file);
            ES3.Save(k + ".stored", u.inStorage, file);
            ES3.Save(k + ".moved", u.hasBeenMoved, file);
            ES3.Save(k + ".position", u.placedPosition, file);
            ES3.Save(k + ".rotation", u.placedRotation, file);
        }
        ES3.Save("DaysSpent", sor.gameStats.daysSpent, file);
        if (TimeOfDay.Instance != null)
        {
            ES3.Save("QuotasFulfilled", TimeOfDay.Instance.timesFulfilledQuota, file);
            ES3.Save("DaysUntilDeadline", TimeOfDay.Instance.daysUntilDeadline, file);
        }
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    private void Awake() => Instance = this;

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
        => System.Console.WriteLine($"[tip] {headerText}: {bodyText}");
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;

    public SelectableLevel currentLevel;
    public float scrapValueMultiplier = 1f;

    private void Awake() => Instance = this;

    /// <summary>Sent by the host: every peer sets these scrap values; here the host applies them and prints what went out.</summary>
    public void SyncScrapValuesClientRpc(NetworkObjectReference[] spawnedScrap, int[] allScrapValue)
    {
        var sent = new List<string>();
        for (int i = 0; i < spawnedScrap.Length && i < allScrapValue.Length; i++)
        {
            if (!spawnedScrap[i].TryGet(out NetworkObject net)) { continue; }
            GrabbableObject g = net.GetComponent<GrabbableObject>();
            if (g != null) { g.SetScrapValue(allScrapValue[i]); }
            sent.Add($"{net.name} (#{net.NetworkObjectId}) = {allScrapValue[i]}");
        }
        System.Console.WriteLine($"[rpc] SyncScrapValues: {string.Join(", ", sent)}");
    }
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;

    public int timesFulfilledQuota;
    public int daysUntilDeadline = 3;

    private void Awake() => Instance = this;
}

/// <summary>A moon.</summary>
public class SelectableLevel
{
    public string PlanetName;
    public List<Item> spawnableScrap = new List<Item>();
}

/// <summary>An item kind: what spawns, and the range of its scrap value.</summary>
public class Item
{
    public string itemName;
    public GameObject spawnPrefab;
    public int minValue;
    public int maxValue;
}
