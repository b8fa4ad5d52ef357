/*
 * A level-editor tool that places one chosen character on a clicked tile. OnEnable picks which
 * character to place, and OnInteract places it on the next click. After a successful placement the
 * tool clears its choice, switches the editor to Select and selects the new character.
 */
using System;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

[Serializable]
public class CharacterTool : LevelEditorTool
{
    public override LevelEditorTools ToolType => LevelEditorTools.Character;
    public int? CharacterIdToPlace { get; set; }
    public override RaycastTypes RaycastType => RaycastTypes.Tile;

    /// <summary>
    /// Only a click with a character chosen and a tile targeted goes ahead; any other gesture, or a
    /// missing target, returns false and leaves the choice in place so a later click can still
    /// place it.
    /// </summary>
    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        if (CharacterIdToPlace is null)
        {
            return false;
        }

        if (gesture != GridPointerInteraction.Gestures.Click)
        {
            return false;
        }

        if (!Target.HasValue)
        {
            return false;
        }

        Vec2Int cell = Target.Value.Cell;
        if (Level.LevelType == LevelTypes.QuestIsland)
        {
            // On quest islands the character is first passed to
            // LevelManager.RemoveAgentFromIsland, then added to this level.
            LevelManager.RemoveAgentFromIsland(CharacterIdToPlace.Value);
        }

        CharacterBehaviour newCharacter = Level.Controller.TryAddCharacterToGridAndLevel(CharacterIdToPlace.Value, cell.ToSurfaceTransform(Grid), true);
        if (newCharacter == null)
        {
            return false;
        }

        // Clearing the id and handing over to Select stops a second click from placing the same
        // character again.
        CharacterIdToPlace = null;
        LevelEditor.SetTool(LevelEditorTools.Select);
        LevelEditor.GridSelection.Select(newCharacter);
        return true;
    }
    public override void OnDisable()
    {
        CharacterIdToPlace = null;
    }

    /// <summary>
    /// When no character was chosen beforehand, this takes the first unlocked character in
    /// PrefabLibrary order that is neither on this grid nor has an island location.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        if (Level == null)
        {
            LevelEditor.SetTool(LevelEditorTools.Select);
            return;
        }

        if (CharacterIdToPlace is null)
        {
            foreach (CharacterAsset character in PrefabLibrary.Instance.Characters)
            {
                if (!CommonSaveData.IsCharacterUnlocked(character.Id))
                {
                    continue;
                }

                BrivoRo.Animo.Objects.Character.CharacterObject existingCharacter = Level.Grid.GetCharacter(character.Id);
                if (existingCharacter != null)
                {
                    continue;
                }

                (string world, int? island) location = LevelManager.GetAgentLocation(character.Id);
                if (location.island.HasValue)
                {
                    continue;
                }

                CharacterIdToPlace = character.Id;
                break;
            }
        }

        // If no character qualifies, the tool gives control straight back to Select.
        if (CharacterIdToPlace is null)
        {
            LevelEditor.SetTool(LevelEditorTools.Select);
        }
    }
}
