/*
 * Central asset registry, loaded from Resources as a singleton, that maps ids to characters,
 * husks, items, actions, islands, cosmetics and reward UI entries, and spawns the scene behaviours
 * for grid objects. Id lookups go through dictionaries built lazily from the serialized lists on
 * first call, while island, cosmetic and reward lookups scan lists and return the first match.
 * Reward and target queries return (text, sprite) pairs drawn from RewardUISettings, item assets
 * or character assets. Spawning resolves a character's asset, then its husk, and parents an
 * instantiated husk under a fresh CharacterPrefab instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using TypeIds = BrivoRo.Animo.Constants.TypeIds;

[CreateAssetMenu(menuName = "Animo/Prefab Library")]
public class PrefabLibrary : ScriptableObject
{
    private static PrefabLibrary _Instance;
    /// <summary>
    /// Loads the asset named "PrefabLibrary" from a Resources folder on first access and caches it.
    /// Unity's null check on a destroyed object makes a later access load it again.
    /// </summary>
    public static PrefabLibrary Instance
    {
        get
        {
            if (!_Instance)
            {
                return _Instance = Resources.Load<PrefabLibrary>("PrefabLibrary");
            }

            return _Instance;
        }
    }
    
    [Header("Prefab Infos")]
    
    public CharacterBehaviour CharacterPrefab;

    public List<CharacterAsset> Characters;
    public List<CharacterAnimation> HuskPrefabs;
    public List<ItemAsset> Items;
    public List<IslandAsset> QuestIslands;
    public List<ActionInfo> ActionInfos;
    public List<CosmeticSlot> CosmeticSlotPrefabs;

    public List<Cinematic> Cinematics;
    
    public WiggleOptions WiggleOptions;
    
    [Header("Affinity info")]
    [FormerlySerializedAs("EmptyAffinitySprite")]
    public Sprite EmptyCharacterAffinitySprite;
    [FormerlySerializedAs("EmptyAffinitySprite")]
    public Sprite EmptyItemAffinitySprite;

    [Header("UI Options")] 
    public Sprite AnyAnimoIcon;
    public RewardUISettings RewardUIOptions;
    
    [EditModeOnly]
    public Vector3Int CloudLevelSize;

    public VariantUnlockRedirection[] VariantUnlockRedirections = new VariantUnlockRedirection[0];

    [Header("Cloud Settings"), EditModeOnly]
    public int CloudCount = 4;
    
    [Header("Islands")]
    public IslandAsset TutorialIsland;
    public CharacterAsset IntroCharacter;
    public IslandAsset MainIsland;
    public QuestBubble QuestBubblePrefab;
    
    [Header("Settings")]
    public bool ForceTraining = false;

    [Header("Story States")]
    
    [HelpBox("Each Previous condition needs to be met for the next one to be met", HelpBoxMessageType.Info)]
    public List<StoryState> StoryStates = new List<StoryState>();
    
    [Header("SFX")]
    public EventReference PickupItemSfx;
    public EventReference RaiseBlockSfx;
    public EventReference LowerBlockSfx;
	
    public int TrainingSceneIndex = 3;

    public AnimationCurve RaiseFloorLerpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve RaiseObjectLerpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve LowerFloorLerpCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    public AnimationCurve LowerObjectLerpCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    public float FloorLerpDuration = 0.5f;

    [Header("Discovery and unlocking")]
    public float DiscoveryTimeSecs = 30f;
    public Dialogue[] DiscoveryDialogues = new Dialogue[0];
    [Range(0, 1)] 
    public float DiscoveryZoom;
    [Range(0, 1)] 
    public float UnlockZoom;
	
    /// <summary>
    /// Each cache stays null until its getter first runs, then is built once and never rebuilt, so
    /// edits to Items, Characters, HuskPrefabs or ActionInfos after the first lookup are not seen.
    /// ToDictionary throws if two entries share a key.
    /// </summary>
    private Dictionary<TypeIds, ItemAsset> _itemPrefabInfoById = null;
    private Dictionary<int, CharacterAsset> _characterPrefabInfoById = null;
    private Dictionary<int, CharacterAnimation> _characterHusksById = null;
    private Dictionary<CharacterObject.Actions, ActionInfo> _actionInfoById = null;
    
    /// <summary>
    /// A null id returns null without building the cache. An id absent from Items also returns
    /// null, since TryGetValue leaves the out value at its default.
    /// </summary>
    public ItemAsset GetItemAsset(TypeIds? itemId)
    {
        if (itemId == null)
        {
            return null;
        }

        if (_itemPrefabInfoById == null)
        {
            _itemPrefabInfoById = Items.ToDictionary(info => info.ObjectType);
        }

        _itemPrefabInfoById.TryGetValue(itemId.Value, out var item);
        return item;
    }

    /// <summary>
    /// Resolves the item from the Item part, then asks that asset for the variant at VariantIndex.
    /// Returns null if the id is null or the item is unknown.
    /// </summary>
    public ItemVariant GetItemVariant(ItemVariantId? itemVariantId)
    {
        if (!itemVariantId.HasValue)
        {
            return null;
        }
        
        return GetItemAsset(itemVariantId.Value.Item)?.GetVariant(itemVariantId.Value.VariantIndex);
    }
    
    /// <summary>
    /// Null and 0 both count as no character and return null before the cache is built, so an asset
    /// with Id 0 is never returned.
    /// </summary>
    public CharacterAsset GetCharacterAsset(int? characterId)
    {
        if (characterId == null || characterId == 0)
        {
            return null;
        }

        if (_characterPrefabInfoById == null)
        {
            _characterPrefabInfoById = Characters.ToDictionary(info => info.Id);
        }

        _characterPrefabInfoById.TryGetValue(characterId.Value, out var characterAsset);
        return characterAsset;
    }

    /// <summary>
    /// A null or 0 id logs an error and falls back to the first husk in the list, unlike the other
    /// getters. An unknown non-zero id returns null. For example, huskId 0 yields HuskPrefabs[0],
    /// while huskId 99 with no matching entry yields null.
    /// </summary>
    public CharacterAnimation GetHuskPrefab(int? huskId)
    {
        if (huskId == null || huskId == 0)
        {
            Debug.LogError($"Failed to find character with huskId: {huskId}");
            return HuskPrefabs[0];
        }
        
        if (_characterHusksById == null)
        {
            _characterHusksById = HuskPrefabs.ToDictionary(info => info.HuskId);
        }

        _characterHusksById.TryGetValue(huskId.Value, out var characterPrefab);
	    return characterPrefab;
    }

    public ActionInfo GetActionInfo(CharacterObject.Actions action)
    {
	    if (_actionInfoById == null)
	    {
		    _actionInfoById = ActionInfos.ToDictionary(info => info.Id);
	    }

	    _actionInfoById.TryGetValue(action, out var actionInfo);
	    return actionInfo;
    }

    /// <summary>
    /// Maps indices 0 to 3 to cloud level names. Any other index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetCloudLevelId(int i)
    {
	    switch (i)
	    {
		    case 0: return "Cloud_0";
		    case 1: return "Cloud_1";
		    case 2: return "Cloud_2";
		    case 3: return "Cloud_3";
		    default: throw new ArgumentOutOfRangeException();
	    }
    }

    /// <summary>
    /// Searches only QuestIslands, not TutorialIsland or MainIsland, and returns the first island
    /// whose SaveId matches.
    /// </summary>
    public IslandAsset GetIsland(string islandId)
    {
	    foreach (var island in QuestIslands)
	    {
		    if (island.SaveId == islandId)
		    {
			    return island;
		    }
	    }

	    return null;
    }

    public CosmeticSlot GetCosmeticSlot(CosmeticSlotIds slotId)
    {
	    foreach (var prefab in CosmeticSlotPrefabs)
	    {
		    if (prefab.SlotId == slotId)
		    {
			    return prefab;
		    }
	    }

	    return null;
    }

    /// <summary>
    /// Picks an interaction list based on where the reward category comes from, then returns the
    /// entry whose Id equals the reward's RewardId.
    /// </summary>
    public InteractionInfo GetInteractionInfo(RewardCategory source, Reward reward)
    {
	    List<InteractionInfo> interactions;

	    // With no associated object, the intrinsic category is matched by CategoryId. Character
	    // uses the shared character interactions, and any other type uses that item asset's
	    // Actions. A missing category or item leaves the list null, and the method returns null.
	    switch (source.AssociatedObject)
	    {
		    case null:
			    interactions = RewardUIOptions.IntrinsicCategories
				    .Find(it => it.CategoryId == source.CategoryId)?.Interactions;
			    break;
		    case TypeIds.Character:
			    interactions = RewardUIOptions.CharacterInteractions?.Interactions;
			    break;
		    default:
			    interactions = GetItemAsset(source.AssociatedObject)?.Actions;
			    break;
	    }
	    
	    if (interactions == null)
	    {
		    return null;
	    }
	    
	    foreach (var interaction in interactions)
	    {
		    if (interaction.Id == reward.RewardId)
		    {
			    return interaction;
		    }
	    }

	    return null;
    }

    /// <summary>
    /// A null target returns null. Object-type and character targets resolve through item and
    /// character assets, and every other target type falls through to the custom target categories.
    /// </summary>
    public (string, Sprite)? GetTargetInfo(RewardTarget? target)
    {
        switch (target?.Type)
        {
            case null:
                return null;
            case RewardTargetTypes.ObjectType:
                return GetItemAsset(target.Value.ObjectTypeTarget).GetInfo();
            case RewardTargetTypes.Characters:
                switch (target.Value.CharacterTarget)
                {
                    // The sign of CharacterTarget selects the source: below zero is the autonimo
                    // target, 0 is any animo, and a positive value is a character id. For example,
                    // 7 shows the asset with Id 7.
                    case < 0:
                        return RewardUIOptions.AutonimoRewardTarget.GetInfo();
                    case 0:
                        return RewardUIOptions.AnyAnimoRewardTarget.GetInfo();
                    default:
                        return GetCharacterAsset(target.Value.CharacterTarget).GetInfo();
                }
        }

	    // Finds the first category for the target type, then the first entry whose Id equals the
	    // target's Id. Returns null when either is missing.
	    var category = RewardUIOptions.GetTargetInfoCategory(target.Value.Type);
	    if (category == null)
	    {
		    return null;
	    }
		
	    foreach (var info in category.Infos)
	    {
		    if (info.Id == target.Value.Id)
		    {
			    return info.GetInfo();
		    }
	    }

	    return null;
    }
    
    /// <summary>
    /// Walks every cosmetic of every slot in list order and returns the first with a matching id.
    /// </summary>
    public CharacterCosmetic GetCosmetic(string cosmeticId)
    {
	    foreach (var slot in CosmeticSlotPrefabs)
	    {
		    foreach (var cosmetic in slot.Cosmetics)
		    {
			    if (cosmetic.CosmeticId == cosmeticId)
			    {
				    return cosmetic;
			    }
		    }
	    }

	    return null;
    }
    
    /// <summary>
    /// Uses the same three-way split as GetInteractionInfo: intrinsic categories by CategoryId, the
    /// shared character entry, or the item asset.
    /// </summary>
    public (string, Sprite)? GetRewardCategoryInfo(RewardCategory rewardCategory)
    {
	    if (rewardCategory == null)
	    {
		    return null;
	    }

	    switch (rewardCategory.AssociatedObject)
	    {
		    case null:
			    return RewardUIOptions.IntrinsicCategories.Find(
				    it => it.CategoryId == rewardCategory.CategoryId)?.GetInfo();
		    case TypeIds.Character:
			    return RewardUIOptions.CharacterInteractions.GetInfo();
		    default:
			    var itemObjectType = rewardCategory.AssociatedObject;
			    return GetItemAsset(itemObjectType).GetInfo();
	    }
    }

    /// <summary>
    /// Builds a fresh CharacterObject from the asset's husk id before spawning. The asset is
    /// dereferenced here, so the id must name a known character.
    /// </summary>
    public CharacterBehaviour SpawnCharacterBehaviour(int characterId)
    {
        var characterAsset = GetCharacterAsset(characterId);

        var characterObject = new CharacterObject(characterId, characterAsset.HuskId);
        return SpawnCharacterBehaviour(characterObject);
    }
    
    public CharacterBehaviour SpawnCharacterBehaviour(CharacterObject character)
    {
        var characterAsset = GetCharacterAsset(character.CharacterId);

        // Only positive ids must resolve to an asset. Ids of 0 or below spawn without one and take
        // their husk from the object's VariantId.
        if (character.CharacterId > 0 && characterAsset == null)
        {
            throw new Exception($"Could not find character with {character.CharacterId}");
        }
        
        // With an asset, the husk comes from its HuskId. Otherwise VariantId is used, and a
        // VariantId of 0 falls back to the first husk with an error logged.
        var husk = Instance.GetHuskPrefab(characterAsset ? characterAsset.HuskId : character.VariantId);
        
        // The grid object is assigned before SetAnimation receives the husk, which is instantiated
        // as a child of the new character's transform.
        var characterBehaviour = Instantiate(CharacterPrefab);    
        characterBehaviour.GridObject = character;
        characterBehaviour.SetAnimation(Instantiate(husk, characterBehaviour.transform));
        
        return characterBehaviour;
    }

    /// <summary>
    /// Characters go through SpawnCharacterBehaviour. Every other object must have an item asset
    /// for its TypeId, or this throws, and the item asset does the spawning.
    /// </summary>
    public GridObjectBehaviour SpawnObjectBehaviour(GridObject gridObject)
    {
		if (gridObject is CharacterObject characterObject)
		{
			return SpawnCharacterBehaviour(characterObject);
		}
		    
		var itemPrefab = GetItemAsset(gridObject.TypeId);
		if (itemPrefab == null)
		{
			throw new Exception($"Could not find item with {gridObject.TypeId}");
		}
        
		return itemPrefab.SpawnItemBehaviour(gridObject);
    }
    
    /// <summary>
    /// Returns null when the id is null, 0 or unknown; otherwise returns the asset's husk id.
    /// </summary>
    public int? GetCharacterHuskId(int? characterId)
    {
        var characterAsset = GetCharacterAsset(characterId);
        return characterAsset != null ? characterAsset.HuskId : null;
    }
}
