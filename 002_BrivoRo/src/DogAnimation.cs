/*
 * Drives the dog's Animator from its simulation object. Update pushes per-frame values: turn
 * progress, pause, hazards under the dog, frustration and tail speed. AfterStep sets the turn's
 * two actions and the bark and pet flags, and it works out grid offsets for up to two chained
 * moves. EnterSMB advances moveIndex so that LateUpdate applies the first offset while the first
 * GridOffsetSMB after a step is active, then the second offset. IsWaitingForDrop blocks CanDrop
 * after the held object changed, until EndDropDelay or a pause clears it.
 */
using System;
using UnityEngine;

public class DogAnimation
    : ActorAnimation
{
    public Animator Animator;
    public Transform ItemAnchor;
    public DogObjectBehaviour DogBehaviour;

    [Header("Parameters")]
    [AnimatorParameter]
    public int Anim_ResetTurn;

    [AnimatorParameter]
    public int Anim_TurnProgress;

    [AnimatorParameter]
    public int Anim_IsPaused;

    [AnimatorParameter]
    public int Anim_FirstAction;

    [AnimatorParameter]
    public int Anim_SecondAction;

    [AnimatorParameter]
    public int Anim_DogState;

    [AnimatorParameter]
    public int Anim_IsHoldingItem;

    [AnimatorParameter]
    public int Anim_IsBeingPet;

    [AnimatorParameter]
    public int Anim_Frustration;

    [AnimatorParameter]
    public int Anim_BarkTrigger;

    [AnimatorParameter]
    public int Anim_TailSpeed;

    [AnimatorParameter]
    public int Anim_IsDestroyed;

    [AnimatorParameter]
    public int Anim_MoveY;

    [AnimatorParameter]
    public int Anim_IsPickedUp;

    [AnimatorParameter]
    public int Anim_IsUponFire;

    [AnimatorParameter]
    public int Anim_IsUponWater;

    [AnimatorParameter]
    public int Anim_IsInDeepWater;

    [AnimatorParameter]
    public int Anim_IsSleeping;

    /// <summary>
    /// AfterStep resets this to -1 and each EnterSMB adds one, so 0 selects the first move's
    /// offsets and 1 the second. Higher values leave the transform where LateUpdate last put it.
    /// </summary>
    private int moveIndex = 0;

    [SerializeField]
    private Vector3 FirstMovePositionOffset;

    [SerializeField]
    private Quaternion FirstMoveRotationOffset;

    [SerializeField]
    private Vector3 SecondMovePositionOffset;

    [SerializeField]
    private Quaternion SecondMoveRotationOffset;

    [ReadOnly]
    public bool IsWaitingForDrop;

    public BrivoRo.Animo.Objects.Dog.DogObject Dog => DogBehaviour.Dog;
    public override Animator MainAnimator => Animator;

    public GridOffsetSMB OffsetSMB { get; set; }

    /// <summary>
    /// Counts as paused when the behaviour or its level is missing, as well as when the level is
    /// not playing.
    /// </summary>
    private bool IsLevelPaused =>
        DogBehaviour == null ||
        DogBehaviour.Level == null ||
        !DogBehaviour.Level.IsPlaying;

    /// <summary>
    /// Dropping is allowed while paused, or once the post-step wait flag has been cleared.
    /// </summary>
    public override bool CanDrop => IsLevelPaused || !IsWaitingForDrop;

    private void Update()
    {
        if (!DogBehaviour)
        {
            return;
        }

        // Pausing clears the wait so a pending drop is not held back while the level is stopped.
        if (IsLevelPaused)
        {
            IsWaitingForDrop = false;
        }

        // Falls back to the LevelManager's level; if that is null too, turn progress reads 1 and
        // the animator is paused.
        var level = DogBehaviour.Level
            ? DogBehaviour.Level
            : LevelManager.Instance.Level;

        Animator.TrySetFloat(Anim_TurnProgress, level != null ? level.TurnProgress : 1f);
        Animator.TrySetBool(Anim_IsPaused, level == null || !level.IsPlaying);
        Animator.TrySetBool(Anim_IsDestroyed, Dog.WasDestroyedOrTransformed);
        Animator.TrySetBool(Anim_IsPickedUp, DogBehaviour.IsPickedUp);

        var grid = Dog.Grid;
        Animator.TrySetBool(
            Anim_IsUponFire,
            grid?.GetObjectAt<BrivoRo.Animo.Objects.Fire.FireObject>(Dog.Cell) != null);
        var groundMaterial = grid?.GetGroundMaterialAt(Dog.Cell);
        Animator.TrySetBool(
            Anim_IsUponWater,
            groundMaterial is
                BrivoRo.Animo.Constants.GroundMaterials.ShallowWater or
                BrivoRo.Animo.Constants.GroundMaterials.DeepWater);
        Animator.TrySetBool(
            Anim_IsInDeepWater,
            groundMaterial == BrivoRo.Animo.Constants.GroundMaterials.DeepWater);
        Animator.TrySetBool(Anim_IsSleeping, Dog != null && Dog.IsSleeping && Dog.State == BrivoRo.Animo.Objects.Dog.DogObject.States.TiredSleep);

        // Frustration is signed: negative play patience while playing, positive boredom while
        // interested, zero in any other state.
        Animator.TrySetFloat(
            Anim_Frustration,
            Dog.State switch
            {
                BrivoRo.Animo.Objects.Dog.DogObject.States.Play =>
                    -Dog.PlayPatience,

                BrivoRo.Animo.Objects.Dog.DogObject.States.Interested =>
                    Dog.Boredom,

                _ => 0f,
            });

        Animator.TrySetBool(Anim_IsHoldingItem, Dog.HeldObject != null);
        Animator.TrySetInteger(Anim_DogState, (int)Dog.State);

        // PlayPartner takes precedence over ActorOfInterest. With no partner or no grid, the tail
        // stays at 0.
        var partner = Dog.PlayPartner ?? Dog.ActorOfInterest;
        var tailSpeed = 0.0f;
        if (partner != null && grid != null)
        {
            // Worked example: a partner 2 units away gives 0.4 and a tail speed of 0.6. At 5 or
            // more units the clamp gives 1, so the speed is 0.
            var partnerDistance = BrivoRo.Animo.Numerics.Vec3Int
                .Distance(Dog.Position, partner.Position) / 5f;
            tailSpeed = 1f - BrivoRo.Animo.Tools.MathHelpers.Clamp(partnerDistance, 0f, 1f);
        }

        Animator.TrySetFloat(Anim_TailSpeed, tailSpeed);
    }

    public void AfterStep()
    {
        // True when the held object at the end of this turn differs from the previous turn's,
        // whether it was picked up, dropped or swapped.
        var didChangeHeldObject = Dog.LastTurnHeldObject != Dog.HeldObject;
        // A flinch that changes the held object does not start the drop wait.
        IsWaitingForDrop = didChangeHeldObject &&
                           Dog.MainIntent is not BrivoRo.Animo.Objects.Character.FlinchIntent;

        Animator.TrySetTrigger(Anim_ResetTurn);
        Animator.TrySetBool(Anim_IsPaused, false);

        var petIntent = Dog.FindIssuedIntent<BrivoRo.Animo.Objects.Dog.PetDogIntent>();
        // Set only when a PetDogIntent was issued and succeeded. Otherwise it is false, including
        // when no such intent exists.
        Animator.TrySetBool(Anim_IsBeingPet, petIntent?.DidSucceed ?? false);

        // The bark fires only on the turn the dog enters Play, Interested or BeingPet, or once when
        // forced; the force flag is cleared right after.
        if ((Dog != null &&
             Dog.DidTransitionState &&
             Dog.State is
                 BrivoRo.Animo.Objects.Dog.DogObject.States.Play or
                 BrivoRo.Animo.Objects.Dog.DogObject.States.Interested or
                 BrivoRo.Animo.Objects.Dog.DogObject.States.BeingPet) ||
            DogBehaviour.ForceNextBark)
        {
            Animator.TrySetTrigger(Anim_BarkTrigger);
        }

        // Cleared on every call, so a forced bark lasts for one step at most.
        DogBehaviour.ForceNextBark = false;

        var firstIntent = Dog.MainIntent as BrivoRo.Animo.Intents.DogMoveIntent;
        var secondIntent = firstIntent?.nextMoveIntent;

        // If the main intent is not a DogMoveIntent, the first action comes from Dog.FirstAction
        // and the second defaults to Wait.
        var firstAction = firstIntent?.EffectiveAction ?? Dog.FirstAction;
        var secondAction = secondIntent?.EffectiveAction ?? BrivoRo.Animo.Objects.Dog.DogObject.Actions.Wait;

        // Actions are cast straight to DogAnimations, so their numeric values must line up. A
        // failed first move shows MoveFail, while a failed second move falls back to Wait.
        var firstActionAnimOutput = firstIntent != null && firstIntent.MoveResult == BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.Fail
            ? DogAnimation.DogAnimations.MoveFail
            : (DogAnimation.DogAnimations)firstAction;
        var secondActionAnimOutput = secondIntent != null && secondIntent.MoveResult == BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.Fail
            ? DogAnimation.DogAnimations.Wait
            : (DogAnimation.DogAnimations)secondAction;

        Animator.TrySetInteger(Anim_FirstAction, (int)firstActionAnimOutput);
        Animator.TrySetInteger(Anim_SecondAction, (int)secondActionAnimOutput);
        Animator.TrySetInteger(Anim_MoveY, firstIntent?.MoveDelta.Y ?? 0);

        // The first offset is rebased through the second move, so both describe poses relative to
        // the dog's final cell. For example, two Walk moves each give ToUnityOffset(Back) with
        // identity rotation, so the first becomes twice that offset.
        moveIndex = -1;
        (FirstMovePositionOffset, FirstMoveRotationOffset) = GetMoveOffset(firstIntent);
        (SecondMovePositionOffset, SecondMoveRotationOffset) = GetMoveOffset(secondIntent);
        FirstMovePositionOffset = SecondMovePositionOffset + SecondMoveRotationOffset * FirstMovePositionOffset;
        FirstMoveRotationOffset = SecondMoveRotationOffset * FirstMoveRotationOffset;
    }

    public void EndDropDelay()
    {
        IsWaitingForDrop = false;
    }

    /// <summary>
    /// The values are set as the Anim_FirstAction and Anim_SecondAction integers. MoveFail is only
    /// produced by AfterStep.
    /// </summary>
    public enum DogAnimations
    {
        Wait = 0,
        MoveForward = 1,
        TurnRight = 2,
        TurnLeft = 3,
        TurnAround = 4,
        Grab = 5,
        Drop = 6,
        Poop = 7,
        MoveFail = 8,
    }

    /// <summary>
    /// Returns where the model sits before the move, relative to its pose after the move. Fail and
    /// Waited return no offset. Walk returns one block back. A jump with MoveDelta.Y of 1 gives (0,
    /// -1, -1) blocks. A turn returns the inverse of the look rotation toward the turned direction.
    /// Any other result or turn action throws.
    /// </summary>
    private static (Vector3 position, Quaternion rotation) GetMoveOffset(BrivoRo.Animo.Intents.DogMoveIntent i)
    {
        if (i == null)
        {
            return (Vector3.zero, Quaternion.identity);
        }

        switch (i.MoveResult)
        {
            case BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.Fail:
            case BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.Waited:
                return (Vector3.zero, Quaternion.identity);
            case BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.Walk:
                return (ToUnityOffset(BrivoRo.Animo.Numerics.Vec3Int.Back), Quaternion.identity);
            case BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.JumpDown:
            case BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.JumpUp:
                return (ToUnityOffset(new BrivoRo.Animo.Numerics.Vec3Int(0, -i.MoveDelta.Y, -1)), Quaternion.identity);
            case BrivoRo.Animo.Intents.DogMoveIntent.DogMoveResults.Turn:
                var dir = i.EffectiveAction switch
                {
                    BrivoRo.Animo.Objects.Dog.DogObject.Actions.TurnRight => BrivoRo.Animo.Directions.Right,
                    BrivoRo.Animo.Objects.Dog.DogObject.Actions.TurnLeft => BrivoRo.Animo.Directions.Left,
                    BrivoRo.Animo.Objects.Dog.DogObject.Actions.TurnAround => BrivoRo.Animo.Directions.Back,
                    _ => throw new ArgumentOutOfRangeException(),
                };

                return (
                    Vector3.zero,
                    Quaternion.Inverse(Quaternion.LookRotation(((BrivoRo.Animo.Numerics.Vec2Int)dir).X0Z.ToUnity(), Vector3.up)));

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Scales grid units per axis by GridView.BlockSize.
    /// </summary>
    private static Vector3 ToUnityOffset(BrivoRo.Animo.Numerics.Vec3Int offset)
    {
        return new Vector3(
            offset.X * GridView.BlockSize.x,
            offset.Y * GridView.BlockSize.y,
            offset.Z * GridView.BlockSize.z);
    }

    /// <summary>
    /// With no active offset SMB, the model snaps back to the parent's origin.
    /// </summary>
    private void LateUpdate()
    {
        if (OffsetSMB == null)
        {
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
        else if (moveIndex == 0)
        {
            transform.SetLocalPositionAndRotation(FirstMovePositionOffset, FirstMoveRotationOffset);
        }
        else if (moveIndex == 1)
        {
            transform.SetLocalPositionAndRotation(SecondMovePositionOffset, SecondMoveRotationOffset);
        }
    }

    public override void EnterSMB(GridOffsetSMB smb)
    {
        OffsetSMB = smb;
        ++moveIndex;
    }

    /// <summary>
    /// Clears the SMB only when the exiting one is the one stored. A mismatch is logged and left as
    /// it is.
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
