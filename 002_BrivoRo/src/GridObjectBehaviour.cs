/*
 * Serves as the base view for simulated grid objects. It holds the simulation GridObject, places
 * its transform from grid coordinates or from a pickup transform, and mirrors simulation state
 * into animator parameters. GridObject must be set before Start runs, because Start, Update and
 * AfterStep read it without a null check. Use animations start and stop when the object's used
 * intent changes; this is tracked in _isInUse, which Start and AfterStep share. Once Level is null
 * and the object is not picked up, Update plays the destroy animation and destroys the GameObject
 * after DeletionDelay.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;
using UnityEngine;
using UnityEngine.Serialization;
using Constants = BrivoRo.Animo.Constants;

public abstract class GridObjectBehaviour : MonoBehaviour
{
    [Header("SFX")]
    [SerializeField]
    List<ParamTarget> InWaterUseParams = new List<ParamTarget>();

    [SerializeField]
    List<ParamTarget> OffWaterUseParams = new List<ParamTarget>();

    [ReadOnly]
    public Level Level;

    [Header("Animation")]
    [SerializeField]
    protected Animator Animator;

    [AnimatorParameter]
    [SerializeField]
    int Anim_Destroy;

    [FormerlySerializedAs("Anim_DidLevelJustLoad")]
    [AnimatorParameter]
    [SerializeField]
    int Anim_WasSpawnedByRefresh;

    [Header("Components")]
    [SerializeField]
    ItemPush Push;

    [Header("Anchors")]
    [SerializeField]
    Transform BubbleAnchor;

    [SerializeField]
    Transform FocalAnchor;

    [SerializeField]
    public bool HasCustomPickup = false;

    [Header("Deletion")]
    public float DeletionDelay;

    /// <summary>
    /// Null until deletion starts. From then it counts down by frame time from DeletionDelay until
    /// it reaches zero or below.
    /// </summary>
    float? _remainingDeletionDelay = null;
    bool _hasStartedDestroying;

    [FormerlySerializedAs("Anim_Hold")]
    [AnimatorParameter]
    [SerializeField]
    int Anim_IsHeld;


    [AnimatorParameter]
    [SerializeField]
    int Anim_StartUse;

    [AnimatorParameter]
    [SerializeField]
    protected int Anim_DidUseMiss;

    [AnimatorParameter]
    [SerializeField]
    int Anim_StopUse;


    [AnimatorParameter]
    [SerializeField]
    int Anim_IsStoodUpon;

    [AnimatorParameter]
    [SerializeField]
    int Anim_IsHovered;

    [AnimatorParameter]
    [SerializeField]
    int Anim_GridYPosition;

    [FormerlySerializedAs("Anim_IsPickedUp")]
    [AnimatorParameter]
    [SerializeField]
    int Anim_IsPickedUpByUser;


    [FormerlySerializedAs("Anim_PickUp")]
    [AnimatorParameter]
    [SerializeField]
    int Anim_PickUpByUser;

    [AnimatorParameter]
    [SerializeField]
    int Anim_Variant;

    [AnimatorParameter]
    [SerializeField]
    int Anim_IslandId;

    [Header("Medium Animation")]
    [AnimatorParameter]
    [SerializeField]
    int Anim_IsUponFire;

    [AnimatorParameter]
    [SerializeField]
    int Anim_IsUponWater;

    [AnimatorParameter]
    [SerializeField]
    int Anim_IsUponDeepWater;

    /// <summary>
    /// True between the StartUse and StopUse triggers, so AfterStep fires each trigger once per
    /// change rather than on every step.
    /// </summary>
    bool _isInUse;

    [SerializeField]
    protected Transform PickupTransform;

    public abstract System.Type SimulationType { get; }

    public bool ForceNextBark = false;

    protected GridObjectBehaviour() { }

    public BrivoRo.Animo.GridObject GridObject { get; set; }

    /// <summary>
    /// Null while the simulation object has no grid; Update skips its ground checks in that case,
    /// and AfterStep falls back to the user's grid.
    /// </summary>
    public BrivoRo.Animo.VoxelGrid Grid => GridObject.Grid;


    public bool IsHovered => LevelEditor.Instance && LevelEditor.Instance.HoveredBehaviour == this;

    /// <summary>
    /// Falls back to this transform when no bubble anchor is assigned.
    /// </summary>
    public virtual Transform BubblePivotAnchor =>
        !BubbleAnchor
        ? transform
        : BubbleAnchor;

    public virtual Transform CameraPivotAnchor =>
        !FocalAnchor
        ? transform
        : FocalAnchor;

    public BrivoRo.Animo.ObjectInfo ObjectInfo => ObjectRegistry.GetInfo(SimulationType);

    /// <summary>
    /// Only losing the level starts deletion, and a picked-up object is kept even without a level.
    /// </summary>
    public bool ShouldBeDestroyed =>
        Level == null
        && !IsPickedUp;

    public virtual Transform DragAnchor => this.transform;

    public Transform GridAnchor => Level.View.transform;

    /// <summary>
    /// A non-null pickup transform marks the object as picked up, and SyncTransform then parents
    /// the object to it.
    /// </summary>
    public bool IsPickedUp => PickupTransform != null;

    /// <summary>
    /// Falls back from this level to the level manager's level, then to 1, so animations read as a
    /// finished turn when there is no level.
    /// </summary>
    protected float TurnProgress => Level?.TurnProgress ?? LevelManager.Instance.Level?.TurnProgress ?? 1;

    public bool WasRemovedByLevelLoad = false;

    protected virtual void Awake()
    {
        if (!FocalAnchor)
        {
            FocalAnchor = transform;
        }
    }

    protected virtual void Start()
    {
        // An intent that has already executed counts as not in use, so only a pending use starts
        // the use animation when the view spawns.
        var usedIntent = GridObject.UsedIntent;
        if (usedIntent is not null && usedIntent.IntentState == BrivoRo.Animo.Intents.Intent.States.Executed)
        {
            usedIntent = null;
        }

        if (usedIntent is not null && !_isInUse)
        {
            _isInUse = true;
            Animator.TryResetTrigger(Anim_StopUse);
            Animator.TrySetTrigger(Anim_StartUse);
        }

        if (GridObject.IsOnGrid)
        {
            Animator.TrySetInteger(Anim_GridYPosition, GridObject.Position.Y);
        }

        Animator.TrySetInteger(Anim_Variant, GridObject.VariantId);
    }

    public virtual void SyncTransform(Level level)
    {
        // While picked up, the object sits at the pickup transform's origin with no local
        // rotation. Otherwise it goes under the level's item parent, at its grid position and
        // facing.
        if (PickupTransform != null)
        {
            // SetParent is called only when the parent actually differs, rather than on every
            // frame.
            if (transform.parent != PickupTransform)
            {
                transform.SetParent(PickupTransform);
            }

            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
        else
        {
            if (transform.parent != level.Controller.ItemParent)
            {
                transform.SetParent(level.Controller.ItemParent);
            }

            transform.forward = level.View.GridToWorldDirection((Vec2Int)GridObject.Direction);
            transform.position = level.View.GridToWorldPosition(GridObject.Position, GroundCoordinateTypes.Object);
        }
    }

    protected virtual void Update()
    {
        if (Level != null)
        {
            SyncTransform(Level);
        }

        // Animate the object based on the state of the object
        Animator.TrySetBool(Anim_IsHeld, (GridObject as BrivoRo.Animo.HoldableObject)?.Holder != null);
        Animator.TrySetBool(Anim_IsHovered, IsHovered);
        Animator.TrySetBool(Anim_IsStoodUpon, GridObject.IsStoodUpon);
        Animator.TrySetBool(Anim_IsPickedUpByUser, IsPickedUp);
        var levelManager = LevelManager.Instance;
        // The island id is -1 in the cloud modes and the current island's animation id in the
        // overworld. Any other mode gives -2, and so does a missing level manager, since the null
        // mode falls to the default arm.
        Animator.TrySetInteger(Anim_IslandId, levelManager?.Mode switch
        {
            LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => -1,
            LevelManagerModes.Overworld => levelManager.Overworld.CurrentIslandAsset.AnimationId,
            _ => -2,
        });

        if (Grid != null)
        {
            // Any ground material other than None counts as water, while deep water is one
            // specific material.
            Animator.TrySetBool(Anim_IsUponFire, Grid.GetObjectAt<FireObject>(GridObject.Cell) != null);
            Animator.TrySetBool(Anim_IsUponWater, Grid.GetGroundMaterialAt(GridObject.Cell) != Constants.GroundMaterials.None);
            Animator.TrySetBool(Anim_IsUponDeepWater, Grid.GetGroundMaterialAt(GridObject.Cell) == Constants.GroundMaterials.DeepWater);
        }

        if (ShouldBeDestroyed)
        {
            OnDeletionUpdate();
        }
    }

    protected virtual void OnDeletionUpdate()
    {
        // The first deletion frame fires the destroy trigger, unless the removal came from a level
        // load, and starts the countdown; later frames subtract frame time. A delay of 0 destroys
        // on that first frame, and 0.5 s at 60 fps takes about 30 more frames.
        if (!_hasStartedDestroying)
        {
            _hasStartedDestroying = true;
            if (!WasRemovedByLevelLoad)
            {
                Animator.TrySetTrigger(Anim_Destroy);
            }

            _remainingDeletionDelay = DeletionDelay;
        }
        else
        {
            _remainingDeletionDelay -= Time.deltaTime;
        }

        if (_remainingDeletionDelay <= 0)
        {
            Destroy(this.gameObject);
        }
    }

    void SetCollidersEnabled(bool willEnable)
    {
        // Includes inactive children, so their colliders are switched as well.
        var colliders = transform.GetComponentsInChildren<Collider>(true);
        foreach (var collider in colliders)
        {
            collider.enabled = willEnable;
        }
    }

    protected virtual void OnValidate()
    {
        // Takes the push component from this GameObject when none was assigned in the inspector.
        if (!this.Push)
        {
            this.Push = GetComponent<ItemPush>();
        }

        foreach (var useParam in InWaterUseParams)
        {
            useParam.OnValidate();
        }

        foreach (var useParam in OffWaterUseParams)
        {
            useParam.OnValidate();
        }
    }

    public virtual void OnAddedToLevel(bool isUserSource)
    {
        SetCollidersEnabled(true);
        // Marks a spawn that came from a refresh: one not from the user and made before any step
        // has run. A load at step 0 sets it, while a user placement, or an add at step 3, does
        // not.
        Animator.TrySetBool(Anim_WasSpawnedByRefresh, !isUserSource && !(Level.StepCount > 0));
    
        // Sets the medium flags at once, using the same checks Update makes each frame.
        Animator.TrySetBool(Anim_IsUponFire, Grid.GetObjectAt<FireObject>(GridObject.Cell) != null);
        Animator.TrySetBool(Anim_IsUponWater, Grid.GetGroundMaterialAt(GridObject.Cell) != Constants.GroundMaterials.None);
        Animator.TrySetBool(Anim_IsUponDeepWater, Grid.GetGroundMaterialAt(GridObject.Cell) == Constants.GroundMaterials.DeepWater);
    }

    public virtual void OnRemovedFromLevel(Level level, bool isUserSource)
    {
        // Uses the same rule as the refresh flag; when it is set, OnDeletionUpdate skips the
        // destroy animation.
        this.WasRemovedByLevelLoad = !isUserSource && !(level.StepCount > 0);
        // Places the view one last time using the level passed in, then turns off its colliders.
        SyncTransform(level);
        SetCollidersEnabled(false);
    }

    public virtual void OnPickedUp(Transform pickupTransform)
    {
        PickupTransform = pickupTransform;
        Animator.TrySetTrigger(Anim_PickUpByUser);
        AudioManager.PlaySound(PrefabLibrary.Instance.PickupItemSfx, this);
    }

    public virtual void OnDroppedOff()
    {
        PickupTransform = null;
    }

    public virtual void SetIsSelected(bool isSelected)
    {
    }

    public virtual BrivoRo.Animo.GridObject CreateSimulationInstance(ItemVariant variant, BrivoRo.Animo.VoxelGrid grid)
    {
        // Builds the simulation type by reflection through its parameterless constructor;
        // overrides such as the fake agent's construct the object themselves instead.
        var obj = (BrivoRo.Animo.GridObject)Activator.CreateInstance(this.SimulationType);
        obj.VariantId = variant.Id.VariantIndex;
        return obj;
    }

    public virtual void BeforeStep() { }

    public virtual void AfterStep()
    {
        // Looks the animator up among the children if none has been assigned by the first step.
        if (!Animator)
        {
            Animator = GetComponentInChildren<Animator>();
        }

        // An intent that has already executed counts as not in use.
        var usedIntent = GridObject.UsedIntent;
        if (usedIntent is not null && usedIntent.IntentState == BrivoRo.Animo.Intents.Intent.States.Executed)
        {
            usedIntent = null;
        }

        // Triggers fire only when the state changes, and StopUse is reset before StartUse so a
        // pending stop trigger does not end the new use.
        if (usedIntent is not null && !_isInUse)
        {
            _isInUse = true;
            Animator.TryResetTrigger(Anim_StopUse);
            Animator.TrySetTrigger(Anim_StartUse);
        }
        else if (usedIntent is null && _isInUse)
        {
            _isInUse = false;
            Animator.TrySetTrigger(Anim_StopUse);
        }

        // When this block runs, usedIntent is non-null. The cell ahead of the user decides which
        // sound parameters apply, and none apply if that cell is out of range. For example, a user
        // at (2,0,3) facing +X checks (3,0,3).
        if (_isInUse)
        {
            var user = usedIntent.User;
            var cellInFront = user.Position + (Vec3Int)user.Transform.Forward;
            // Uses the user's grid when this object has none.
            var grid = this.Grid ?? user.Grid;
            if (grid.IsInRange(cellInFront))
            {
                if (grid.HasWaterAt(cellInFront))
                {
                    foreach (var param in InWaterUseParams)
                    {
                        param.Apply();
                    }
                }
                else
                {
                    foreach (var param in OffWaterUseParams)
                    {
                        param.Apply();
                    }
                }
            }
        }

        if (GridObject.IsOnGrid)
        {
            Animator.TrySetInteger(Anim_GridYPosition, GridObject.Position.Y);
        }

        Animator.TrySetInteger(Anim_Variant, GridObject.VariantId);
    }
}
