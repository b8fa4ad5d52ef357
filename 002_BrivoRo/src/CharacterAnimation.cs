/*
 * Drives a character's Unity Animator from game simulation state. After each simulation step,
 * AfterStep turns the character's main intent, or a hit it received, into an action code plus
 * supporting integer parameters. For walk and turn actions it also records a grid offset, which
 * LateUpdate applies while a GridOffsetSMB is registered through EnterSMB. Update pushes
 * continuously polled flags such as pause, stun, husk mode, water and training every frame.
 * SwapControllerIfNeeded picks the animator controller from photobooth mode, the held item's asset
 * and autonimo status, and restores the previous state after a swap. InitializeGrid or
 * InitializePhotoBooth sets the mode and the attached behaviour before the rest is used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Unity.UI;

[Serializable]
public class CharacterAnimation : ActorAnimation
{
    [Header("Settings")]
    public int HuskId;
    [Tooltip("The sprite used to represent this object in selector popups.")] public Sprite Icon;
    [Tooltip("The sprite used to represent this object in selector popups.")] public Sprite HuskSprite;

    /// <summary>
    /// Used only when no held item asset is found; the autonimo variant is picked only if it is
    /// assigned, otherwise NoHeldItemController is the fallback.
    /// </summary>
    [Header("Default Controllers")]
    public RuntimeAnimatorController NoHeldItemController;
    public RuntimeAnimatorController NoHeldItemAutonimoController;

    [Header("References")]
    public Animator Animator;
    public Transform ItemAnchor;

    [Header("Photobooth")]
    [FormerlySerializedAs("PortraitController")] public RuntimeAnimatorController PhotoboothController;
    /// <summary>
    /// Cast to int and written to PhotoBoothStateNumber every frame in Update.
    /// </summary>
    public PhotoBoothStates PhotoBoothState;
    /// <summary>
    /// Set by the two Initialize methods. When true, the photobooth controller is chosen, the layer
    /// state is not restored on a swap, and Update finds its character through
    /// GetPhotoBoothCharacterBehaviour.
    /// </summary>
    public bool IsPhotoBoothAnimator;
    /// <summary>
    /// Each AnimatorParameter int holds the parameter id passed to the Animator TrySet calls below.
    /// </summary>
    [AnimatorParameter(null)] public int IsPhotoBooth;
    [AnimatorParameter(null)] public int PhotoBoothStateNumber;
    [AnimatorParameter(null)] public int IsResettingBrain;
    [AnimatorParameter(null)] public int CosmeticChanged;
    
    [Header("Pickup")]
    [AnimatorParameter(null)] public int TurnProgress;
    [AnimatorParameter(null)] public int ResetTurn;
    [AnimatorParameter(null)] public int CharacterAction;
    [AnimatorParameter(null)] public int SpecialWait;
    
    [Header("Use")]
    [AnimatorParameter(null)] public int IsContinuingUse;
    [AnimatorParameter(null)] public int UsedItemId;
    [AnimatorParameter(null)] public int UsedTargetItemId;
    [AnimatorParameter(null)] public int UseDirection;

    [Header("Movement")]
    [AnimatorParameter(null)] public int MoveY;
    [AnimatorParameter(null)] public int RotateDirection;

    [Header("Other")]
    [AnimatorParameter(null)] public int ReceiveHitTypeId;
    [AnimatorParameter(null)] public int IsHovered;
    [AnimatorParameter(null)] public int IsStunned;
    [AnimatorParameter(null)] public int IsInHuskMode;
    [AnimatorParameter(null)] public int IsAutonimo;
    [AnimatorParameter(null)] public int ExitingHuskMode;
    [AnimatorParameter(null)] public int NewCheckpoint;
    [AnimatorParameter(null)] public int IsPickedUp;
    [AnimatorParameter(null)] public int IsHelpless;
    [AnimatorParameter(null)] public int IsUponDeepWater;
    [AnimatorParameter(null)] public int IsUponShallowWater;
    [AnimatorParameter(null)] public int IsPlayerInCloud;
    [AnimatorParameter(null)] public int IsAsleep;
    [AnimatorParameter(null)] public int IsAnimoTraining;
    [AnimatorParameter(null)] public int IsPaused;
    [AnimatorParameter(null)] public int IsWaitingForQuestPartner;
    [AnimatorParameter(null)] public int IsDestroyed;
    [AnimatorParameter(null)] public int OnSpawn;

    [Header("Rewards")]
    [AnimatorParameter(null)] public int ReceivedPositiveReward;
    [AnimatorParameter(null)] public int PositiveRewardStrength;
    [AnimatorParameter(null)] public int ReceivedNegativeReward;
    [AnimatorParameter(null)] public int NegativeRewardStrength;
    [AnimatorParameter(null)] public int IsAutonimoDefeated;
    [AnimatorParameter(null)] public int IsStandStillAutonimo;
    /// <summary>
    /// A received hit overrides the intent animation only when its origin source's TypeId is in
    /// this list, so an empty list means hits never play a hurt action.
    /// </summary>
    public List<TypeIds> ReceivableTypeIds = new List<TypeIds>();

    [Header("State")]
    [ReadOnly] public bool IsWaitingForDrop;

    public override Animator MainAnimator => Animator;
    public int CharacterId { get; set; }
    public GridOffsetSMB OffsetSMB { get; set; }

    /// <summary>
    /// Computed by SetGridOffset in AfterStep and applied to the local transform in LateUpdate
    /// while an offset SMB is active.
    /// </summary>
    [SerializeField] private Vector3 OffsetPosition;
    [SerializeField] private Quaternion OffsetRotation;

    public bool DummyVariable;

    /// <summary>
    /// Also true when no behaviour is attached, as in photobooth mode, so CanDrop is always true
    /// there.
    /// </summary>
    private bool IsLevelPaused => _attachedCharacterBehaviour == null || _attachedCharacterBehaviour.Level == null || !_attachedCharacterBehaviour.Level.IsPlaying;
    private CharacterBehaviour _attachedCharacterBehaviour;
    public override bool CanDrop => IsLevelPaused || !IsWaitingForDrop;

    /// <summary>
    /// Binds this animator to a live character on the grid, then picks the matching controller.
    /// </summary>
    public void InitializeGrid(CharacterBehaviour characterBehaviour)
    {
        IsPhotoBoothAnimator = false;
        CharacterId = characterBehaviour.Character.CharacterId;
        _attachedCharacterBehaviour = characterBehaviour;

        SwapControllerIfNeeded();

        // If the character was mid continuous use, the continuing-use pose is restored at once,
        // using the used item's TypeId or 0 when there is none.
        if (_attachedCharacterBehaviour != null && _attachedCharacterBehaviour.Character.ContinuousUseItem != null)
        {
            var currentUseTypeId = _attachedCharacterBehaviour.Character.UsedItem?.TypeId ?? 0;
            Animator.TrySetInteger(UsedItemId, (int)currentUseTypeId);
            Animator.TrySetBool(IsContinuingUse, true);
        }
    }

    /// <summary>
    /// With the attached behaviour cleared, controller selection returns PhotoboothController
    /// regardless of held items.
    /// </summary>
    public void InitializePhotoBooth(int characterId)
    {
        IsPhotoBoothAnimator = true;
        CharacterId = characterId;
        _attachedCharacterBehaviour = null;
        SwapControllerIfNeeded();
    }

    /// <summary>
    /// Translates one finished simulation step into animator parameters.
    /// </summary>
    public void AfterStep(CharacterBehaviour characterBehaviour)
    {
        var character = characterBehaviour.Character;
        // A flinch does not start the drop wait, even if the held object changed.
        IsWaitingForDrop = character.LastTurnHeldObject != character.HeldObject && character.MainIntent is not FlinchIntent;
        SwapControllerIfNeeded();

        // ResetTurn fires on every step before this step's action is written.
        Animator.TrySetTrigger(ResetTurn);
        Animator.TrySetInteger(SpecialWait, (int)characterBehaviour.LastSpecialWait.GetValueOrDefault());

        // A recognised received hit takes priority over whatever the main intent was.
        var lastReceivedHit = character.FindIssuedIntent<OnTargetedIntent>(false);
        var intent = character.MainIntent;
        if (lastReceivedHit != null && ReceivableTypeIds.Contains(lastReceivedHit.OriginIntent.Source.TypeId))
        {
            Animator.TrySetInteger(CharacterAction, (int)CharacterActions.HurtByIntent);
            Animator.TrySetInteger(ReceiveHitTypeId, (int)lastReceivedHit.OriginIntent.Source.TypeId);
        }
        else
        {
            // Pattern cases are tested from top to bottom, so OnUseNothingIntent is matched before
            // the general UseIntent case.
            switch (intent)
            {
                case OnCatchIntent catchIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Catching);
                    Animator.TrySetInteger(UsedTargetItemId, ObjectRegistry.ToInt(catchIntent.CaughtObject?.TypeId));
                    break;
                case TapIntent tapIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.TapFlower);
                    Animator.TrySetInteger(UsedTargetItemId, ObjectRegistry.ToInt(tapIntent.Source?.TypeId));
                    break;
                case OnUseNothingIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseToNothing);
                    break;
                case UseIntent use:
                    // A failed use plays UseToNothing. A successful HeldUseIntent plays
                    // UseOnObject with its target's type. Any other successful use plays
                    // UseToDirection, with the source direction taken relative to the character's
                    // forward.
                    if (!use.DidSucceed)
                    {
                        Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseToNothing);
                        Animator.TrySetInteger(UsedItemId, (int)use.Source.TypeId);
                        break;
                    } 
                    else if (use is HeldUseIntent heldUse)
                    {
                        Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseOnObject);
                        Animator.TrySetInteger(UsedItemId, (int)heldUse.Source.TypeId);
                        Animator.TrySetBool(IsContinuingUse, character.DidContinueUse);
                        Animator.TrySetInteger(UsedTargetItemId, ObjectRegistry.ToInt(heldUse.UseTarget?.TypeId));
                    }
                    else
                    {
                        Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseToDirection);
                        Animator.TrySetInteger(UsedItemId, (int)use.Source.TypeId);
                        Animator.TrySetBool(IsContinuingUse, character.DidContinueUse);
                        var direction = use.Source.Direction.GetRelativeDirection(character.Transform.Forward);
                        Animator.TrySetInteger(UseDirection, (int)direction);
                        break;
                    }
                    break;
                case GrabIntent grab:
                    switch (grab.Result)
                    {
                        // Grab, Swap and Drop results all play the same Grab action. Every other
                        // result plays FailedGrab.
                        case GrabIntent.Results.Grab or GrabIntent.Results.Swap:
                        case GrabIntent.Results.Drop:
                            Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Grab);
                            break;
                        default:
                            Animator.TrySetInteger(CharacterAction, (int)CharacterActions.FailedGrab);
                            break;
                    }
                    break;
                case WalkIntent move:
                    // Turning in place sets no grid offset, so the last offset values stay stored.
                    if (move.MoveResult == MoveResults.Turned)
                    {
                        Animator.TrySetInteger(CharacterAction, (int)CharacterActions.TurnedInPlace);
                        break;
                    }

                    // The offset always moves one block forward plus the vertical change. For
                    // example, stepping up one block gives vy = 1, and SetGridOffset receives (0,
                    // 1, 1).
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.MovedY);
                    var vy = move.MoveDelta.Y;
                    SetGridOffset(new Vec3Int(0, vy, 1), Directions.Forward);
                    Animator.TrySetInteger(MoveY, vy);
                    break;
                case TurnIntent turn:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.RotateY);
                    Animator.TrySetInteger(RotateDirection, (int)turn.Direction);
                    // A turn has zero translation, so only the rotation part of the offset
                    // changes.
                    SetGridOffset(Vec3Int.Zero, turn.Direction);
                    break;
                case WaitIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.WaitOrObstacle);
                    break;
                // Any unlisted intent, including a null intent, falls back to the same action as
                // WaitIntent.
                default:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.WaitOrObstacle);
                    break;
            }
        }

        // Reward reactions are played only in training cloud levels.
        if (characterBehaviour.Level?.LevelType == LevelTypes.TrainingCloud)
        {
            DoRewardAnimation(characterBehaviour);
        }
    }

    /// <summary>
    /// Reads both reward totals. A missing agent yields 0, which maps to strength 0 and fires no
    /// trigger. Positive and negative triggers can both fire in the same step.
    /// </summary>
    private void DoRewardAnimation(CharacterBehaviour characterBehaviour)
    {
        var neg = characterBehaviour.AnimoAgent?.RewardEvaluator.GetTotalNegativeReward() ?? 0;
        var pos = characterBehaviour.AnimoAgent?.RewardEvaluator.GetTotalPositiveReward() ?? 0;
        var negativeStrength = GetStrength(neg);
        var positiveStrength = GetStrength(pos);
        
        if (negativeStrength > 0)
        {
            Animator.TrySetInteger(NegativeRewardStrength, negativeStrength);
            Animator.TrySetTrigger(ReceivedNegativeReward);
        }

        if (positiveStrength > 0)
        {
            Animator.TrySetInteger(PositiveRewardStrength, positiveStrength);
            Animator.TrySetTrigger(ReceivedPositiveReward);
        }
    }

    /// <summary>
    /// Buckets the absolute value: below 1 is 0, 1 up to 10 is 1, 10 up to 100 is 2, and 100 or
    /// more is 3. For example, -25 gives abs 25, which returns 2. The sign is ignored, so negative
    /// totals get a positive strength.
    /// </summary>
    int GetStrength(float amt)
    {
        var absAmt = Mathf.Abs(amt);
        return (absAmt >= 10) ? (absAmt >= 100 ? 3 : 2) : (absAmt >= 1 ? 1 : 0);
    }

    private void Update()
    {
        // Photobooth animators look up their character by CharacterId every frame; grid animators
        // use the behaviour bound in InitializeGrid.
        var characterBehaviour = IsPhotoBoothAnimator ? GetPhotoBoothCharacterBehaviour() : _attachedCharacterBehaviour;
        var character = characterBehaviour == null ? null : characterBehaviour.Character;
        
        // While paused, the drop wait is cleared and the controller is re-checked each frame.
        if (IsLevelPaused)
        {
            IsWaitingForDrop = false;
            SwapControllerIfNeeded();
        }

        // Photobooth animators get reward triggers here, on the frame whose LastStepFrame equals
        // the current frame count.
        if (IsPhotoBoothAnimator && characterBehaviour != null && characterBehaviour.LastStepFrame == Time.frameCount)
        {
            if (characterBehaviour.Level?.LevelType == LevelTypes.TrainingCloud)
            {
                DoRewardAnimation(characterBehaviour);
            }
        }

        Animator.TrySetBool(IsPhotoBooth, IsPhotoBoothAnimator);
        Animator.TrySetInteger(PhotoBoothStateNumber, (int)PhotoBoothState);

        // Training and brain-reset flags are keyed by CharacterId, so they are set even when no
        // behaviour is found.
        var isAgentTraining = TrainingSessionManager.Instance?.IsAgentTraining(CharacterId) ?? false;
        var isResetting = CommonSaveData.IsCharacterResetting(CharacterId);
        Animator.TrySetBool(IsAnimoTraining, isAgentTraining);
        Animator.TrySetBool(IsResettingBrain, isResetting);

        Animator.TrySetBool(IsWaitingForQuestPartner, characterBehaviour != null && characterBehaviour.CurrentQuest is { Item1: { State: QuestStates.WaitingForPartner } });
        Animator.TrySetBool(IsStunned, character?.IsStunned ?? false);
        // Unity's implicit bool check treats a destroyed Level as missing. In that case, or with
        // no behaviour, the global LevelManager's level is used.
        var level = characterBehaviour?.Level ? characterBehaviour.Level : LevelManager.Instance.Level;
        var levelPaused = level == null || !level.IsPlaying;
        Animator.TrySetBool(IsPaused, levelPaused);

        var levelEditor = LevelEditor.Instance;
        var isPlayerInCloud = levelEditor?.LevelManager.Mode == LevelManagerModes.TrainingCloud;
        Animator.TrySetBool(IsPlayerInCloud, isPlayerInCloud);

        // Every parameter below needs a live character, so a photobooth animator with no matching
        // character stops here.
        if (character == null || characterBehaviour == null)
            return;

        Animator.TrySetBool(IsAutonimoDefeated, characterBehaviour != null && characterBehaviour.IsAutonimo && characterBehaviour.IsInDefeat);
        if (level != null)
        {
            // TurnProgress is written as a float even though it sits among the integer-typed
            // pickup parameters.
            Animator.TrySetFloat(TurnProgress, level.TurnProgress);
        }

        Animator.TrySetBool(IsDestroyed, characterBehaviour.ShouldBeDestroyed);
        Animator.TrySetBool(IsAsleep, characterBehaviour.IsAsleep);
        Animator.TrySetBool(IsHovered, characterBehaviour.IsHovered);
        Animator.TrySetBool(IsPickedUp, characterBehaviour.IsPickedUp);
        Animator.TrySetBool(IsAutonimo, characterBehaviour.IsAutonimo);
        Animator.TrySetBool(IsInHuskMode, characterBehaviour.IsInHuskMode);
        Animator.TrySetBool(IsHelpless, characterBehaviour.IsHelpless);
        Animator.TrySetBool(IsUponDeepWater, character.IsInDeepWater);
        Animator.TrySetBool(IsUponShallowWater, character.IsInShallowWater);
        Animator.TrySetBool(IsStandStillAutonimo, character != null && character.HeuristicBehaviour == HeuristicBehaviours.StandStill && character.ForceHeuristicBehaviour);
    }

    /// <summary>
    /// Stores the inverse of the step's movement so the model can be displaced back to where the
    /// step began. For example, with direction Forward and translation (0, 1, 1), OffsetPosition is
    /// (0, -BlockSize.y, -BlockSize.z).
    /// </summary>
    private void SetGridOffset(Vec3Int translation, Directions direction)
    {
        OffsetRotation = Quaternion.Inverse(Quaternion.LookRotation(((Vec2Int)direction).X0Z.ToUnity(), Vector3.up));
        OffsetPosition = -new Vector3(translation.X * GridView.BlockSize.x, translation.Y * GridView.BlockSize.y, translation.Z * GridView.BlockSize.z);
    }

    /// <summary>
    /// Runs after the animator each frame. With no offset SMB the model snaps back to its parent's
    /// origin; otherwise the stored offset is applied.
    /// </summary>
    private void LateUpdate()
    {
        if (OffsetSMB == null)
        {
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            return;
        }

        transform.SetLocalPositionAndRotation(OffsetPosition, OffsetRotation);
    }

    /// <summary>
    /// The newest SMB to enter replaces any previous one without a check; the overlap is caught in
    /// ExitSMB.
    /// </summary>
    public override void EnterSMB(GridOffsetSMB smb)
    {
        OffsetSMB = smb;
    }

    /// <summary>
    /// Clears the offset only when the exiting SMB is the one registered. A mismatch logs an error
    /// and keeps the current SMB.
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

    /// <summary>
    /// Searches the current level's controller by CharacterId first. If that fails, it checks the
    /// level editor's dragged object for the same CharacterId, and returns null if neither matches.
    /// </summary>
    public CharacterBehaviour GetPhotoBoothCharacterBehaviour()
    {
        var level = LevelManager.Instance.Level;
        if (level != null)
        {
            var existingObjectBehaviour = level.Controller.GetCharacterBehaviour(CharacterId);
            if (existingObjectBehaviour != null)
            {
                return existingObjectBehaviour;
            }
        }

        var levelEditor = LevelEditor.Instance;
        if (levelEditor != null && levelEditor.Dragger.DraggedObjectBehaviour is CharacterBehaviour b && b.Character.CharacterId == CharacterId)
        {
            return b;
        }
        return null;
    }

    public void OnBrainReceived()
    {
        Animator.TrySetTrigger(NewCheckpoint);
    }

    public void UnlockHuskMode()
    {
        Animator.TrySetTrigger(ExitingHuskMode);
    }

    /// <summary>
    /// Does nothing when no behaviour is attached, as in photobooth mode.
    /// </summary>
    public void OnExitedHuskMode()
    {
        if (_attachedCharacterBehaviour != null)
        {
            _attachedCharacterBehaviour.IsInHuskMode = false;
        }
    }

    public void OnCosmeticChanged()
    {
        Animator.TrySetTrigger(CosmeticChanged);
    }

    public void EndDropDelay()
    {
        IsWaitingForDrop = false;
    }

    /// <summary>
    /// Layer 0's state is captured before the swap because Rebind resets the animator. Play then
    /// restores that state's short name hash and normalized time on the new controller, so a
    /// non-photobooth animator resumes mid-animation.
    /// </summary>
    public void SwapControllerIfNeeded()
    {
        var targetController = GetCurrentAnimatorController(_attachedCharacterBehaviour);
        var prevState = Animator.GetCurrentAnimatorStateInfo(0);

        if (Animator.runtimeAnimatorController != targetController)
        {
            Animator.runtimeAnimatorController = targetController;
            Animator.Rebind();

            // don't resume state if portrait controller
            if (!IsPhotoBoothAnimator)
            {
                Animator.Play(prevState.shortNameHash, 0, prevState.normalizedTime);
            }
        }
    }

    /// <summary>
    /// Priority order: photobooth controller, then the held item's asset (its autonimo animator if
    /// set), then the no-item autonimo controller if assigned, and finally NoHeldItemController.
    /// </summary>
    private RuntimeAnimatorController GetCurrentAnimatorController(CharacterBehaviour behaviour)
    {
        var heldItemBehaviour = behaviour != null ? behaviour.HeldItemBehaviour : null;
        var heldObject = heldItemBehaviour == null ? null : heldItemBehaviour.HoldableObject;
        var isAutonimo = behaviour != null && behaviour.IsAutonimo;

        if (IsPhotoBoothAnimator)
        {
            return PhotoboothController;
        }

        var heldAsset = PrefabLibrary.Instance.GetItemAsset(heldObject?.TypeId);
        if (heldAsset != null)
        {
            if (isAutonimo && heldAsset.HeldCharacterAutonimoAnimator)
            {
                return heldAsset.HeldCharacterAutonimoAnimator;
            }
            return heldAsset.HeldCharacterAnimator;
        }

        if (isAutonimo && NoHeldItemAutonimoController)
        {
            return NoHeldItemAutonimoController;
        }
        return NoHeldItemController;
    }

    /// <summary>
    /// Fires the OnSpawn trigger on demand; nothing else in this class sets it.
    /// </summary>
    public void TriggerSpawn()
    {
        Animator.TrySetTrigger(OnSpawn);
    }
}
