// Stand-in for the game's props and actors (global namespace and GameNetcodeStuff): grabbable scrap, the Gift box,
// interaction triggers, enemies, the teleporter, the record player's AnimatedObjectTrigger and the player.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isInShipRoom;
    public bool isInElevator;
    public bool isHeld;
    public bool isHeldByEnemy;
    /// <summary>0 when it starts falling, 1 once it rests.</summary>
    public float fallTime = 1f;

    /// <summary>Drops it onto the nearest non-trigger collider below it that is not its own.</summary>
    public void FallToGround()
    {
        int mask = StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : ~0;
        RaycastHit ground = default;
        foreach (RaycastHit h in Physics.RaycastAll(transform.position, Vector3.down, Mathf.Infinity, mask, QueryTriggerInteraction.Ignore))
        {
            if (h.transform.IsChildOf(transform) || (ground.collider != null && h.distance >= ground.distance)) { continue; }
            ground = h;
        }
        if (ground.collider != null) { transform.position = ground.point; }
        fallTime = 1f;
    }

    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;
}

public class GiftBoxItem : GrabbableObject
{
}

public class InteractTrigger : MonoBehaviour
{
}

public class EnemyAI : NetworkBehaviour
{
}

public class ShipTeleporter : NetworkBehaviour
{
}

/// <summary>A switchable prop, such as the record player: while on, it plays playWhileTrue from where it was stopped.</summary>
public class AnimatedObjectTrigger : NetworkBehaviour
{
    public bool boolValue;
    public AudioClip playWhileTrue;
    public AudioSource thisAudioSource;
    private float audioTime;

    /// <summary>A player uses it: it turns on or off.</summary>
    public void TriggerAnimation(PlayerControllerB playerWhoTriggered)
    {
        boolValue = !boolValue;
        PlayAudio(boolValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayAudio(bool boolVal, bool playSecondaryAudio = false)
    {
        if (thisAudioSource == null) { return; }
        if (boolVal && playWhileTrue != null)
        {
            thisAudioSource.clip = playWhileTrue;
            thisAudioSource.time = audioTime;
            thisAudioSource.Play();
            return;
        }
        audioTime = thisAudioSource.time;
        thisAudioSource.Stop();
    }
}
