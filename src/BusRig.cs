using HarmonyLib;
using NewShip.Core;
using UnityEngine;

namespace NewShip;

/// <summary>
/// What makes the bus a machine: the propeller turns while it is landed, the burner flame scales with the
/// balloon, and the balloon folds and inflates through its first blend shape. Where the mesh has no
/// blend-shape data the balloon simply stays as it was built.
/// </summary>
internal sealed class BusRig : MonoBehaviour
{
    #region state
#pragma warning disable S1144
    private SkinnedMeshRenderer balloon;
    private Transform flame, prop;
    private Vector3 flameScale = Vector3.one;
    /// <summary>
    /// Starts fully weighted, but the first Update overwrites it with the target, so this value is
    /// never shown.
    /// </summary>
    private float fold = 100f;
    private float propSpeed;
    private bool first = true;
    #endregion

    #region frame
    private void Awake()
    {
        this.balloon = this.transform.Find("Rig/Balloon")?.GetComponent<SkinnedMeshRenderer>();
        this.flame = this.transform.Find("Rig/Burner/Flame");
        this.prop = this.transform.Find("Rig/Propeller/PropSpin");
        if (this.flame != null)
        {
            // Keep the built scale so each frame multiplies the original and the factor never
            // compounds.
            this.flameScale = this.flame.localScale;
        }
        if (this.balloon == null || this.balloon.sharedMesh == null || this.balloon.sharedMesh.blendShapeCount == 0)
        {
            Plugin.Log.LogWarning("The balloon has no Fold blend shape; it stays as built");
        }
    }

    private void Update()
    {
        StartOfRound sor = StartOfRound.Instance;
        if (sor == null)
        {
            return;
        }
        // Landed turns false as soon as leaving starts, even though shipHasLanded may still be
        // set.
        bool landed = sor.shipHasLanded && !sor.shipIsLeaving;
        float want = Rig.Target(sor.shipHasLanded, sor.shipIsLeaving);
        // The first frame takes the target at once; after that the fold eases towards it
        this.fold = this.first ? want : Rig.Step(this.fold, want, Time.deltaTime);
        this.first = false;
        // Checked every frame because weight index 0 exists only when the mesh has at least one
        // blend shape.
        if (this.balloon != null && this.balloon.sharedMesh != null && this.balloon.sharedMesh.blendShapeCount > 0)
        {
            this.balloon.SetBlendShapeWeight(0, this.fold);
        }
        if (this.flame != null)
        {
            this.flame.localScale = this.flameScale * Rig.Flame(this.fold);
        }
        this.propSpeed = Rig.PropStep(this.propSpeed, landed, Time.deltaTime);
        // No rotation is applied while the speed is zero or below.
        if (this.prop != null && this.propSpeed > 0f)
        {
            // Spins about local X; the speed is in degrees a second
            this.prop.Rotate(Vector3.right * (this.propSpeed * Time.deltaTime), Space.Self);
        }
    }
    #endregion
}
