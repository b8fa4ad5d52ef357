/*
 * Runs a grid simulation in fixed-length steps and keeps its scene view in line with it. Each
 * frame, Update adds elapsed time; while playing, each full StepDelay triggers TakeStep. TakeStep
 * calls the observer and controller hooks, simulates, then picks each character's next action.
 * SetGrid swaps the grid, clears all behaviours, destroys characters that are off the grid, resets
 * the step count and resyncs.
 */
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class Level : MonoBehaviour
{
    /// <summary>
    /// Starts as a default flat grid; SetGrid replaces it.
    /// </summary>
    public VoxelGrid Grid { get; private set; } =
        VoxelGrid.CreateFlat((5, 5), floorLine: 2);

    [Header("Level Components")] public GridView View;
    public LevelController Controller;
    public LevelObserver LevelObserver;

    [Header("State")]
    [ReadOnly] [SerializeField]
    private float StepTimer;

    public float StepDelay = 1;
    /// <summary>
    /// Holds -1 until the first step; Update increments it before TakeStep, so the first step runs
    /// with 0.
    /// </summary>
    public int StepCount = -1;
    public bool IsPlaying { get; private set; }
    
    /// <summary>
    /// The fraction of the current step that has elapsed, e.g. StepTimer 0.25 with StepDelay 1
    /// gives 0.25; while paused it stays at 1.
    /// </summary>
    public float TurnProgress => StepTimer / StepDelay;
    public SimulationRunner SimulationRunner => Grid.SimulationRunner;
    public bool IsOpen => gameObject.activeSelf;
    
    public PrefabLibrary PrefabLibrary => global::PrefabLibrary.Instance;
    public LevelTypes LevelType => LevelObserver.LevelType;

    public void Open(bool activate)
    {
        // The state only changes when the flag is true; otherwise the call does nothing.
        if (IsOpen) return;

        if (activate)
        {
            gameObject.SetActive(true);
        }
    }

    public void Close(bool deactivate)
    {
        if (!IsOpen) return;

        if (deactivate)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetGrid(VoxelGrid grid)
    {
        // Assigning the same grid again returns early, with no clear or reset.
        if (Grid == grid) return;

        Grid = grid;
        Controller.ClearObjects();
        // Off-grid characters are gathered first and destroyed afterwards, so grid.Characters is
        // not changed while it is being enumerated.
        using (var charactersToDelete = PooledList<CharacterObject>.Acquire())
        {
            foreach (var character in grid.Characters)
            {
                if (character.IsOnGrid) continue;
                charactersToDelete.List.Add(character);
            }

            foreach (var character in charactersToDelete.List)
            {
                character.DestroyImmediate();
            }
        }

        StepCount = -1;
        Controller.SynchronizeObjects();
        LevelObserver.OnReset(this);
    }

    public void Play()
    {
        if (IsPlaying) return;

        IsPlaying = true;
        // Restarting from zero means the first step comes a full StepDelay after Play.
        StepTimer = 0f;
    }

    public void Pause()
    {
        if (!IsPlaying) return;

        IsPlaying = false;
    }

    private void EvaluateNetworks()
    {
        var manager = AnimoSystem.ModelManager;

        if (manager == null)
        {
            Debug.Log("Waiting For Model Manager to initialize");
            return;
        }

        foreach (var characterBehaviour in Controller.Characters)
        {
            if (characterBehaviour.Character.ForceHeuristicBehaviour) continue;
            var agent = characterBehaviour.AnimoAgent;
            // When the agent is null, a null id is passed and the agent check below sends the
            // character to the random branch.
            var model = manager.GetAgentModel(agent?.Character.CharacterId);
            if (characterBehaviour.Character.ForceHeuristicBehaviour || model == null || agent == null)
            {
                // Characters without a model or agent get a random action from the Actions enum.
                characterBehaviour.Character.NextAction =
                    EnumUtils<CharacterObject.Actions>.Values
                        .Pick(); //First few AIs will be random since there isn't an appropriate Model available
                continue;
            }

            // Decide works on the agent, and the chosen action is then read back from
            // agent.CharacterAction.
            model.Decide(agent);
            characterBehaviour.Character.NextAction = agent.CharacterAction;
        }
    }

    private void Update()
    {
        StepTimer += Time.deltaTime;
        if (StepTimer >= StepDelay)
        {
            if (!IsPlaying)
            {
                // While paused, the timer is held at StepDelay so it doesn't keep growing and
                // TurnProgress reads 1.
                StepTimer = StepDelay;
            }
            else
            {
                // Subtracting keeps the overshoot: delay 1 and timer 1.1 leaves 0.1. At most one
                // step runs per frame, even if several delays have passed.
                StepTimer -= StepDelay;
                StepCount++;
                TakeStep();
            }
        }

        GlobalVisionShader.SetBounds(View.CellToWorldPosition(Vec2Int.Zero));
    }

    private void TakeStep()
    {
        // Order matters: the hooks run first, then the simulation, then the next actions are
        // chosen, so AfterStep sees both the results and the new actions.
        LevelObserver.BeforeStep(this);
        if (Controller) Controller.BeforeStep();

        SimulationRunner.Simulate();

        EvaluateNetworks();

        Controller.AfterStep();
        LevelObserver.AfterStep(this);
    }
}
