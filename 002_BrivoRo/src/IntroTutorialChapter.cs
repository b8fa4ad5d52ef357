/*
 * Plays the opening sequence. A float-in timeline runs until the placement marker, the hidden
 * intro character is moved to the husk, and the player drags it onto a highlighted cell while the
 * timeline stays paused. A soliloquy timeline then runs, and its markers release Imogen's forced
 * state and reveal the character. Dialogue follows, then a wait for the character to fall into
 * deep water and be dragged back out. WaitForTutorialTimelineActionAsync turns a timeline marker
 * notification into an awaitable wait by subscribing a local handler.
 */
using System;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class IntroTutorialChapter : TutorialChapter
{
    [DrawScriptField, Header("Float In")]
    [SerializeField] private AnimoTimelineReceiver FloatInTimeline;
    [SerializeField] private Transform FloatInAnimoHusk;
    [SerializeField] private GameObject DragAnimoReminder;
    
    [Header("Imogen Soliloquy")]
    [SerializeField] private AnimoTimelineReceiver SoliloquyTimeline;
    [SerializeField] private Imogen Imogen;
    [SerializeField] private Transform SoliloquyAnimoHusk;
    
    [Header("Wait for falling in water")]
    [SerializeField] private Dialogue NoticesMovementDialogue;
    [SerializeField] private Dialogue FallInWaterDialogue;
    
    public async Task PlayAsync(CharacterBehaviour introChar)
    {
        // Setup the intro animo
        Imogen.ForceState0 = true;
        introChar.gameObject.SetActive(false);
        introChar.IsInHuskMode = true;
        introChar.CanBeUnlocked = false;

        // Trigger the float-in animation and wait for them to be out of the way
        FloatInTimeline.gameObject.SetActive(true);
        FloatInTimeline.TimelineDirector.Play();
        await WaitForTutorialTimelineActionAsync(FloatInTimeline, AnimoTimelineActions.Tutorial_WaitForAnimoPlacement);
        
        // Move Animo in the husk
        var introPosition = IslandLevel.View.WorldToGridPosition(FloatInAnimoHusk.position);
        introChar.Character.TryMoveImmediate(introPosition.XZ);
        introChar.gameObject.SetActive(true);

        // Wait for  Imogen's soliloquy to wind down
        var soliloquyPosition = IslandLevel.View.WorldToGridPosition(SoliloquyAnimoHusk.position + Vector3.up * 0.5f);
        if (DragAnimoReminder)
        {
            DragAnimoReminder.SetActive(true);
        }
        var worldSoliloquyPosition = IslandLevel.View.GridToWorldPosition(soliloquyPosition, GroundCoordinateTypes.Raw);
        Tutorial.PositionHighlight.transform.position = worldSoliloquyPosition;
        
        // Wait for the whole Animo body to be on-grid, and the head to line-up
        // Need to wait for a frame for the drag action to set-up
        await Task.Yield();
        await Task.Yield();
        // Heights are zeroed, so only the X and Z cells must match. The highlight shows only while
        // the character is off the grid, meaning it is being dragged. The float-in timeline is
        // paused on every pass.
        while (!introChar.Character.IsOnGrid
               || introChar.Character.Position.WithY(0) != soliloquyPosition.WithY(0))
        {
            Tutorial.PositionHighlight.SetActive(!introChar.Character.IsOnGrid);
            FloatInTimeline.TimelineDirector.Pause();
            await YieldAndLogPhase("HighlightAndWaitForCharacterPositionAsync");
        }
        
        Tutorial.PositionHighlight.SetActive(false);
        if (DragAnimoReminder)
        {
            DragAnimoReminder.SetActive(false);
        }
        // The character is hidden again for the soliloquy.
        introChar.gameObject.SetActive(false);
        FloatInTimeline.gameObject.SetActive(false);
        
        // Play the soliloquy timeline around Imogen
        SoliloquyTimeline.gameObject.SetActive(true);
        SoliloquyTimeline.TimelineDirector.Play();

        await WaitForTutorialTimelineActionAsync(SoliloquyTimeline, AnimoTimelineActions.Tutorial_DisableImogenStateForce);
        Imogen.ForceState0 = false;
        await WaitForTutorialTimelineActionAsync(SoliloquyTimeline, AnimoTimelineActions.Tutorial_ActivateAnimo);
        introChar.gameObject.SetActive(true);
        introChar.IsInHuskMode = false;
        await WaitForTutorialTimelineActionAsync(SoliloquyTimeline, AnimoTimelineActions.DeactivateTimeline);

        await TriggerAndWaitForDialogueEndAsync(NoticesMovementDialogue);
        await WaitForFallInWaterAsync(introChar);
    }

    /// <summary>
    /// The first loop ends either when the character is in deep water, which logs analytics and
    /// triggers dialogue, or when it leaves the grid, which triggers neither. The second loop then
    /// waits until no dialogue is running and the character is back on the grid and out of deep
    /// water.
    /// </summary>
    public async Task WaitForFallInWaterAsync(CharacterBehaviour introChar)
    {
        // Wait for Animo to fall in the water
        while (true)
        {
            if (introChar.Character.IsInDeepWater)
            {
                Analytics.FellInWater(introChar.Character.CharacterId);
                DialogueManager.TriggerDialogue(FallInWaterDialogue, false);
                break;
            }

            if (!introChar.Character.IsOnGrid)
            {
                break;
            }

            await YieldAndLogPhase("WaitForFallInWater");
        }

        // Wait for the player to drag them out 
        while (DialogueManager.IsTalking
               || !introChar.Character.IsOnGrid
               || introChar.Character.IsInDeepWater)
        {
            await YieldAndLogPhase("WaitForOutOfWater");
        }
    }
    
    /// <summary>
    /// Returns at once if the director is inactive, so a disabled timeline never blocks. The local
    /// handler sets didHit only for a marker carrying the requested action. If the skip cheat is
    /// active, the timeline object is deactivated instead. The handler is unsubscribed on both
    /// exits.
    /// </summary>
    private async Task WaitForTutorialTimelineActionAsync(AnimoTimelineReceiver receiver, AnimoTimelineActions action)
    {
        var director = receiver.TimelineDirector;
        if (!director.gameObject.activeInHierarchy)
        {
            return;
        }
         
        var didHit = false;
        void OnTimelineNotified(Playable origin, INotification notification, object context)
        {
            if (notification is AnimoMarker marker && marker.Action == action)
            {
                didHit = true;
            }
        }

        receiver.TimelineNotified += OnTimelineNotified;

        while (!didHit)
        {
            if (CheatCodes.SkippedTimeline)
            {
                director.gameObject.SetActive(false);
                break;
            }
            await YieldAndLogPhase("WaitForTimelineAction");
        }

        receiver.TimelineNotified -= OnTimelineNotified;
    }
}
