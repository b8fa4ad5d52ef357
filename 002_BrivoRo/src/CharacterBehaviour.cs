/*
 * Drives one character in the level view, linking the simulated CharacterObject, its
 * CharacterAnimation, the AnimoAgent that chooses actions and any quest the character joined. In
 * BeforeStep a pending defeat becomes husk mode, CheckActionOverrides may force a Wait, and only
 * then does a non-autonimo agent prepare its step. AfterStep advances the animation and, on a
 * training cloud, emits reward particles. Quest callbacks only queue a special wait that the next
 * BeforeStep consumes. Update ends defeats once the animation time has passed, and marks perceived
 * cells for the vision shader when this character is selected in the level editor.
 */
using System;
using FMODUnity;
using Febucci.UI;
using TMPro;
using Training;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using SystemRandom = System.Random;
using Constants = BrivoRo.Animo.Constants;

public class CharacterBehaviour : ActorBehaviour
{
    [FormerlySerializedAs("ThoughtBubble")]
    public bool WillOverrideActionToPreventDeath;
    public float DefeatAnimDuration = 2.83f;
    /// <summary>
    /// Set by the first BeforeStep after Defeat and not cleared in this class; while true,
    /// CheckActionOverrides forces Wait every step.
    /// </summary>
    public bool IsInHuskMode;

    public bool CanBeUnlocked;

    public override Type SimulationType => typeof(CharacterObject);
    public override Transform ItemAnchor => Animation.ItemAnchor;
    public override bool ReadyToSwapHeldItem => Animation.CanDrop;
    public CharacterObject Character => (CharacterObject)GridObject;
    public AgentData AgentData => AnimoAgent?.AgentData;
    public AnimoAgent AnimoAgent { get; private set; }
    public override ActorAnimation ActorAnimation => Animation;
    public bool IsHelpless => Character.IsInDeepWater;
    /// <summary>
    /// Sleep is possible only for non-autonimo characters on a level whose type is unset,
    /// QuestIsland or MainIsland, and never while the manager's current level is a training cloud.
    /// </summary>
    public bool CanFallAsleep => !IsAutonimo && (this.Level?.LevelType is null or LevelTypes.QuestIsland or LevelTypes.MainIsland) && LevelManager.Instance.Level?.LevelType != LevelTypes.TrainingCloud;
    /// <summary>
    /// Asleep means sleep is allowed and the level manager reports a non-null second location item
    /// for this character id.
    /// </summary>
    public bool IsAsleep => CanFallAsleep && LevelManager.Instance.GetAgentLocation(Character.CharacterId).Item2 != null;
    public bool IsAutonimo => Character?.ForceHeuristicBehaviour ?? false;
    public CharacterAnimation Animation;
    public RewardParticleHandler ParticleHandler;
    /// <summary>
    /// The quest this character is in, with the int the quest marker returned on placement; null
    /// when the character is in no quest.
    /// </summary>
    public (QuestBehaviour, int)? CurrentQuest;

    /// <summary>
    /// One-shot wait request set by quest callbacks or a cinematic; CheckActionOverrides moves it
    /// into LastSpecialWait and clears it, so it lasts one step.
    /// </summary>
    private SpecialWaits? _nextSpecialWait;
    public SpecialWaits? LastSpecialWait;

    /// <summary>
    /// Set by Defeat and consumed by the next BeforeStep, so a defeat starts at a step boundary.
    /// </summary>
    public bool PendingDefeat;
    private float? _defeatTime;

    public bool DestroyOnDefeat;
    public override Transform DragAnchor => Animation.transform;
    public bool IsInDefeat => _defeatTime.HasValue;
    public bool IsEligibleForQuest => !IsAsleep && !IsAutonimo && !IsInDefeat;
    public int LastStepFrame { get; private set; } = 0;


    public override void BeforeStep()
    {
        base.BeforeStep();
        // The pending defeat is converted before the action overrides run, so the husk-mode Wait
        // already applies to this step.
        if (PendingDefeat)
        {
            PendingDefeat = false;
            IsInHuskMode = true;
            _defeatTime = Time.time;
        }
        CheckActionOverrides();
        // OnAddedToLevel does not create an AnimoAgent for autonimo characters, so the agent call
        // is skipped for them.
        if(IsAutonimo)
        {
            return;
        }
        AnimoAgent.BeforeStep();
    }

    /// <summary>
    /// Runs every Update: once DefeatAnimDuration seconds have passed since the defeat began, it
    /// destroys the character object if DestroyOnDefeat is set and clears the defeat time. A defeat
    /// starting at Time.time 10.0 with the default 2.83 ends in the first Update at or after 12.83.
    /// </summary>
    void UpdateDefeat()
    {
        if(_defeatTime == null)
        {
            return;
        }
        if(_defeatTime + DefeatAnimDuration > Time.time)
        {
            return;
        }
        if(DestroyOnDefeat)
        {
            Character.DestroyImmediate();
        }
        _defeatTime = null;
    }

