// Stand-in for the game's StartOfRound (global namespace): the round and the ship's state, its nodes, and the ship
// unlockables (furniture, suits): loaded from the save and spawned at Start, bought, landed and flown back to orbit.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public bool shipHasLanded;
    public bool shipIsLeaving;
    /// <summary>True while the ship is in orbit between moons.</summary>
    public bool inShipPhase = true;
    /// <summary>Layers Default (0), Room (8) and Colliders (11).</summary>
    public int collidersAndRoomMaskAndDefault = (1 << 0) | (1 << 8) | (1 << 11);
    public UnlockablesList unlockablesList = new UnlockablesList();
    public Dictionary<int, GameObject> SpawnedShipUnlockables = new Dictionary<int, GameObject>();
    public Collider shipBounds;
    public Transform shipDoorNode;
    public Transform middleOfShipNode;
    public Transform magnetPoint;
    public Transform rightmostSuitPosition;
    /// <summary>The ship root ("HangarShip"): every AutoParentToShip offset is relative to it.</summary>
    public Transform elevatorTransform;
    public Transform[] playerSpawnPositions;
    public Transform[] insideShipPositions;
    public AudioSource speakerAudioSource;
    public EndOfGameStats gameStats = new EndOfGameStats();
    public AllItemsList allItemsList = new AllItemsList();

    /// <summary>Frames left of the take-off; the ship is back in orbit when they run out.</summary>
    private int leavingFrames;

    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        if (Instance == this) { Instance = null; }
    }

    /// <summary>The host reads the save's unlockables and days; every peer then spawns what is unlocked and hangs the suits.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        GameNetworkManager gnm = GameNetworkManager.Instance;
        if (IsServer && gnm != null && gnm.currentSaveFileName != null) { LoadSave(gnm.currentSaveFileName); }
        List<UnlockableItem> list = unlockablesList.unlockables;
        for (int i = 0; i < list.Count; i++)
        {
            UnlockableItem u = list[i];
            if ((u.alreadyUnlocked || u.hasBeenUnlockedByPlayer) && u.prefabObject != null && !SpawnedShipUnlockables.ContainsKey(i))
            {
                SpawnUnlockable(i);
            }
        }
        PositionSuitsOnRack();
    }

    private void LoadSave(string file)
    {
        foreach (UnlockableItem u in unlockablesList.unlockables)
        {
            string k = "Unlockable." + u.unlockableName;
            if (!ES3.KeyExists(k + ".unlocked", file)) { continue; }
            u.hasBeenUnlockedByPlayer = ES3.Load<bool>(k + ".unlocked", file);
            u.inStorage = ES3.Load(k + ".stored", file, false);
            u.hasBeenMoved = ES3.Load(k + ".moved", file, false);
            u.placedPosition = ES3.Load(k + ".position", file, Vector3.zero);
            u.placedRotation = ES3.Load(k + ".rotation", file, Vector3.zero);
        }
        // The ship's own pieces are in the scene from the start (no prefab): stored or placed here, the spawned ones as
        // SpawnUnlockable makes them.
        foreach (PlaceableShipObject placeable in Object.FindObjectsOfType<PlaceableShipObject>())
        {
            if (placeable.unlockableID < 0) { continue; }
            UnlockableItem u = unlockablesList.unlockables[placeable.unlockableID];
            if (u.prefabObject == null) { PutAsSaved(u, placeable.parentObject, placeable); }
        }
        gameStats.daysSpent = ES3.Load("DaysSpent", file, gameStats.daysSpent);
        if (TimeOfDay.Instance != null)
        {
            TimeOfDay.Instance.timesFulfilledQuota = ES3.Load("QuotasFulfilled", file, TimeOfDay.Instance.timesFulfilledQuota);
            TimeOfDay.Instance.daysUntilDeadline = ES3.Load("DaysUntilDeadline", file, TimeOfDay.Instance.daysUntilDeadline);
        }
    }

    /// <summary>Counts the take-off down; once it is over the ship is in orbit and a day has passed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!shipIsLeaving || --leavingFrames > 0) { return; }
        shipIsLeaving = false;
        shipHasLanded = false;
        inShipPhase = true;
        gameStats.daysSpent++;
        TimeOfDay tod = TimeOfDay.Instance;
        if (tod == null) { return; }
        // The quota is met on its deadline and a new one starts with three days.
        if (tod.daysUntilDeadline > 0) { tod.daysUntilDeadline--; }
        else { tod.timesFulfilledQuota++; tod.daysUntilDeadline = 3; }
    }

    /// <summary>Instantiates the unlockable's prefab, records it, and puts it where it belongs: where a player placed it,
    /// else at its AutoParentToShip offset, a suit on the rack after the suits already hanging.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnUnlockable(int unlockableIndex)
    {
        UnlockableItem u = unlockablesList.unlockables[unlockableIndex];
        GameObject obj = Object.Instantiate(u.prefabObject, elevatorTransform.position, elevatorTransform.rotation, null);
        // A prefab the host keeps as an inactive template gives an inactive copy: the piece aboard is active.
        if (!obj.activeSelf) { obj.SetActive(true); }
        SpawnedShipUnlockables[unlockableIndex] = obj;
        AutoParentToShip auto = obj.GetComponent<AutoParentToShip>();
        UnlockableSuit suit = obj.GetComponent<UnlockableSuit>();
        if (suit != null && auto != null)
        {
            int hanging = Object.FindObjectsOfType<UnlockableSuit>().Length - 1;
            // The rack's spot is written out here and in PositionSuitsOnRack, one literal each: the plug-in retargets both.
            auto.positionOffset = new Vector3(-2.45f, 2.75f, -8.41f) + rightmostSuitPosition.forward * 0.18f * hanging;
        }
        PutAsSaved(u, auto, obj.GetComponentInChildren<PlaceableShipObject>());
        NetworkObject net = obj.GetComponent<NetworkObject>();
        if (net != null && IsServer && !net.IsSpawned) { net.Spawn(); }
    }

    /// <summary>Puts the piece in storage, or where a player placed it.</summary>
    private static void PutAsSaved(UnlockableItem u, AutoParentToShip auto, PlaceableShipObject placeable)
    {
        if (auto != null)
        {
            auto.disableObject = u.inStorage;
            auto.MoveToOffset();
        }
        if (placeable != null && u.hasBeenMoved && u.placedPosition != Vector3.zero)
        {
            placeable.MoveTo(u.placedPosition, u.placedRotation);
        }
    }

    /// <summary>Hangs every suit on the rack, one after another along rightmostSuitPosition.forward.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PositionSuitsOnRack()
    {
        UnlockableSuit[] suits = Object.FindObjectsOfType<UnlockableSuit>();
        System.Array.Sort(suits, (a, b) => a.suitID.CompareTo(b.suitID));
        for (int i = 0; i < suits.Length; i++)
        {
            AutoParentToShip auto = suits[i].GetComponent<AutoParentToShip>();
            if (auto == null) { continue; }
            auto.positionOffset = new Vector3(-2.45f, 2.75f, -8.41f) + rightmostSuitPosition.forward * 0.18f * i;
            auto.MoveToOffset();
        }
    }

    /// <summary>What follows a landing: the suits are hung again.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnShipLandedMiscEvents() => PositionSuitsOnRack();

    public void LandOnMoon()
    {
        shipHasLanded = true;
        shipIsLeaving = false;
        inShipPhase = false;
        OnShipLandedMiscEvents();
    }

    /// <summary>The ship takes off: it is leaving for the next frames, then in orbit (see Update).</summary>
    public void LeaveMoon()
    {
        if (!shipHasLanded || shipIsLeaving) { return; }
        shipIsLeaving = true;
        leavingFrames = 2;
    }

    /// <summary>A purchase delivered to the ship: unlocks the named unlockable and spawns it. False when there is no such
    /// unlockable, it has no prefab or it is already aboard.</summary>
    public bool BuyUnlockable(string unlockableName)
    {
        int i = unlockablesList.unlockables.FindIndex(u => u.unlockableName == unlockableName);
        if (i < 0 || SpawnedShipUnlockables.ContainsKey(i) || unlockablesList.unlockables[i].prefabObject == null) { return false; }
        unlockablesList.unlockables[i].hasBeenUnlockedByPlayer = true;
        unlockablesList.unlockables[i].inStorage = false;
        SpawnUnlockable(i);
        return true;
    }
}

/// <summary>The game's list of ship unlockables; the index is the unlockable's id.</summary>
public class UnlockablesList
{
    public List<UnlockableItem> unlockables = new List<UnlockableItem>();
}

public class EndOfGameStats
{
    public int daysSpent;
}

public class AllItemsList
{
    public List<Item> itemsList = new List<Item>();
}
