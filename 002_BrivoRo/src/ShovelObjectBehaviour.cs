/*
 * After each step it first runs Cleanup. If the simulation reports a destroyed block, it then
 * moves the block VFX under GridAnchor at that block's raw world position and plays it. It plays
 * the hit sound whenever a use intent exists and was not cancelled, even if the use failed. Each
 * frame, the miss animation flag is set for a failed use that was not cancelled.
 */
using FMODUnity;
using System;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Shovel;
using UnityEngine;

public class ShovelObjectBehaviour : HoldableObjectBehaviour
{
    [Tooltip("Played when the axe destroys a block.")]
    [SerializeField] private ParticleSystem blockDestroyedVFX;
    [SerializeField] private EventReference SFX_HitBlock;

    public override Type SimulationType => typeof(ShovelObject);

    public override void AfterStep()
    {
        base.AfterStep();

        Cleanup();

        var shovel = (ShovelObject)GridObject;

        if (shovel.DestroyedBlockPosition != null)
        {
            Vector3 blockPosition = Level.View.GridToWorldPosition(shovel.DestroyedBlockPosition.Value, GroundCoordinateTypes.Raw);

            blockDestroyedVFX.transform.SetParent(GridAnchor);
            blockDestroyedVFX.transform.position = blockPosition;

            blockDestroyedVFX.Play();
        }

        UseIntent useIntent = GridObject.UsedIntent;

        if (useIntent != null && useIntent.IntentState != Intent.States.Cancelled)
        {
            AudioManager.PlaySound(SFX_HitBlock, this);
        }
    }

    protected void Cleanup()
    {
        // Reads the active flag of the effect's current parent.
        bool isVFXActive = blockDestroyedVFX.transform.parent.gameObject.activeSelf;
        
        // If that parent is inactive, the effect is left where it is.
        if (!isVFXActive)
        {
            return;
        }

        blockDestroyedVFX.transform.parent = transform;
    }

    protected override void Update()
    {
        base.Update();

        // A null UsedIntent does not match the pattern, so no use means no miss.
        var didUseMiss = GridObject.UsedIntent is { DidSucceed: false, IntentState: not Intent.States.Cancelled };
        Animator.TrySetBool(Anim_DidUseMiss, didUseMiss);
    }
}
