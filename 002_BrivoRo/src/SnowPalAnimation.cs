/*
 * Feeds the snow pal's Animator from its simulation object. Update pushes per-frame state such as
 * turn progress, hazards, health and sleep. AfterStep picks one action from the main intent and
 * stores one grid offset for moves and turns. A hit is handled first, then throw, create, dizzy,
 * move and turn; anything else becomes a wait variant. LateUpdate applies that offset only while a
 * GridOffsetSMB is entered. WasSleeping and LastAlertness carry the previous step's values, so
 * waits and the bothered trigger react to changes.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.SnowPal;
using UnityEngine;
using Directions = BrivoRo.Animo.Directions;

public class SnowPalAnimation : ActorAnimation
{
    [Header("References")]
    public Animator Animator;

    public SnowPalBehaviour SnowPalBehaviour;
    public Transform HeldItemAnchor;

    [Header("Action")]
    [AnimatorParameter]
    public int Anim_ResetTurn;

    [AnimatorParameter]
    public int Anim_Action;

    [AnimatorParameter]
    public int Anim_State;

    [AnimatorParameter]
    public int Anim_SpecialWaits;

    [AnimatorParameter]
    public int Anim_TurnProgress;

    [AnimatorParameter]
    public int Anim_MoveY;

    [AnimatorParameter]
    public int Anim_IsPaused;

    [AnimatorParameter]
    public int Anim_IsDestroyed;

    [AnimatorParameter]
    public int Anim_IsPickedUp;

    [AnimatorParameter]
    public int Anim_IsUponWater;

    [AnimatorParameter]
    public int Anim_IsUponFire;

    [AnimatorParameter]
    public int Anim_IsInDeepWater;

    [AnimatorParameter]
    public int Anim_IsHoldingItem;

    // Parameters for Turn action only

    [AnimatorParameter]
    public int Anim_RotateDirection;

    [AnimatorParameter]
    public int Anim_WasHit;

    [AnimatorParameter]
    public int Anim_HitObjectTypeId;

    [AnimatorParameter]
    public int Anim_Health;

    [AnimatorParameter]
    public int Anim_IsSleeping;

    [AnimatorParameter]
    public int Anim_OnBothered;

    [Header("State")]
    [SerializeField]
    [ReadOnly]
    private Vector3 OffsetPosition;

    [SerializeField]
    [ReadOnly]
    private Quaternion OffsetRotation;

    public override Animator MainAnimator => Animator;

    public GridOffsetSMB OffsetSMB { get; set; }

    public SnowPalObject SnowPal => SnowPalBehaviour.SnowPal;
    /// <summary>
    /// Null until the first AfterStep seeds it with the current sleep state.
    /// </summary>
    public bool? WasSleeping { get; set; }

    public float? LastAlertness { get; set; }

    public override bool CanDrop => true;

    /// <summary>
    /// A hit only plays its reaction when the source's type id is listed here.
    /// </summary>
    public List<TypeIds> ReceivableTypeIds = new();

    private void Update()
    {
        if (!SnowPalBehaviour)
        {
            return;
        }

        var level = SnowPalBehaviour.Level
            ? SnowPalBehaviour.Level
            : LevelManager.Instance.Level;

        Animator.TrySetFloat(Anim_TurnProgress, level != null ? level.TurnProgress : 1f);
        Animator.TrySetBool(Anim_IsPaused, level == null || !level.IsPlaying);
        Animator.TrySetBool(Anim_IsDestroyed, SnowPal.WasDestroyedOrTransformed);
        Animator.TrySetBool(Anim_IsPickedUp, SnowPalBehaviour.IsPickedUp);

        var grid = SnowPal.Grid;
        Animator.TrySetBool(
            Anim_IsUponFire,
            grid?.GetObjectAt<BrivoRo.Animo.Objects.Fire.FireObject>(SnowPal.Cell) != null);
        var groundMaterial = grid?.GetGroundMaterialAt(SnowPal.Cell);
        Animator.TrySetBool(
            Anim_IsUponWater,
            groundMaterial is
                GroundMaterials.ShallowWater or
                GroundMaterials.DeepWater);
        Animator.TrySetBool(
            Anim_IsInDeepWater,
            groundMaterial == GroundMaterials.DeepWater);
        Animator.TrySetBool(Anim_IsHoldingItem, SnowPal.HeldObject != null);
        Animator.TrySetInteger(Anim_State, (int)SnowPal.State);

        // The float cast avoids integer division. For example, if MaxHits were 4, one hit would
        // give a health of 0.75.
        Animator.TrySetFloat(Anim_Health, 1.0f - SnowPal.HitCount / (float)SnowPalObject.MaxHits);
        Animator.TrySetBool(Anim_IsSleeping, SnowPal.IsSleeping);
    }

    public void AfterStep()
    {
        Animator.TrySetTrigger(Anim_ResetTurn);
        Animator.TrySetBool(Anim_IsPaused, false);
        // Reset on every step and set again only in the hit case below.
        Animator.TrySetBool(Anim_WasHit, false);

        var hitIntent = SnowPal.FindIssuedIntent<BrivoRo.Animo.Intents.OnTargetedIntent>();

        // The first step seeds both values with the current ones, so it sees no sleep change and
        // no rise in alertness.
        WasSleeping ??= SnowPal.IsSleeping;
        LastAlertness ??= SnowPal.Alertness;

        switch (SnowPal.MainIntent)
        {
            // A qualifying hit takes precedence over the main intent, and Anim_Action is not
            // updated in this case.
            case var _ when hitIntent != null &&
                            ReceivableTypeIds.Contains(hitIntent.OriginIntent.Source.TypeId):
                Animator.TrySetBool(Anim_WasHit, true);
                Animator.TrySetInteger(Anim_HitObjectTypeId, (int)hitIntent.OriginIntent.Source.TypeId);
                break;

            case BrivoRo.Animo.Objects.SmallSnowball.ThrowSmallSnowballIntent:
                Animator.TrySetInteger(Anim_Action, (int)SnowPalAnimations.ThrowProjectile);
                break;

            case CreateHeldObjectIntent:
                Animator.TrySetInteger(Anim_Action, (int)SnowPalAnimations.CreateObject);
                break;

            // A walk with no candidate cell must match before the general walk case, or it would
            // play Move.
            case BrivoRo.Animo.Intents.WalkIntent { MoveResult: BrivoRo.Animo.Intents.MoveResults.NoCandidate }:
                Animator.TrySetInteger(Anim_Action, (int)SnowPalAnimations.Dizzy);
                break;

            case BrivoRo.Animo.Intents.WalkIntent walkIntent:
                Animator.TrySetInteger(Anim_Action, (int)SnowPalAnimations.Move);
                var moveY = walkIntent.MoveDelta.Y;
                // SetGridOffset negates the translation. With moveY 1, the model starts one block
                // back and one block down, then animates into the new cell.
                SetGridOffset(new Vec3Int(0, moveY, 1), Directions.Forward);
                Animator.TrySetInteger(Anim_MoveY, moveY);
                break;

            case BrivoRo.Animo.Intents.TurnIntent turnIntent:
                Animator.TrySetInteger(Anim_Action, (int)SnowPalAnimations.Turn);
                Animator.TrySetInteger(Anim_RotateDirection, (int)turnIntent.Direction);
                // A turn has no translation, only the rotation toward the new facing.
                SetGridOffset(Vec3Int.Zero, turnIntent.Direction);
                break;

            default:
                Animator.TrySetInteger(Anim_Action, (int)SnowPalAnimations.Wait);
                Animator.TrySetInteger(Anim_SpecialWaits, (int)GetSpecialWait());
                break;
        }

        // Updated only after GetSpecialWait has compared against the previous step's value.
        WasSleeping = SnowPal.IsSleeping;
        // Fires only when alertness rose since the last step, not when it stays the same or falls.
        if (SnowPal.Alertness > LastAlertness)
        {
            Animator.TrySetTrigger(Anim_OnBothered);
        }

        LastAlertness = SnowPal.Alertness;
    }

    /// <summary>
    /// The order sets priority: aiming, then spawning, then the sleep transitions. If none apply,
    /// the wait is Normal.
    /// </summary>
    private SnowPalWaits GetSpecialWait()
    {
        if (SnowPal.IsAiming)
        {
            return SnowPalWaits.TakeAim;
        }

        if (SnowPal.WasCreatedBySnowballsThisTurn)
        {
            return SnowPalWaits.Spawn;
        }

        if (WasSleeping == true && SnowPal.IsSleeping)
        {
            return SnowPalWaits.SleepIdle;
        }

        if (WasSleeping == false && SnowPal.IsSleeping)
        {
            return SnowPalWaits.GoToSleep;
        }

        if (WasSleeping == true && !SnowPal.IsSleeping)
        {
            return SnowPalWaits.SleepWakeUp;
        }

        return SnowPalWaits.Normal;
    }

    /// <summary>
    /// Stores the offset as a pose before the move: the inverse rotation of the facing direction
    /// and the negated translation, scaled by BlockSize.
    /// </summary>
    private void SetGridOffset(Vec3Int translation, Directions direction)
    {
        OffsetRotation =
            Quaternion.Inverse(Quaternion.LookRotation(((Vec2Int)direction).X0Z.ToUnity(), Vector3.up));

        OffsetPosition = -new Vector3(
            translation.X * GridView.BlockSize.x,
            translation.Y * GridView.BlockSize.y,
            translation.Z * GridView.BlockSize.z);
    }

    /// <summary>
    /// Without an active offset SMB, the model snaps back to the parent's origin. Otherwise it
    /// keeps the offset stored by the last AfterStep.
    /// </summary>
    private void LateUpdate()
    {
        if (OffsetSMB == null)
        {
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
        else
        {
            transform.SetLocalPositionAndRotation(OffsetPosition, OffsetRotation);
        }
    }

    public override void EnterSMB(GridOffsetSMB smb)
    {
        OffsetSMB = smb;
    }

    /// <summary>
    /// Clears the SMB only when the exiting one is the one stored. A mismatch is logged and
    /// ignored.
    /// </summary>
    public override void ExitSMB(GridOffsetSMB smb)
    {
        if (OffsetSMB == null)
        {
            return;
        }

        if (OffsetSMB != smb)
        {
            Debug.LogError("Overlapping offset SMBs in animator", this);
            return;
        }

        OffsetSMB = null;
    }
}
