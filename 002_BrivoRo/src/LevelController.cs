/*
 * Keeps a scene behaviour for each object on the level's grid. SynchronizeObjects runs every
 * frame: it spawns behaviours for grid objects that have none and unregisters behaviours whose
 * objects have left the grid. Unregistered behaviours stay in a per-step map until the next
 * BeforeStep, so lookups can still find them. Placement methods check CanPlace, spawn a behaviour,
 * place its object on the grid, and register it only if the object survived. Removal methods take
 * the object off the grid, or destroy it, before unregistering the behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Registered behaviours, keyed by their grid object.
    /// </summary>
    private readonly Dictionary<GridObject, GridObjectBehaviour> _objectBehaviours
        = new Dictionary<GridObject, GridObjectBehaviour>();
    
    /// <summary>
    /// Behaviours unregistered by SynchronizeObjects since the last BeforeStep; lookups reach them
    /// only when includeObjectsDeletedThisStep is true.
    /// </summary>
    private readonly Dictionary<GridObject, GridObjectBehaviour> _deletedThisStep
        = new Dictionary<GridObject, GridObjectBehaviour>();

    public Level Level;

    public Transform ItemParent;
    public Transform CharacterParent;

    private PrefabLibrary PrefabLibrary => Level.PrefabLibrary;
    private VoxelGrid Grid => Level.Grid;
    private GridView GridView => Level.View;

    public Dictionary<GridObject, GridObjectBehaviour>.ValueCollection ObjectBehaviours => _objectBehaviours.Values;
    /// <summary>
    /// Filtered by type again on each enumeration.
    /// </summary>
    public IEnumerable<CharacterBehaviour> Characters => ObjectBehaviours.OfType<CharacterBehaviour>();
    
    public void BeforeStep()
    {
        foreach (var objectBehaviour in ObjectBehaviours)
        {
            objectBehaviour.BeforeStep();
        }

        // This runs after the behaviours' own BeforeStep, so they can still see objects removed
        // since the last step.
        _deletedThisStep.Clear();
    }

    public void AfterStep()
    {
        foreach (var objectBehaviour in ObjectBehaviours)
        {
            objectBehaviour.AfterStep();
        }
    }

    public void Update()
    {
        SynchronizeObjects();
    }

    public void SynchronizeObjects()
    {
        // The pooled lists are released when the method exits.
        using var objectBehavioursToRemove = PooledList<GridObjectBehaviour>.Acquire();
        using var objectsWithoutBehaviours = PooledList<GridObject>.Acquire();
        using var removableBehaviours = PooledList<GridObjectBehaviour>.Acquire();

        foreach (var pair in _objectBehaviours)
        {
            var editor = LevelEditor.Instance;
            // An object taking part in a level-editor drag keeps its behaviour even while it is
            // off the grid.
            var isDragged = editor != null && editor.Dragger.IsInvolvedInDrag(pair.Value.GridObject);
            if (!Grid.Contains(pair.Key) && !isDragged)
            {
                objectBehavioursToRemove.List.Add(pair.Value);
            }
        }

        foreach (var gridObject in Grid.Objects)
        {
            if (!_objectBehaviours.ContainsKey(gridObject))
            {
                objectsWithoutBehaviours.List.Add(gridObject);
            }
        }

        foreach (var gridObject in objectsWithoutBehaviours.List)
        {
            GridObjectBehaviour obj;
            switch (gridObject)
            {
                case CharacterObject character:
                    obj = PrefabLibrary.SpawnCharacterBehaviour(character);
                    break;
                // Matches any non-null object that is not a character.
                case var _ when gridObject is object:
                    obj = PrefabLibrary.SpawnObjectBehaviour(gridObject);
                    break;
                default:
                    throw new NotSupportedException($"GridObject Type ({gridObject.GetType()})Unsupported");
            }

            // Spawns made here are not treated as user-sourced.
            AddObjectToLevel(obj, false);
        }

        foreach(var behaviour in objectBehavioursToRemove.List)
        {
            // This only unregisters, unparents and notifies; the behaviour's GameObject is not
            // destroyed here.
            RemoveObjectFromLevel(behaviour, false);
            _deletedThisStep.Add(behaviour.GridObject, behaviour);
        }
        
    }

    public GridObjectBehaviour GetObjectBehaviour(GridObject gridObject, bool includeObjectsDeletedThisStep = false)
    {
        return GetObjectBehaviour<GridObjectBehaviour>(gridObject, includeObjectsDeletedThisStep);
    }

    public T GetObjectBehaviour<T>(GridObject gridObject, bool includeObjectsDeletedThisStep = false) where T : GridObjectBehaviour
    {
        // A null object gives null.
        if (gridObject == null)
            return null;

        if (_objectBehaviours.TryGetValue(gridObject, out var result))
            return (T)result;
        
        // The per-step deleted map is checked only on request; otherwise an unregistered object
        // gives null.
        return includeObjectsDeletedThisStep 
               && _deletedThisStep.TryGetValue(gridObject, out result) 
                   ? (T)result 
                   : null;
    }

    public CharacterBehaviour GetCharacterBehaviour(CharacterObject character, bool includeObjectsDeletedThisStep = false)
    {
        return GetObjectBehaviour(character, includeObjectsDeletedThisStep) as CharacterBehaviour;
    }
    
    public GridObjectBehaviour GetItemBehaviour(GridObject item, bool includeObjectsDeletedThisStep = false)
    {
        return GetObjectBehaviour(item, includeObjectsDeletedThisStep);
    }

    public CharacterBehaviour GetCharacterBehaviour(int? characterId)
    {
        // Lookup by id reads only registered behaviours, never the deleted-this-step map.
        var character = Grid.GetCharacter(characterId);
        if (character == null)
            return null;

        if (!_objectBehaviours.TryGetValue(character, out GridObjectBehaviour result))
            return null;

        return result as CharacterBehaviour;
    }

    public GridObjectBehaviour GetObjectBehaviour(TypeIds typeLabel, bool includeObjectsDeletedThisStep = false)
    {
        var gridObject = Grid.FindObject(it => it.TypeId == typeLabel);
        return GetObjectBehaviour(gridObject, includeObjectsDeletedThisStep);
    }

    public void ClearObjects()
    {
        foreach (var obj in _objectBehaviours.Values)
        {
            // Unity's Destroy is deferred to the end of the frame; OnRemovedFromLevel is not
            // called here.
            Destroy(obj.gameObject);
        }
        _objectBehaviours.Clear();
    }
    
    public GridObjectBehaviour GetObjectBehaviour(Guid id, bool includeObjectsDeletedThisStep = false)
    {
        var gridObject = Grid.GetObjectById(id);
        return GetObjectBehaviour(gridObject, includeObjectsDeletedThisStep);
    }
    public CharacterBehaviour TryAddCharacterToGridAndLevel(int characterId, GridTransform targetPos, bool isUserSource)
	{
		// Placement is checked before spawning, so no behaviour is made for a blocked cell.
		if (!Grid.CanPlace(TypeIds.Character, targetPos.Cell)) return null;
		var character = global::PrefabLibrary.Instance.SpawnCharacterBehaviour(characterId);
		if (isUserSource)
		{
			// The spawn animation plays only for user-placed characters.
			character.Animation.TriggerSpawn();
		}
		return PlaceSpawned(character,targetPos,isUserSource);
	}

	public GridObjectBehaviour TryAddItemToGridAndLevel(GridObject gridObject, GridTransform targetPos, bool isUserSource)
	{
		if (!Grid.CanPlace(gridObject, targetPos.Cell)) return null;
		var item = global::PrefabLibrary.Instance.SpawnObjectBehaviour(gridObject);
		if (item == null)
		{
			AnimoLogger.LogWarning($"Could not create GridObject behaviour for {gridObject}");
			return null;
		}
		return PlaceSpawned(item,targetPos,isUserSource);
	}

	public GridObjectBehaviour TryAddItemToGridAndLevel(ItemVariantId itemId, GridTransform targetPos, bool isUserSource)
	{
		if (!Grid.CanPlace(itemId.Item, targetPos.Cell)) return null;

		// An unknown variant gives null through the null-conditional, and the method returns null.
		var gridObject = global::PrefabLibrary.Instance.GetItemVariant(itemId)?.CreateSimulationInstance(Level.Grid);
		if (gridObject == null) return null;

		var item = global::PrefabLibrary.Instance.SpawnObjectBehaviour(gridObject);
		return PlaceSpawned(item,targetPos,isUserSource);
	}

	/// <summary>
	/// A newly spawned behaviour that is not placed, or whose object is destroyed or transformed
	/// on placement, is destroyed, and null is returned.
	/// </summary>
	private T PlaceSpawned<T>(T behaviour, GridTransform targetPos, bool isUserSource) where T : GridObjectBehaviour
	{
		var result = TryAddObjectToGridAndLevel(behaviour,targetPos,isUserSource);
		if (result.PlacementSuccessful && !result.CreationFailed)
			return behaviour;
		Destroy(behaviour.gameObject);
		return null;
	}

	public (bool PlacementSuccessful, bool CreationFailed) TryAddObjectToGridAndLevel(GridObjectBehaviour behaviour, GridTransform targetPos, bool isUserSource)
	{
		// Precondition: the object is on no grid and has not been destroyed or transformed;
		// otherwise this throws.
		if(behaviour.GridObject.Grid != null)
		{
			throw new Exception("Object already on Grid.");
		}
		if(behaviour.GridObject.WasDestroyedOrTransformed)
		{
			throw new Exception("Attempting to add a destroyed object to grid");
		}
		var placementSuccessful = Level.Grid.PlaceOnImmediate(behaviour.GridObject,targetPos);
		// Placing can destroy or transform the object. In that case the behaviour is not
		// registered, (true, true) is returned, and PlaceSpawned destroys it.
		var creationFailed = behaviour.GridObject.WasDestroyedOrTransformed;

		if (!placementSuccessful)
		{
			if(creationFailed)
			{
				// A failed placement must leave the object intact; a destroyed object here is
				// treated as an error.
				throw new Exception("Failure to place an object should not destroy it");
			}
			return (false,false);
		}
		else
		{
			if(!creationFailed)
			{
				AddObjectToLevel(behaviour, isUserSource);
				return (true,false);
			}
			else
			{
				return (true,true);
			}

		}
	}

	public void AddObjectToLevel(GridObjectBehaviour behaviour, bool isUserSource)
	{
		// The object must already be on this level's grid. Dictionary.Add throws if the object is
		// already registered.
		if(behaviour.GridObject.Grid != Level.Grid)
		{
			throw new Exception("Object needs to be added to grid first");
		}
		_objectBehaviours.Add(behaviour.GridObject, behaviour);
		behaviour.Level = Level;
		// Characters and items are placed under separate scene parents.
		behaviour.transform.parent = behaviour is CharacterBehaviour? CharacterParent : ItemParent;
		
		behaviour.OnAddedToLevel(isUserSource);
	}

	public void RemoveObjectFromLevel(GridObjectBehaviour behaviour,bool isUserSource)
	{
		// Unregistered behaviours are ignored, so repeated removal does nothing.
		if (!_objectBehaviours.Remove(behaviour.GridObject)) return;
		// The level is kept before clearing, so OnRemovedFromLevel still gets the level the
		// behaviour left.
		var oldLevel = Level;
		behaviour.Level = null;
		behaviour.transform.parent = null;
		behaviour.OnRemovedFromLevel(oldLevel, isUserSource);
		
	}

    public void RemoveObjectFromGridAndLevel(GridObjectBehaviour behaviour, bool shouldDestroy,bool isUserSource)
	{
		if (shouldDestroy)
		{
			behaviour.GridObject.DestroyImmediate();
		}
		else
		{
			Level.Grid.RemoveFromGridImmediate(behaviour.GridObject);
		}
		// The behaviour's GameObject is left alive; only its registration is removed.
		RemoveObjectFromLevel(behaviour,isUserSource);
	}

		public void RemoveObjectFromGridAndLevel(GridObject obj, bool shouldDestroy, bool isUserSource)
	{
		if (shouldDestroy)
		{
			obj.DestroyImmediate();
		}
		else
		{
			Level.Grid.RemoveFromGridImmediate(obj);
		}

		// The lookup works after the grid removal because the behaviour stays registered until
		// RemoveObjectFromLevel.
		var gridObjectBehaviour = GetObjectBehaviour(obj);
		if (gridObjectBehaviour != null)
		{
			RemoveObjectFromLevel(gridObjectBehaviour, isUserSource);
		}
	}

	public bool TryRemoveObjectFromGridAndLevel(Guid guid, bool shouldDestroy, bool isUserSource)
	{
		// Found through the grid by id, so the object must still be findable there and have a
		// registered behaviour.
		var gridObjectBehaviour = GetObjectBehaviour(guid);
		if (gridObjectBehaviour == null)
			return false;
		
		if (shouldDestroy)
		{
			gridObjectBehaviour.GridObject.DestroyImmediate();
		}
		else
		{
			Level.Grid.RemoveFromGridImmediate(gridObjectBehaviour.GridObject);
		}

		RemoveObjectFromLevel(gridObjectBehaviour, isUserSource);
		return true;
	}
	  
	  public void TrySetFloorHeight(Vec2Int positionXZ, int? newFloorHeight)
	  {
		  using var intentsHandle = PooledList<Intent>.Acquire(out var intents);
		  using var invertedHandle = PooledList<Intent>.Acquire(out var inverted);
		  // Intents the grid produces go into a pooled list that is released when the method
		  // exits.
		  Grid.TrySetFloorHeightAt(positionXZ, newFloorHeight, intents);
	  }
}
