// Stand-in for the game's ship unlockables (global namespace): UnlockableItem, AutoParentToShip (keeps a piece glued
// to the ship by offsets), PlaceableShipObject, ShipBuildModeManager (moves pieces and syncs them) and UnlockableSuit.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class UnlockableItem
{
    public string unlockableName;
    /// <summary>What SpawnUnlockable instantiates; an entry without one is never spawned.</summary>
    public GameObject prefabObject;
    /// <summary>Aboard from the start, without being bought.</summary>
    public bool alreadyUnlocked;
    public bool hasBeenUnlockedByPlayer;
    public bool inStorage;
    public bool canBeStored = true;
    public bool hasBeenMoved;
    /// <summary>World position and Euler angles a player placed it at (of its collider's and its mesh's transforms);
    /// zero when never placed.</summary>
    public Vector3 placedPosition;
    public Vector3 placedRotation;
}

public class AutoParentToShip : MonoBehaviour
{
    public int unlockableID = -1;
    /// <summary>Position and Euler angles in the ship's space (StartOfRound.elevatorTransform).</summary>
    public Vector3 positionOffset;
    public Vector3 rotationOffset;
    /// <summary>Put away (in storage): kept far below the ship instead of at its offset.</summary>
    public bool disableObject;

    /// <summary>The offsets it came with, where ResetShipObjectToDefaultPosition puts it back.</summary>
    internal Vector3 defaultPositionOffset;
    internal Vector3 defaultRotationOffset;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        defaultPositionOffset = positionOffset;
        defaultRotationOffset = rotationOffset;
        MoveToOffset();
    }

    private void Update() => MoveToOffset();

    public void MoveToOffset()
    {
        StartOfRound sor = StartOfRound.Instance;
        if (sor == null || sor.elevatorTransform == null) { return; }
        Transform ship = sor.elevatorTransform;
        transform.rotation = ship.rotation * Quaternion.Euler(rotationOffset);
        transform.position = disableObject ? ship.position + Vector3.down * 500f : ship.TransformPoint(positionOffset);
    }
}

public class PlaceableShipObject : MonoBehaviour
{
    public AutoParentToShip parentObject;
    public Transform parentObjectSecondary;
    public int unlockableID = -1;
    /// <summary>The piece's body; its transform's position is the piece's placed position.</summary>
    public Collider placeObjectCollider;
    public bool AllowPlacementOnWalls;
    public float yOffset;
    /// <summary>Its transform's rotation is the piece's placed rotation.</summary>
    public MeshFilter mainMesh;

    /// <summary>Turns and moves the piece so the collider's transform stands at position and the mesh is turned to euler,
    /// through the parent's offsets when it has one.</summary>
    internal void MoveTo(Vector3 position, Vector3 euler)
    {
        Transform pivot = placeObjectCollider != null ? placeObjectCollider.transform : transform;
        Transform mesh = mainMesh != null ? mainMesh.transform : pivot;
        Transform root = parentObject != null ? parentObject.transform : transform;
        Quaternion turn = Quaternion.Euler(euler) * Quaternion.Inverse(mesh.rotation);
        Vector3 at = position + turn * (root.position - pivot.position);
        Quaternion rotation = turn * root.rotation;
        Transform ship = StartOfRound.Instance != null ? StartOfRound.Instance.elevatorTransform : null;
        if (parentObject != null && ship != null)
        {
            parentObject.positionOffset = ship.InverseTransformPoint(at);
            parentObject.rotationOffset = (Quaternion.Inverse(ship.rotation) * rotation).eulerAngles;
            parentObject.MoveToOffset();
            return;
        }
        root.position = at;
        root.rotation = rotation;
    }
}

public class UnlockableSuit : NetworkBehaviour
{
    public int suitID;
}

public class ShipBuildModeManager : NetworkBehaviour
{
    public static ShipBuildModeManager Instance;

    public bool InBuildMode;

    private void Awake() => Instance = this;

    public void CancelBuildMode(bool cancelBeforePlacement = false) => InBuildMode = false;

    /// <summary>Forgets where a player put the piece and puts it back at its default offset.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetShipObjectToDefaultPosition(PlaceableShipObject placeableObject)
    {
        UnlockableItem u = StartOfRound.Instance.unlockablesList.unlockables[placeableObject.unlockableID];
        u.hasBeenMoved = false;
        u.placedPosition = Vector3.zero;
        u.placedRotation = Vector3.zero;
        AutoParentToShip auto = placeableObject.parentObject;
        if (auto == null) { return; }
        auto.positionOffset = auto.defaultPositionOffset;
        auto.rotationOffset = auto.defaultRotationOffset;
        auto.MoveToOffset();
    }

    /// <summary>Moves the piece to the world pose (its collider's position, its mesh's Euler angles) and records it as
    /// placed by a player.</summary>
    public void PlaceShipObject(Vector3 placementPosition, Vector3 placementRotation, PlaceableShipObject placeableObject, bool placementSFX = true)
    {
        UnlockableItem u = StartOfRound.Instance.unlockablesList.unlockables[placeableObject.unlockableID];
        u.hasBeenMoved = true;
        u.placedPosition = placementPosition;
        u.placedRotation = placementRotation;
        placeableObject.MoveTo(placementPosition, placementRotation);
    }

    /// <summary>On the host: places the piece under the referenced network object and sends the pose to the clients.</summary>
    public void PlaceShipObjectServerRpc(Vector3 newPosition, Vector3 newRotation, NetworkObjectReference objectRef, int playerWhoMoved)
    {
        if (!objectRef.TryGet(out NetworkObject net)) { return; }
        PlaceableShipObject placeable = net.GetComponentInChildren<PlaceableShipObject>();
        if (placeable == null) { return; }
        PlaceShipObject(newPosition, newRotation, placeable, false);
        System.Console.WriteLine($"[rpc] PlaceShipObject {net.name} (#{net.NetworkObjectId}) at {newPosition} {newRotation} by player {playerWhoMoved} sent to clients");
    }
}
