/*
 * Level-editor tool that places items from a ten-slot item bar onto the clicked tile and deletes
 * objects with the secondary button. The bar lives in CommonSaveData: Initialize resets a short
 * bar and empties locked slots, OnDisable writes it back, and ItemIndex picks the slot a primary
 * click places. Placement goes through HandleOverlaps, which may clear incompatible objects from
 * the cell before the level controller adds the item.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

using Cell = BrivoRo.Animo.Numerics.Vec2Int;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Tools;

[System.Serializable]
public class ItemTool : LevelEditorTool
{
    public const int ItemCount = 10;

    public override LevelEditorTools ToolType => LevelEditorTools.Item;
    public override RaycastTypes RaycastType => RaycastTypes.Tile;

    public int ItemIndex { get; set; }

    /// <summary>
    /// Null when the selected slot is empty, which makes a primary click do nothing.
    /// </summary>
    public ItemVariantId? ItemToPlace => ItemList[ItemIndex];

    public List<ItemVariantId?> ItemList => CommonSaveData.GetItemBarItems();

    public override void Update()
    {
        base.Update();
        ItemList.SetSize(ItemCount);
    }

    public override void Initialize(LevelEditor levelEditor)
    {
        base.Initialize(levelEditor);

        // A bar shorter than ItemCount is reset, not padded: slot 0 gets brick variant 0 and the
        // other nine slots are empty.
        if (ItemList.Count < ItemCount)
        {
            ItemList.Clear();
            ItemList.Add(new(TypeIds.Brick, 0));
            for (int i = 0; i < ItemCount - 1; i++)
            {
                ItemList.Add(null);
            }
        }
        // Any slot holding an item that is not unlocked is emptied before the bar is saved back.
        for (var i = 0; i < ItemList.Count; i++)
        {
            if (!CommonSaveData.IsItemUnlocked(ItemList[i]))
                ItemList[i] = null;
        }
        CommonSaveData.SetItemBarItems(ItemList, ItemCount);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        CommonSaveData.SetItemBarItems(ItemList, ItemCount);
    }

    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        if (gesture != GridPointerInteraction.Gestures.Click)
            return false;
        
        if (pointerIndex == GridPointerInteraction.MouseButtons.Primary && !raycast.DidHitUI)
            return OnLeftClick(ref raycast);
        
        if (pointerIndex == GridPointerInteraction.MouseButtons.Secondary && !raycast.DidHitUI)
            return OnRightClick(ref raycast);
        
        return false;
    }

    private bool OnLeftClick(ref GridRaycaster.Result raycast)
    {
        // An empty slot or a None item places nothing and reports the click as unhandled.
        if (!ItemToPlace.HasValue)
            return false;

        if (ItemToPlace.Value.Item == TypeIds.None) // no-op item
            return false;
        
        if (Target == null)
            return false;

        Cell cell = Target.Value.Cell;
        // Outside the Unity editor, a cell holding an obstacle cannot receive items.
        if (!Application.isEditor && Grid.GetObjectAt<ObstacleObject>(cell) != null)
            return false;

        TypeIds itemId = ItemToPlace.Value.Item;
        if (!HandleOverlaps(itemId, cell))
            return false;

        // The add result is discarded, so the click counts as handled once overlaps were resolved,
        // even if the add returns null.
        _ = Level.Controller.TryAddItemToGridAndLevel(ItemToPlace.Value, cell.ToSurfaceTransform(Grid), true) != null;

        return true;
    }

    private bool OnRightClick(ref GridRaycaster.Result raycast)
    {
        // Quest island levels allow deletion only in dev mode.
        if (Level.LevelType == LevelTypes.QuestIsland && !EditorPrefUtils.IsDevMode)
            return false;

        // An object hit directly by the ray is deleted first; otherwise the object the grid holds
        // at the target cell is looked up.
        if (raycast.HitObjectBehaviour != null)
        {
            LevelEditor.DeleteTarget(raycast.HitObjectBehaviour);
            return true;
        }

        if (Target == null)
            return false;

        var obj = Grid.GetObjectAt(Target.Value.Cell);
        var objectBehaviour = Level.Controller.GetObjectBehaviour(obj);
        if (objectBehaviour != null)
        {
            LevelEditor.DeleteTarget(objectBehaviour);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false only when placement is blocked and a character stands in the cell that the
    /// item may not overlap; otherwise objects the item cannot share the cell with are removed and
    /// true is returned.
    /// </summary>
    private bool HandleOverlaps(TypeIds itemId, Cell position)
    {
        if (!Grid.CanPlace(itemId, position))
        {
            bool overlapsWithCharacter = Grid.GetObjectAt<CharacterObject>(position) != null;
            if (overlapsWithCharacter && !Grid.CanOverlap(itemId, TypeIds.Character))
                return false;

            // Otherwise, remove any overlapping objects that cannot co-exist with the new object
            using var overlappers = Grid.GetObjectsAt(position).GetPooledCopy();
            foreach (var overlapper in overlappers.List)
            {
                if (!Grid.CanOverlap(overlapper.TypeId, itemId))
                    Grid.RemoveFromGridImmediate(overlapper); // we don't want to clear cached states etc.
            }
        }

        return true;
    }

    public void SetItemAtCurrentSlot(ItemVariantId itemVariantId)
    {
        // A real item also becomes the remembered variant for its type; a None item is only stored
        // in the slot.
        if (itemVariantId.Item != TypeIds.None)
            CommonSaveData.SetTitularItemVariant(itemVariantId.Item, itemVariantId.VariantIndex);

        ItemList[ItemIndex] = itemVariantId;
    }
}
