/*
 * Defines a placeable item type: display data, interactions, the main prefab, and variants whose
 * list index is their stored id. OnValidate keeps that list consistent in the editor. It clears
 * variant prefabs of a different simulation type, keeps the main prefab's variant at index 0, and
 * rewrites each id from its position. At run time, SpawnItemBehaviour instantiates the prefab of a
 * grid object's variant and binds the two.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/Item Asset", fileName = "ItemAsset")]
public class ItemAsset : ScriptableObject {
    public string DisplayName;

    [TextArea]
    public string Description;
    public Sprite Icon;

    [HelpBox("When Filling in the Name, you can use {Source} and {Target} to refer to the target and source", HelpBoxMessageType.Info)]
    public List<InteractionInfo> Actions = new();

    [HelpBox("Be very careful when deleting items or re-organizing this list. The id of a variant is stored as a position on this list.", HelpBoxMessageType.Info)]
    public List<ItemVariant> Variants = new();

    public GridObjectBehaviour Prefab;

    public RuntimeAnimatorController HeldCharacterAnimator;
    public RuntimeAnimatorController HeldCharacterAutonimoAnimator;

    /// <summary>
    /// Both properties read the main prefab, so they need Prefab to be set.
    /// </summary>
    public TypeIds ObjectType => ObjectRegistry.ToTypeId(Prefab.SimulationType);
    public Type SimulationType => Prefab.SimulationType;

    /// <summary>
    /// The item counts as unlockable if at least one variant is shown in the library.
    /// </summary>
    public bool CanBeUnlocked => Variants.Exists(it => it.IsShownInLibrary);
    public bool IsUnlocked => CommonSaveData.IsItemUnlocked(ObjectType);

    private void OnValidate() {
        if (Prefab && string.IsNullOrWhiteSpace(DisplayName)) {
            DisplayName = Prefab.name;   
        }

        foreach (var variant in Variants) {
            // A mismatched variant is cleared rather than removed, so the later indexes and the
            // ids built from them stay where they are.
            if (variant.Prefab && variant.Prefab.SimulationType != SimulationType) {
                Debug.LogError("Bad Variant. It uses a different ItemBehaviour than the main prefab");
                variant.Prefab = null;
            }
        }
        
        if (Prefab == null) return;
        
        // Keeps the main prefab's variant at index 0. If it is missing, it is created from the
        // item's icon and name; if it sits later, it is moved to the front, shifting the earlier
        // entries up: [A,B,M] becomes [M,A,B].
        var masterVariantIndex = Variants.FindIndex(it => it.Prefab == Prefab);

        if (masterVariantIndex == -1) {
            Variants.Insert(0, new ItemVariant {
                Icon = Icon, Name = DisplayName, Prefab = Prefab
            });
        }
        else if (masterVariantIndex > 0) {
            var master = Variants[masterVariantIndex];
            Variants.RemoveAt(masterVariantIndex);
            Variants.Insert(0, master);
        }

        // Ids are rebuilt from list positions on every validation, so reordering the list changes
        // the ids.
        for (int i = 0; i < Variants.Count; i++) {
            Variants[i].Id = new ItemVariantId {
                Item = ObjectType,
                VariantIndex = i
            };
        }
    }

    public ItemVariantId GetVariantId() {
        return CommonSaveData.GetTitularItemVariant(ObjectType);
    }

    /// <summary>
    /// Builds an id for any index without checking its range.
    /// </summary>
    public ItemVariantId GetVariantId(int variantId) {
        return new ItemVariantId() {
            Item = ObjectType,
            VariantIndex = variantId
        };
    }

    /// <summary>
    /// Out-of-range indexes log a warning and fall back to variant 0, so a stale id still spawns
    /// the main prefab.
    /// </summary>
    public ItemVariant GetVariant(int variantId = 0) {
        if (variantId < 0 || variantId >= Variants.Count) {
            Debug.LogWarning($"Missing Variant {variantId}", this);
            return Variants[0];
        }

        return Variants[variantId];
    }

    public (string name, Sprite icon) GetInfo() => (DisplayName, Icon);

    public GridObjectBehaviour SpawnItemBehaviour(GridObject item) {
        var behaviour = Instantiate(GetVariant(item.VariantId).Prefab);
        behaviour.GridObject = item;
        return behaviour;
    }
}

[System.Serializable]
public class ItemVariant {
    [ReadOnly]public ItemVariantId Id;
    public string Name;
    public Sprite Icon;
    public GridObjectBehaviour Prefab;

    [TextArea]
    public string Description;
    public Dialogue UnlockDialogue;
    public bool UsableInDemo = false;

    [Tooltip("Can this item be placed by the user in build.")]
    public bool IsShownInLibrary = true;
    /// <summary>
    /// The variant's prefab builds the grid object for this variant on the given grid.
    /// </summary>
    public GridObject CreateSimulationInstance(VoxelGrid grid) => Prefab.CreateSimulationInstance(this, grid);
}
