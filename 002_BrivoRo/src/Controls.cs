/*
 * Builds an input action asset entirely in code, with one Keyboard&Mouse control scheme and two
 * action maps, LevelEditor and PlayerCharacter, and keeps each created action in a readonly field.
 * The LevelEditor and PlayerCharacter properties hand out small readonly structs that only hold a
 * reference back to this wrapper and read those fields, so every struct shares the same action
 * objects. Enable and Disable act on the whole asset, so both maps are switched on and off
 * together. The constructor adds no bindings to any action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions: the level editor's pointer and camera keys, and the keys that
/// drive a player-controlled character.
/// </summary>
public class Controls
{
    public InputActionAsset asset { get; }

    private readonly InputActionMap m_LevelEditor;
    private readonly InputAction m_LevelEditor_LeftClick;
    private readonly InputAction m_LevelEditor_RightClick;
    private readonly InputAction m_LevelEditor_LMBHold;
    private readonly InputAction m_LevelEditor_LeftDragButton;
    private readonly InputAction m_LevelEditor_RightDragButton;
    private readonly InputAction m_LevelEditor_PointerPosition;
    private readonly InputAction m_LevelEditor_Scroll;
    private readonly InputAction m_LevelEditor_WASD;
    private readonly InputAction m_LevelEditor_QE;
    private readonly InputAction m_LevelEditor_ZX;
    private readonly InputAction m_LevelEditor_Delete;
    private readonly InputAction m_LevelEditor_RotateCW;
    private readonly InputAction m_LevelEditor_RotateCCW;

    private readonly InputActionMap m_PlayerCharacter;
    private readonly InputAction m_PlayerCharacter_Move;
    private readonly InputAction m_PlayerCharacter_Grab;
    private readonly InputAction m_PlayerCharacter_UseItem;

    public Controls()
    {
        // The asset must exist before any map or scheme is added, since every field below is
        // created through it; CreateInstance makes it at runtime instead of loading it from the
        // project.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.AddControlScheme("Keyboard&Mouse");

        // These strings are the names the asset's maps and actions are found by, so renaming one
        // here changes what a lookup by name on the asset finds.
        m_LevelEditor = asset.AddActionMap("LevelEditor");
        m_LevelEditor_LeftClick = m_LevelEditor.AddAction("LeftClick");
        m_LevelEditor_RightClick = m_LevelEditor.AddAction("RightClick");
        m_LevelEditor_LMBHold = m_LevelEditor.AddAction("LMBHold");
        m_LevelEditor_LeftDragButton = m_LevelEditor.AddAction("LeftDragButton");
        m_LevelEditor_RightDragButton = m_LevelEditor.AddAction("RightDragButton");
        m_LevelEditor_PointerPosition = m_LevelEditor.AddAction("PointerPosition");
        m_LevelEditor_Scroll = m_LevelEditor.AddAction("Scroll");
        m_LevelEditor_WASD = m_LevelEditor.AddAction("WASD");
        m_LevelEditor_QE = m_LevelEditor.AddAction("QE");
        m_LevelEditor_ZX = m_LevelEditor.AddAction("ZX");
        m_LevelEditor_Delete = m_LevelEditor.AddAction("Delete");
        m_LevelEditor_RotateCW = m_LevelEditor.AddAction("RotateCW");
        m_LevelEditor_RotateCCW = m_LevelEditor.AddAction("RotateCCW");

        // A second map in the same asset: actions in both maps share the asset's binding mask and
        // are enabled together.
        m_PlayerCharacter = asset.AddActionMap("PlayerCharacter");
        m_PlayerCharacter_Move = m_PlayerCharacter.AddAction("Move");
        m_PlayerCharacter_Grab = m_PlayerCharacter.AddAction("Grab");
        m_PlayerCharacter_UseItem = m_PlayerCharacter.AddAction("UseItem");
    }

    /// <summary>
    /// Forwards to the asset, so a mask set here filters the bindings of every action in both maps;
    /// null removes the filter.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    /// <summary>
    /// Holds the single Keyboard&amp;Mouse scheme added in the constructor.
    /// </summary>
    public IReadOnlyList<InputControlScheme> controlSchemes => asset.controlSchemes;

    /// <summary>
    /// Actions only fire their started, performed and canceled events while enabled, so callbacks
    /// set through SetCallbacks stay silent until this is called.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    /// <summary>
    /// Each read builds a new struct, which costs only a copy of the wrapper reference; holding on
    /// to one is the same as reading the property again.
    /// </summary>
    public LevelEditorActions LevelEditor => new LevelEditorActions(this);

    public PlayerCharacterActions PlayerCharacter => new PlayerCharacterActions(this);

    public readonly struct LevelEditorActions
    {
        private readonly Controls m_Wrapper;

        public LevelEditorActions(Controls wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction LeftClick => m_Wrapper.m_LevelEditor_LeftClick;
        public InputAction RightClick => m_Wrapper.m_LevelEditor_RightClick;
        public InputAction LMBHold => m_Wrapper.m_LevelEditor_LMBHold;
        public InputAction LeftDragButton => m_Wrapper.m_LevelEditor_LeftDragButton;
        public InputAction RightDragButton => m_Wrapper.m_LevelEditor_RightDragButton;
        public InputAction PointerPosition => m_Wrapper.m_LevelEditor_PointerPosition;
        public InputAction Scroll => m_Wrapper.m_LevelEditor_Scroll;
        public InputAction WASD => m_Wrapper.m_LevelEditor_WASD;
        public InputAction QE => m_Wrapper.m_LevelEditor_QE;
        public InputAction ZX => m_Wrapper.m_LevelEditor_ZX;
        public InputAction Delete => m_Wrapper.m_LevelEditor_Delete;
        public InputAction RotateCW => m_Wrapper.m_LevelEditor_RotateCW;
        public InputAction RotateCCW => m_Wrapper.m_LevelEditor_RotateCCW;
    }

    public readonly struct PlayerCharacterActions
    {
        private readonly Controls m_Wrapper;

        public PlayerCharacterActions(Controls wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Move => m_Wrapper.m_PlayerCharacter_Move;
        public InputAction Grab => m_Wrapper.m_PlayerCharacter_Grab;
        public InputAction UseItem => m_Wrapper.m_PlayerCharacter_UseItem;

        /// <summary>
        /// Each action reports its start, performance and cancel to the matching method.
        /// </summary>
        public void SetCallbacks(IPlayerCharacterActions instance)
        {
            // Handlers are only ever added here, so calling SetCallbacks twice with the same
            // instance makes each phase reach it twice; one method gets all three phases, and
            // context.phase tells them apart.
            Move.started += instance.OnMove;
            Move.performed += instance.OnMove;
            Move.canceled += instance.OnMove;
            Grab.started += instance.OnGrab;
            Grab.performed += instance.OnGrab;
            Grab.canceled += instance.OnGrab;
            UseItem.started += instance.OnUseItem;
            UseItem.performed += instance.OnUseItem;
            UseItem.canceled += instance.OnUseItem;
        }
    }

    /// <summary>
    /// An implementer gets one method per player action, each called for that action's start,
    /// performance and cancel once registered through SetCallbacks.
    /// </summary>
    public interface IPlayerCharacterActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnGrab(InputAction.CallbackContext context);
        void OnUseItem(InputAction.CallbackContext context);
    }
}
