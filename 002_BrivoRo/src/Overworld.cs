/*
 * Hosts a single island level as a LevelObserver. LoadIsland saves and closes the current island,
 * builds the level from a copy of the saved grid and attaches the island's environment controller.
 * Open and Close start and save that level. On animation-preview islands, the per-step hooks feed
 * scripted actions to characters, dogs and snowpals, and the grid restarts after the test
 * duration.
 */
using System;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Object = UnityEngine.Object;

public class Overworld : LevelObserver {
    // Level must be before IslandController
    public Level Level;

    public IslandController IslandController;
    public bool IsOpen;

    public IslandAsset CurrentIslandAsset;

    /// <summary>
    /// Only the three listed island types are mapped. Any other type makes the switch expression
    /// throw.
    /// </summary>
    public override LevelTypes LevelType =>
        CurrentIslandAsset switch {
            { IslandType: IslandTypes.QuestIsland }       => LevelTypes.QuestIsland,
            { IslandType: IslandTypes.AnimationPreview }  => LevelTypes.AnimationPreview,
            { IslandType: IslandTypes.MainIsland }        => LevelTypes.MainIsland,
        };

    public void LoadIsland(IslandAsset islandAsset) {
        // The current island is closed, and so saved, before anything is replaced.
        Close();

        var forceOverwrite = true;
        if (islandAsset == PrefabLibrary.Instance.TutorialIsland) {
            forceOverwrite = true;
        }
        if (islandAsset == PrefabLibrary.Instance.MainIsland) {
            forceOverwrite = false;
        }

        // Only the main island keeps its saved level. Every other island keeps the value true,
        // so its level is rebuilt from the original grid.
        var levelData = islandAsset.GetOrCreateLevel(forceOverwrite);

        if (IslandController) {
            Destroy(IslandController.gameObject);
            IslandController = null; // just in case anything references this before we're done
        }

        CurrentIslandAsset = islandAsset;

        // The level works on a copy, so the stored LevelData stays unchanged until SaveLevel
        // writes the grid back.
        var savedGrid = levelData.SavedGrid.Copy();
        Level.SetGrid(savedGrid);

        // Remove characters which have already been unlocked
        if (islandAsset.IslandType == IslandTypes.QuestIsland &&
            islandAsset != PrefabLibrary.Instance.TutorialIsland) {
            // The characters are copied into a pooled list first, because destroying them removes
            // them from the grid being iterated.
            using var listOfCharacters = PooledList<CharacterObject>.Acquire();
            foreach (var character in Level.Grid.Characters) {
                listOfCharacters.List.Add(character);
            }

            foreach (var character in listOfCharacters.List) {
                var charId = character.CharacterId;
                var isUnlocked = CommonSaveData.IsCharacterUnlocked(charId);
                if (isUnlocked) {
                    character.DestroyImmediate(); // remove from island
                }
            }
        }

        if (islandAsset.SharedBlockMaterial) {
            Level.View.UpdateBlockMaterial(islandAsset.SharedBlockMaterial);
        }

        // The environment is parented to this object and keeps its local placement.
        IslandController = Instantiate(islandAsset.EnvironmentPrefab, transform, false);
        IslandController.Initialize(Level, islandAsset);
    }

    public void Open(bool startPaused = false) {
        // Level.Open and OnEnter run only on the first Open after a close. Play or pause is
        // applied on every call.
        if (!IsOpen) {
            if (IslandController == null) {
                throw new Exception("No Island Loaded");
            }

            Level.Open(true);
            IslandController.OnEnter(Level, CurrentIslandAsset);

            IsOpen = true;
        }

        if (!startPaused) {
            Play();
        } else {
            Pause();
        }
    }

    public void Close() {
        if (!IsOpen) {
            return;
        }

        // IsOpen is cleared first, and the island is paused and saved before its level closes.
        IsOpen = false;
        IslandController.OnExiting();

        Pause();

        SaveLevel();

        Level.Close(true);
    }

    private void SaveLevel() {
        var levelTable = AnimoSystem.Database.Levels;
        // A LevelData row is created when none exists yet. The live grid itself is stored, not a
        // copy.
        var levelData = levelTable.Get(CurrentIslandAsset.SaveId) ?? new LevelData {Id = CurrentIslandAsset.SaveId};
        levelData.SavedGrid = Level.Grid;
        levelTable.Update(levelData);
    }

    public void Play() {
        Level.Play();
    }

    public void Pause() {
        Level.Pause();
    }

    public override void BeforeStep(Level level) {
        if (CurrentIslandAsset.IslandType == IslandTypes.AnimationPreview) {
            var stepNum = level.StepCount;
            foreach (var test in CurrentIslandAsset.AnimationTest.AnimoTests) {
                var commands = test.Commands;
                // Characters receive the command for the current step, or Wait once their command
                // list runs out.
                var verb = commands.Count <= stepNum ? CharacterObject.Actions.Wait : commands[stepNum];

                var characterBehaviour = level.Controller.GetCharacterBehaviour(test.Id);
                if (characterBehaviour == null) {
                    continue;
                }

                var chara = characterBehaviour.Character;
                chara.NextAction = verb;
            }

            foreach (var test in CurrentIslandAsset.AnimationTest.DogTests) {
                var commands = test.Commands;

                // Past the end of a dog's list, a disabled entry is used, so no new overrides are
                // set.
                var behaviour = commands.Count > stepNum ? commands[stepNum] : new DogTestInstruction.DecisionPair
                    {
                        Enabled = false,
                    };

                var dog = level.Grid.GetObjectById<DogObject>(new Guid(test.Id));

                if (dog != null && behaviour.Enabled) {
                    dog.firstActionOverride = behaviour.First;
                    dog.secondActionOverride = behaviour.Second;
                }
            }

            foreach (var test in CurrentIslandAsset.AnimationTest.SnowpalTests) {
                var commands = test.Commands;

                var behaviour = commands.Count > stepNum ? commands[stepNum] : new SnowpalTestInstruction.Command{
                    Enabled = false,
                };

                var snowpal = level.Grid.GetObjectById<SnowPalObject>(new Guid(test.Id));

                if (snowpal != null && behaviour.Enabled) {
                    snowpal.ActionOverride = behaviour.Actions;
                }
            }
        }

        if (IslandController) {
            IslandController.BeforeStep();
        }
    }

    public override void AfterStep(Level level) {
        if (IslandController) {
            IslandController.AfterStep();
        }

        // Once the step count passes the test duration, the preview loops by restoring a copy of
        // the original grid.
        if (CurrentIslandAsset.IslandType == IslandTypes.AnimationPreview &&
            level.StepCount > CurrentIslandAsset.AnimationTest.Duration) {
            level.SetGrid(CurrentIslandAsset.OriginalGrid.Copy());
        }
    }

    public override void OnReset(Level level) { }
}
