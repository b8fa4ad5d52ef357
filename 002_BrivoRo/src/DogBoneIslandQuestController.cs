/*
 * Runs extra quest-island logic for a dog and a trash can. If TrashCharacter is already unlocked,
 * Initialize removes the trash can and AfterStep does nothing more. Otherwise, once the pet-dog
 * quest is completed and no longer in progress, each step makes the dog move toward the trash can,
 * or the character if the can is gone, barking and, the first time, pulling the camera to it. When
 * the dog is next to the can, the can is replaced by the character in husk mode, ready to be
 * unlocked.
 */
using BrivoRo.Animo.Objects.DestructibleProp;

public class DogBoneIslandQuestController : QuestIslandController
{
    public GridObjectReference<DestructiblePropObject> TrashCan;
    public CharacterAsset TrashCharacter;
    public PetDogQuest InterruptedQuest;
    /// <summary>
    /// Set the first time the camera is focused on the dog, so the focus happens only once per
    /// controller.
    /// </summary>
    public bool HasTargetedDog;
    [UnityEngine.Range(0f, 1f)]
    public float DogZoom;

    public override void Initialize(IslandController controller, System.Collections.Generic.List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        if (CommonSaveData.IsCharacterUnlocked(TrashCharacter.Id))
        {
            controller.Level.Controller.TryRemoveObjectFromGridAndLevel(TrashCan.InstanceId, true, false);
        }
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);
        if (CommonSaveData.IsCharacterUnlocked(TrashCharacter.Id))
        {
            return;
        }

        if (!InterruptedQuest.HasBeenCompleted)
        {
            return;
        }

        if (GetQuestBehaviour(InterruptedQuest.QuestId)?.State == QuestStates.InProgress)
        {
            return;
        }

        // A missing behaviour, or one that is not a PetDogQuestBehaviour, leaves dog null and ends
        // the step.
        PetDogQuestBehaviour petDogQuestBehaviour = GetQuestBehaviour(InterruptedQuest.QuestId) as PetDogQuestBehaviour;
        BrivoRo.Animo.Objects.Dog.DogObject dog = petDogQuestBehaviour?.ActualDog;
        if (dog == null || dog.WasDestroyedOrTransformed)
        {
            return;
        }

        DestructiblePropObject trashCan = TrashCan.GetObject(level.Grid);
        BrivoRo.Animo.Objects.Character.CharacterObject targetCharacter = level.Grid.GetCharacter(TrashCharacter.Id);
        // The trash can takes priority; the character is the target only once the can is no longer
        // on the grid.
        BrivoRo.Animo.GridObject target = trashCan ?? (BrivoRo.Animo.GridObject)targetCharacter;
        if (target == null)
        {
            return;
        }

        dog.ForceMove(target.Cell, false);
        DogObjectBehaviour dogLevelObjectBehaviour = level.Controller.GetObjectBehaviour(dog) as DogObjectBehaviour;
        if (dogLevelObjectBehaviour != null)
        {
            dogLevelObjectBehaviour.ForceNextBark = true;

            if (!HasTargetedDog && LevelEditor.Instance != null)
            {
                HasTargetedDog = true;
                dogLevelObjectBehaviour.ForceNextBark = true;
                LevelEditor.Instance.CameraController.Focus(dogLevelObjectBehaviour, DogZoom);
            }
        }

        if (trashCan != null)
        {
            // A squared distance of 1 means orthogonally adjacent, for example dog (3,4) and can
            // (3,5); diagonal neighbours give 2 and do not count.
            if (dog.Cell.DistanceSqrTo(trashCan.Cell) == 1)
            {
                level.Controller.RemoveObjectFromGridAndLevel(trashCan, true, false);

                // The character takes the can's exact transform, so it appears where the can
                // stood.
                CharacterBehaviour huskCharacter = level.Controller.TryAddCharacterToGridAndLevel(TrashCharacter.Id, trashCan.Transform, false);
                if (huskCharacter == null)
                {
                    return;
                }

                huskCharacter.IsInHuskMode = true;
                huskCharacter.CanBeUnlocked = true;
            }
        }
    }
}
