/*
 * Runs the character panel each frame. It looks up the selected character's behaviour in the
 * loaded level and shows one of two right-side layouts. It shows only the sub-panel whose tab
 * matches the current tab. The cosmetics and progress tab buttons appear only when the UI state
 * enables them, and then the tab mapping is updated.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using Animator = UnityEngine.Animator;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterPanel : AnimoPanelElement
    {
        public TabMapping<CharacterPanelTabs> Tabs = new TabMapping<CharacterPanelTabs>();
        public CharacterPanelTabs CurrentTab
        {
            get => Tabs.CurrentValue;
            set => Tabs.CurrentValue = value;
        }
        public int Anim_IsStatusVisible;
        public NaturePanel NaturePanel;
        public CosmeticsPanel CosmeticsPanel;
        public AnimoProgressPanel ProgressPanel;

        public CharacterNameField NameField;

        public UnityEngine.GameObject AnimoRightSide;
        public UnityEngine.GameObject AutonimoRightSide;


        protected override void Awake()
        {
            base.Awake();
            Tabs.Awake();
        }

        private void OnTabClick(PanelTabButton tabButton)
        {
            Tabs.CurrentTab = tabButton;
        }

        protected override void Update()
        {
            base.Update();

            var charId = AnimoUI.SelectedCharacterId;
            var level = LevelManager.Level;
            var instance = level ? level.Controller.GetCharacterBehaviour(charId) : null;
            var isValid = instance != null;
            var character = isValid ? instance.Character : null;
            // Husk mode or a forced heuristic switches to the Autonimo layout. When no behaviour
            // is found, isSimple is false and the Animo layout shows.
            var isSimple = isValid && (instance.IsInHuskMode || character.ForceHeuristicBehaviour);

            // Either side object may be unassigned, so each is checked before use.
            if (AnimoRightSide)
                AnimoRightSide.SetActive(!isSimple);
            if (AutonimoRightSide)
                AutonimoRightSide.SetActive(isSimple);

            Animator.TrySetBool(Anim_IsStatusVisible, AnimoUI.StatusPanel.IsShowingPanel);

            NaturePanel.IsShowing = CurrentTab == NaturePanel.Tab;
            CosmeticsPanel.IsShowing = CurrentTab == CosmeticsPanel.Tab;
            ProgressPanel.IsShowing = CurrentTab == ProgressPanel.Tab;

            foreach (var (panelButton,tab) in Tabs.Mappings)
            {
                if (tab == CharacterPanelTabs.Cosmetics) panelButton.IsShowing = UIState.Instance.IsCosmeticsTabEnabled;
                if (tab == CharacterPanelTabs.Progress) panelButton.IsShowing = UIState.Instance.IsProgressTabEnabled;
            }
            Tabs.Update();
        }
    }

    /// <summary>
    /// Base for the sub-panels. CharacterPanel compares each one's Tab with CurrentTab to decide
    /// which one shows.
    /// </summary>
    public abstract class CharacterPanelTab : AnimoUIElement
    {
        public abstract CharacterPanelTabs Tab { get; }
    }
}
