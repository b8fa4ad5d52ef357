/*
 * Connects input actions to a character: Initialize creates the Controls, restricts them to the
 * BindingGroup scheme and registers this object for PlayerCharacter callbacks, and OnSetActive
 * enables or disables them.
 */
using System;
using System.Linq;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public partial class PlayerCharacterController : MonoBehaviour, Controls.IPlayerCharacterActions
{
    [SerializeField]
    private string BindingGroup;

    private CharacterBehaviour _characterBehaviour;

    public CharacterObject Character => _characterBehaviour.Character;

    private Controls _controls;


    public void Initialize(CharacterBehaviour characterBehaviour)
    {
        _characterBehaviour = characterBehaviour;
        _controls = new Controls();

        // If no control scheme has this binding group, no mask or callbacks are set, so input
        // never reaches the character.
        if (_controls.controlSchemes.Any(scheme => scheme.bindingGroup == BindingGroup))
        {
            _controls.bindingMask = InputBinding.MaskByGroup(BindingGroup);

            _controls.PlayerCharacter.SetCallbacks(this);
        }
    }

    /// <summary>
    /// Needs Initialize to have run first, since it uses the Controls created there.
    /// </summary>
    public void OnSetActive(bool active)
    {
        if (active)
        {
            _controls.Enable();
        }
        else
        {
            _controls.Disable();
        }
    }
}
