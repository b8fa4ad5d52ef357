/*
 * Runs one training cloud: it loads this cloud's LevelData from the database, or builds one with a
 * default circular grid, and on every PerformReset rebuilds the Level from a copy of the saved
 * grid, wiggling objects, characters and blocks when the level is playing. SaveLevel writes edits
 * back and refuses while the level plays. Play saves and asks the training manager for a session,
 * and Update keeps the level playing exactly while this cloud has a session, unless
 * PlayWithoutTraining bypassed that. A met end condition sets the Animator's reset flag.
 */
using System;
using System.Linq;
using Febucci.UI;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using UnityEngine;

public class CloudLevel : LevelObserver
{
    public int CloudIndex = 0;
    public string LevelId => PrefabLibrary.Instance.GetCloudLevelId(CloudIndex);
    public LevelData LevelData { get; private set; }
    public Animator Animator;
    [AnimatorParameter]
    public int Anim_ShouldReset;
    public Level Level;
    public VoxelGrid Grid => Level.Grid;
    public Transform CameraTarget;

    static TrainingSessionManager Trainer => TrainingSessionManager.Instance;
    public override LevelTypes LevelType => LevelTypes.TrainingCloud;
    /// <summary>
    /// While true, Update leaves the play state alone until the level stops, then clears the flag.
    /// </summary>
    public bool _isPlayingWithoutTraining = false;
    public bool HasEndConditionBeenMet;


    void Awake()
    {
        BrivoRo.Animo.Data.LevelData levelData = AnimoSystem.Database.Levels.Get(LevelId);
        if(levelData == null)
        {
            levelData = new BrivoRo.Animo.Data.LevelData();
            levelData.Id = LevelId;
            levelData.SavedGrid = MakeDefaultCloudGrid();
        }
        LevelData = levelData;
        // Level must already be assigned at this point, since the reset reads Level.IsPlaying and
        // sets its grid.
        PerformReset();
    }


    private static VoxelGrid MakeDefaultCloudGrid()
    {
        var sizeInUnits = PrefabLibrary.Instance.CloudLevelSize.ToAnimo();
        var sizeInTiles = sizeInUnits.XZ;
        // The radius is half of the larger tile side minus one; a 20 by 16 cloud gets 20 / 2 - 1 =
        // 9.
        int radius = Math.Max(sizeInTiles.X, sizeInTiles.Z) / 2 - 1;
        return VoxelGrid.CreateCircle(sizeInTiles, radius, 1);
    }

    public override void BeforeStep(Level level)
    {
    }

    public override void AfterStep(Level level)
    {
        // Once set, the flag stays true until OnReset or a later reset clears it, even if the
        // condition stops holding.
        if (LevelData?.EndConditions.IsMet(Grid, Level.StepCount) == true && Level.IsPlaying == true)
        {
            HasEndConditionBeenMet = true;
        }

        if (Animator)
        {
            Animator.TrySetBool(Anim_ShouldReset, HasEndConditionBeenMet);
        }
    }

    public override void OnReset(Level level)
    {
        HasEndConditionBeenMet = false;
    }

    public void TriggerReset()
    {
        HasEndConditionBeenMet = true;
    }

    public void PerformReset()
    {
        if (Animator)
        {
            Animator.TrySetBool(Anim_ShouldReset, false);
        }

        // Wiggles are applied only while playing, and to the copy handed to the level rather than
        // to LevelData.SavedGrid.
        VoxelGrid clonedGrid = LevelData.SavedGrid.Copy();
        if (Level.IsPlaying)
        {
            LevelData.ObjectWiggle.WiggleObjects(clonedGrid);
            LevelData.CharacterWiggle.WiggleCharacters(clonedGrid);
            LevelData.BlockWiggle.WiggleBlocks(clonedGrid);
        }

        Level.SetGrid(clonedGrid);
    }

    public void Open()
    {
        Level.Open(true);
    }

    public void Close()
    {
        // Saves only when stopped, because SaveLevel throws while the level is playing.
        if(!Level.IsPlaying)
        {
            SaveLevel();
        }
        Level.Close(true);
    }

    public void PlayWithoutTraining()
    {
        _isPlayingWithoutTraining = true;
        Level.Play();
    }

    public async void Play()
    {
        var session = Trainer.GetSessionOnCloud(CloudIndex);
        if(session != null && session.State != TrainingSession.States.Stopped)
        {
            throw new Exception("Cannot Start duplicate session on training cloud");
        }
        if(LevelEditor.Instance != null)
        {
            LevelEditor.Instance.SetTool(LevelEditorTools.Select);   
        }

        // The current grid is saved before the session is created from LevelData; SaveLevel throws
        // if the level is playing.
        SaveLevel();

        await Trainer.CreateSession(LevelData, CloudIndex);
    }

    public void Stop()
    {
        Trainer.GetSessionOnCloud(CloudIndex)?.Stop();
    }

    private void Update()
    {
        TrainingSession session = Trainer.GetSessionOnCloud(CloudIndex);
        if(_isPlayingWithoutTraining)
        {
            if(!Level.IsPlaying)
            {
                _isPlayingWithoutTraining = false;
            }
            return;
        }
        // Without a session a playing level is paused and reset; with a session a stopped level is
        // reset and played.
        if(session == null && Level.IsPlaying)
        {
            Level.Pause();
            PerformReset();
        }
        if(session != null && !Level.IsPlaying)
        {
            PerformReset();
            Level.Play();
        }
    }

    public void SaveLevel()
    {
        if(Level.IsPlaying)
        {
            throw new Exception("No saving while playing");
        }
        LevelData.SavedGrid = Level.Grid.Copy();
        AnimoSystem.Database.Levels.Update(LevelData);
    }
}