    public override void AfterStep()
    {
        base.AfterStep();
        LastStepFrame = Time.frameCount;
        Animation.AfterStep(this);
        if (AnimoAgent == null)
        {
            return;
        }

        // Reward particles are shown only on a training cloud level; elsewhere the step ends after
        // the animation update.
        if (this.Level == null || this.Level.LevelType != LevelTypes.TrainingCloud)
        {
            return;
        }

        // Each reward index i is passed as the particle row, and a reward that fired several times
        // this step emits that many particles; null entries are skipped.
        for (var i = 0; i < AnimoAgent.RewardEvaluator.Rewards.Count; ++i)
        {
            var reward = AnimoAgent.RewardEvaluator.Rewards[i];
            if (reward != null)
            {
                var executionCount = AnimoAgent.RewardEvaluator.GetExecutionCount(i);
                for (int executionRunIndex = 0; executionRunIndex < executionCount; executionRunIndex++)
                {

                    ParticleHandler.Emit(reward.RewardAmount, i);
                }
            }
        }


    }
    
    /// <summary>
    /// Meant for autonimo characters; any other character is logged as an error but still defeated.
    /// Only PendingDefeat is set here, so husk mode starts at the next BeforeStep.
    /// </summary>
    public void Defeat()
    {
        if(!IsAutonimo)
        {
            Debug.LogError("Defeated non-autonimo");
        }
        PendingDefeat = true;
    }

    public override void OnAddedToLevel(bool isUserSource)
    {
        base.OnAddedToLevel(isUserSource);
        gameObject.SetActive(true);
        // Only a user placement of a character free for quests (awake, not autonimo, not in
        // defeat) asks the quest marker on its cell to take it, and the marker's answer becomes
        // CurrentQuest.
        if(isUserSource && IsEligibleForQuest)
        {
            var questMarker = Grid.GetObjectAt<QuestMarkerObject>(this.GridObject.Cell);
            var questMarkerBehaviour = this.Level.Controller.GetItemBehaviour(questMarker) as QuestMarkerBehaviour;
            if (questMarkerBehaviour != null)
            {
                CurrentQuest = questMarkerBehaviour.OnCharacterPlaced(this);
            }
        }

        if (IsAutonimo)
        {
            return;
        }
        // The agent is created once and kept across later additions; every addition subscribes its
        // reward evaluator to the new level's simulation runner, matched by the unsubscribe in
        // OnRemovedFromLevel.
        AnimoAgent ??= new AnimoAgent(Character);
        AnimoAgent.SubscribeEvaluatorToSimulationRunner(Level.SimulationRunner);
    }

    public override void OnRemovedFromLevel(Level level, bool isUserSource)
    {
        base.OnRemovedFromLevel(level, isUserSource);
        if (!IsAutonimo)
        {
            AnimoAgent.UnsubscribeEvaluatorFromSimulationRunner(level.SimulationRunner);
        }

        // Leaving the level counts as a pickup for the quest, which is told before CurrentQuest is
        // cleared.
        if (CurrentQuest != null)
        {
            CurrentQuest.Value.Item1.OnAnimoPickup(this, isUserSource);
            CurrentQuest = null;
        }
    }
    
    public override void OnPickedUp(Transform pickupTransform)
    {
        base.OnPickedUp(pickupTransform);
        if (Character.IsStunned)
        {
            Character.UnstunImmediate();
        }
    }

    public override void OnDroppedOff()
    {
        base.OnDroppedOff();
        Animation.ExitSMB(Animation.OffsetSMB);
    }

    public override void SetIsSelected(bool isSelected)
    {
    }

