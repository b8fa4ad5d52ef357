/*
 * Scriptable quest definitions. The asset name doubles as the quest id for save data, unlock
 * checks and attempt counts, and QuestOptions holds the display text, dialogues, cosmetic reward
 * and unlock condition. Each concrete QuestAsset<T> names the QuestBehaviour type that
 * CreateBehaviour adds to a new child GameObject, which is linked back to this asset.
 */
using System;
using BrivoRo.Animo.Objects.QuestMarker;
using JetBrains.Annotations;
using UnityEngine;

public abstract class QuestAsset<T> : QuestAsset where T : QuestBehaviour
{
    public override Type QuestBehaviourType => typeof(T);

}

public abstract class QuestAsset : ScriptableObject
{
    /// <summary>
    /// Renaming the asset changes the id, which separates it from the completion and attempt
    /// records saved under the old name.
    /// </summary>
    public string QuestId => name;
    
    public ObjectNameField Name;
    public QuestOptions Options = new();
    public bool ResetIslandOnRestart;
    
    public GridObjectReferenceList<QuestMarkerObject> QuestMarkers = new();

    [SerializeField, UsedImplicitly]
    Separator Separator;

    public bool IsUnlocked => Options.UnlockCondition.IsMet(QuestId);
    public bool HasBeenCompleted => CommonSaveData.HasQuestBeenCompleted(QuestId);
    public int Attempts => CommonSaveData.GetQuestAttempts(QuestId);

    public virtual void OnValidate()
    {
        // In the editor, an empty display name falls back to the asset name.
        if (string.IsNullOrEmpty(Options.DisplayName))
        {
            Options.DisplayName = QuestId;
        }
    }

    public QuestBehaviour CreateBehaviour(Transform parentTransform)
    {
        var go = new GameObject(QuestId)
        {
            transform =
            {
                parent = parentTransform
            }
        };
        // The cast succeeds because QuestAsset<T> limits T to QuestBehaviour.
        var behaviour = (QuestBehaviour) go.AddComponent(QuestBehaviourType);
        behaviour.QuestAsset = this;
        return behaviour;
    }

    public abstract Type QuestBehaviourType { get; }
}

[Serializable]
public class QuestOptions
{
    [Header("Info")] 
    public string DisplayName;
    [TextArea]
    public string Description;
    public Sprite QuestIcon;
    public int QuestNumber;
    public bool IsKeyQuest;

    [Space]
    [Header("Completion")] 
    public Dialogue OnAttemptDialogue;
    public Dialogue OnReattemptDialogue;
    public Dialogue CompletionDialogue;
    public CosmeticReference UnlockedCosmetic;
    public UnlockCondition UnlockCondition;
}
