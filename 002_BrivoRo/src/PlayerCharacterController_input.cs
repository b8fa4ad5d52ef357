/*
 * Turns input callbacks into one character action per step: each callback overwrites the pending
 * action, and BeforeStep hands it out and resets it to Wait, so only the latest input since the
 * last step counts.
 */
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class PlayerCharacterController
{
    private CharacterObject.Actions _action = CharacterObject.Actions.Wait;

    public CharacterObject.Actions BeforeStep()
    {
        CharacterObject.Actions action = _action;
        _action = CharacterObject.Actions.Wait;
        return action;
    }

    public void AfterStep()
    {
    }

    public void OnGrab(InputAction.CallbackContext context)
    {
        if (Character == null) return;
        // Only the Performed phase sets an action; other phases of the callback are ignored.
        if (context.phase != InputActionPhase.Performed) return;

        _action = CharacterObject.Actions.Grab;
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        if (Character == null) return;
        if (context.phase != InputActionPhase.Performed) return;

        Vector2 moveValue = context.ReadValue<Vector2>();
        Vector3 newIntention = new Vector3(moveValue.x, 0, moveValue.y);
        // Each axis is clamped to -1..1 and rounded; Mathf.RoundToInt rounds halves to even, so
        // 0.5 gives 0 and 0.7 gives 1. An axis that rounds to 0 leaves the pending action
        // unchanged.
        Vec2Int transformedIntention = new Vec2Int(
            Mathf.RoundToInt(Mathf.Clamp(newIntention.x, -1, 1)),
            Mathf.RoundToInt(Mathf.Clamp(newIntention.z, -1, 1)));

        switch (transformedIntention.X)
        {
            case -1:
                _action = CharacterObject.Actions.TurnLeft;
                break;
            case 1:
                _action = CharacterObject.Actions.TurnRight;
                break;
        }

        // The forward axis is checked second, so a diagonal such as (0.7, 0.7) ends as Forward
        // rather than TurnRight, and (-0.7, -0.7) ends as TurnAround.
        switch (transformedIntention.Z)
        {
            case -1:
                _action = CharacterObject.Actions.TurnAround;
                break;
            case 1:
                _action = CharacterObject.Actions.Forward;
                break;
        }
    }

    public void OnUseItem(InputAction.CallbackContext context)
    {
        if (Character == null) return;
        if (context.phase != InputActionPhase.Performed) return;

        _action = CharacterObject.Actions.Use;
    }
}