    /// <summary>
    /// A cinematic queues a CinematicWait only for a character that is not autonimo, asleep or in
    /// husk mode. Then the first match among special wait, character reset, quest waiting for a
    /// partner, sleep and husk mode sets Wait; otherwise the wall check may turn a Forward into a
    /// Wait.
    /// </summary>
    public void CheckActionOverrides()
    {
        if (!IsAutonimo && !IsAsleep && !IsInHuskMode)
        {
            if(Cinematic.IsInCinematic)
            {
                _nextSpecialWait = SpecialWaits.CinematicWait;
            }
        }

        LastSpecialWait = _nextSpecialWait;
        _nextSpecialWait = null;
        if(LastSpecialWait != null)
        {
            Character.NextAction = CharacterObject.Actions.Wait;
        }
        else if(CommonSaveData.IsCharacterResetting(Character.CharacterId))
        {
            Character.NextAction = CharacterObject.Actions.Wait;
        }
        else if(CurrentQuest != null && CurrentQuest.Value.Item1.State == QuestStates.WaitingForPartner)
        {
            Character.NextAction = CharacterObject.Actions.Wait;
        }
        else if (IsAsleep)
        {
            Character.NextAction = CharacterObject.Actions.Wait;
        }
        else if (IsInHuskMode)
        {
            Character.NextAction = CharacterObject.Actions.Wait;
        }
        else if(WillOverrideActionToPreventDeath)
        {
            if(Character.NextAction == CharacterObject.Actions.Forward)
            {
                // The target is the current cell plus the forward vector; a character at (3,4)
                // facing (0,1) checks (3,5).
                Vec2Int targetCell = Character.Cell + Character.Transform.Forward;
                var groundMaterial = Grid.GetGroundMaterialAt(targetCell);
                if (groundMaterial == Constants.GroundMaterials.Wall)
                {
                    Character.NextAction = CharacterObject.Actions.Wait;
                }
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        // Defeat handling and the agent update run before the early returns, so they happen for
        // characters that are not selected in the editor too.
        UpdateDefeat();
        AnimoAgent?.Update();
        
        if(this.Level == null || AnimoAgent == null)
        {
            return;
        }
        LevelEditor editor = LevelEditor.Instance;
        if(editor == null)
        {
            return;   
        }
        // Perception is drawn only for the character selected in the level editor, and not while
        // it is asleep or while the editor is unlocking an animo.
        if(editor.GridSelection.CurrentBehaviour as CharacterBehaviour != this || IsAsleep || editor.IsUnlockingAnimo)
        {
            return;
        }

        VisualizePerception();
    }

    /// <summary>
    /// Marks the world position of every compass and attention object in the sensor data, then
    /// every cell covered by the agent's grid sensors, including those wrapped in a
    /// FlattenedGridSensor.
    /// </summary>
    private void VisualizePerception()
    {
        var perceivedObjects = Character.GetOrGenerateSensorData().PerceivedCompassObjects;
        for(int i = 0; i < perceivedObjects.Count; i++)
        {
            GridObject obj  = perceivedObjects[i];
            GlobalVisionShader.SetPoint(Level.View.GridToWorldPosition(obj.Position, GroundCoordinateTypes.Raw));
        }

        var perceivedAttention = Character.GetOrGenerateSensorData().PerceivedAttentionObjects;
        for(int i = 0; i < perceivedAttention.Count; i++)
        {
            GridObject obj  = perceivedAttention[i];
            GlobalVisionShader.SetPoint(Level.View.GridToWorldPosition(obj.Position, GroundCoordinateTypes.Raw));
        }

        foreach(var sensor in AnimoAgent.Sensors)
        {
            if(sensor is BrivoRo.Animo.Learning.Sensors.Grid.GridSensor gridSensor)
            {
                VisualizeGridSensor(gridSensor);
            }
            else if(sensor is BrivoRo.Animo.Learning.Sensors.Grid.FlattenedGridSensor flattenedGridSensor)
            {
                var innerGridSensor = flattenedGridSensor.GridSensor;
                VisualizeGridSensor(innerGridSensor);
            }
        }
    }

    private void VisualizeGridSensor(BrivoRo.Animo.Learning.Sensors.Grid.GridSensor gridSensor)
    {
        // The center is half of each grid length by integer division: XLength 5 gives 2, so x 0..4
        // becomes local -2..2, while XLength 4 gives local -2..1. The character's transform turns
        // each local offset into an absolute cell.
        Vec3Int center = new(gridSensor.SensorSpec.GridShape.XLength / 2, 0, gridSensor.SensorSpec.GridShape.ZLength / 2);
        for (int x = 0; x < gridSensor.SensorSpec.GridShape.XLength; x++)
        {
            for (int z = 0; z < gridSensor.SensorSpec.GridShape.ZLength; z++)
            {
                Vec2Int localPosition = new Vec2Int(x - center.X, z - center.Z);
                Vec2Int absPosition = Character.Transform.GetAbsolutePosition(localPosition).XZ;
                GlobalVisionShader.SetPoint(Level.View.GridToWorldPosition(absPosition, GroundCoordinateTypes.Raw));
            }
        }
    }

    public void OnQuestStart()
    {
        _nextSpecialWait = SpecialWaits.QuestStart;
    }

    public void OnQuestFail()
    {
        _nextSpecialWait = SpecialWaits.QuestFailed;
        // Failing or completing a quest also drops CurrentQuest, so OnRemovedFromLevel no longer
        // reports a pickup to that quest.
        CurrentQuest = null;
    }

    public void OnQuestComplete()
    {
        _nextSpecialWait = SpecialWaits.QuestComplete;
        CurrentQuest = null;
    }

    public void RemoveFromQuest()
    {
        CurrentQuest = null;
    }

    public void SetAnimation(CharacterAnimation animation)
    {
        Animation = animation;
        animation.InitializeGrid(this);
    }
}
