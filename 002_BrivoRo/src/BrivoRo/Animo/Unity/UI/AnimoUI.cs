/*
 * Central UI controller, reached through a static Instance. Its Update recomputes each frame which
 * bars, panels, dialogue boxes and navigation buttons show, from the level manager's mode, UIState
 * flags and the current panel and bar. Panels and bars are coupled: ShowPanel selects the bar a
 * panel belongs to, and SetBar closes a panel whose bar no longer matches. Update also rebuilds
 * lists of item types, reward categories and unlocked characters and items from the loaded level.
 * It blocks the grid when a panel is open or when the hovered list that AnimoUIElement reports
 * into is non-empty.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using BrivoRo.Animo.Config;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoUI : MonoBehaviour, IPointerClickHandler
    {
        public LevelEditor LevelEditor;
        
        public UnityEngine.UI.Graphic BlockerGraphic;
        public AnimoPhotoBooth PhotoBooth;
        public Tooltip Tooltip;

        [Header("Fadeout")]
        public Animator FadeoutAnimator;
        [AnimatorParameter(nameof(FadeoutAnimator))]
        public int Anim_Fadeout;

        [Header("Panels")]
        public CharacterPanel CharacterPanel;
        public ItemPanel ItemPanel;
        public InfoPanel InfoPanel;
        public SettingsPanel SettingsPanel;
        public DialogueBox DialogueBox;
        public DialogueBox SecondaryDialogueBox;
        public AnimoTrainingPanel AgentSessionPanel;
        public SelectorPopUp SelectorPopUp;
        public TrainingSettingsBar TrainingSettingsBar;
        public ToolBar ToolBar;
        public StatusPanel StatusPanel;
        public CharacterUnlockPrompt UnlockPrompt;
        public CosmeticUnlockNotification CosmeticNotification;
        public DiscoverItemNotification DiscoverItemNotification;
        public GameObject DiscoveryModeReminder;
        public GameObject DemoModePopup;
        
        [Header("Bars")]
        public CharacterBar CharacterBar;
        public ItemBar ItemBar;

        [Header("Navigation Buttons")]
        public GoToCloudButton CloudButton;
        public GoToMapButton MapButton;
        public ReturnToIslandButton ReturnToIslandButton;
        public SettingsButton SettingsButton;
        public InfoPanelButton InfoPanelButton;

        /// <summary>
        /// Filled each Update from GetAccessSet calls on the grid objects; cleared every frame and
        /// left empty when no level is loaded.
        /// </summary>
        public List<TypeIds> AccessibleItemsInLevel { get; } = new List<TypeIds>();
        /// <summary>
        /// Type ids of the non-null objects on the grid, rebuilt every frame.
        /// </summary>
        public HashSet<TypeIds> CurrentItemsInLevel { get; } = new HashSet<TypeIds>();
        /// <summary>
        /// Categories that apply to the grid and pass UIState's CategoryFilter, rebuilt every
        /// frame.
        /// </summary>
        public List<RewardCategory> AvailableRewardSources { get; } = new List<RewardCategory>();

        /// <summary>
        /// Elements under the pointer, kept free of duplicates by OnElementHover; any entry here
        /// blocks grid interaction.
        /// </summary>
        public readonly List<AnimoUIElement> HoveredElements = new List<AnimoUIElement>();
        /// <summary>
        /// Unlike the lists above, these two are cleared only when a level exists, so with no level
        /// they keep the previous contents.
        /// </summary>
        public List<int> UnlockedCharacterVariants = new List<int>();
        public List<TypeIds> UnlockedItemIds = new List<TypeIds>();

        /// <summary>
        /// Set in Awake; if several instances wake, the last one wins.
        /// </summary>
        public static AnimoUI Instance { get; private set; }
        
        public int? SelectedGridCharacterId
        {
            get
            {
                // Null when nothing is selected on the grid or the selection is not a
                // CharacterObject.
                return (LevelEditor.GridSelection.CurrentGridObject as CharacterObject)?.CharacterId;
            }
        }
        
        public int? SelectedToolCharacterId
        {
            get
            {
                return (LevelEditor.CurrentTool as CharacterTool)?.CharacterIdToPlace;
            }
        }
        
        public int? SelectedCharacterId
        {
            get
            {
                // The grid selection takes precedence over the character tool; e.g. grid character
                // 3 while the tool places 5 gives 3.
                return SelectedGridCharacterId ?? SelectedToolCharacterId;
            }
        }

        public Bars CurrentBar;
        public Panels CurrentPanel;
        /// <summary>
        /// Panels.Award counts as open here even though GetPanel returns no element for it.
        /// </summary>
        public bool IsPanelOpen => CurrentPanel != Panels.None;

        /// <summary>
        /// Reset and recomputed from the name field each Update and cleared on disable, so it
        /// reflects only the current frame.
        /// </summary>
        public static bool IsEditingText { get; set; }

        protected void Awake()
        {
            Instance = this;
            CurrentBar = Bars.Character;
        }

        /// <summary>
        /// Order matters: a visible dialogue box takes the click and stops there, the primary box
        /// before the secondary one. A cosmetic notification is dismissed without consuming the
        /// click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (DialogueBox.IsShowing)
            {
                DialogueBox.OnNextClicked();
                return;
            }

            if (SecondaryDialogueBox.IsShowing)
            {
                SecondaryDialogueBox.OnNextClicked();
                return;
            }

            if (CosmeticNotification.IsShowing)
            {
                CosmeticNotification.Dismiss();
            }
            
            // Closes the open panel when the click falls outside it; Award and None have no
            // element, so the click leaves them unchanged.
            var panel = GetPanel(CurrentPanel);
            if (panel && !panel.IsHovered)
            {
                ShowPanel(Panels.None);
            }
        }
        
        public void ShowDemoModePopup()
        {
            DemoModePopup.gameObject.SetActive(true);
        }

        /// <summary>
        /// Visibility is rebuilt from scratch each frame, and later steps read IsShowing flags
        /// assigned earlier in this method, so the order of the assignments matters.
        /// </summary>
        void Update()
        {
            var levelManager = LevelEditor.LevelManager;
            var level = levelManager.Level;
            FadeoutAnimator.TrySetFloat(Anim_Fadeout, levelManager.FadeoutAmount);

            var state = UIState.Instance;

            var isWorldMap = levelManager.Mode == LevelManagerModes.WorldMap;
            var isMainIsland = levelManager.Mode == LevelManagerModes.Overworld && level && level.LevelType == LevelTypes.MainIsland;
            var isTutorialIsland = levelManager.Mode == LevelManagerModes.Overworld && LevelEditor.LevelManager.Overworld.CurrentIslandAsset == PrefabLibrary.Instance.TutorialIsland;
            
            // On the world map only the settings and award panels may stay open; any other panel
            // is closed every frame.
            if (isWorldMap && CurrentPanel is not (Panels.Settings or Panels.Award))
            {
                ShowPanel(Panels.None);
            }
            
            // Without editable developer tools the item bar is unavailable. SetBar(Character) also
            // closes an item panel, e.g. CurrentBar Item with CurrentPanel Item becomes Character
            // with None.
            var showDeveloperTools = state.AreToolsEnabled && LevelEditor.IsLevelEditable;
            if (!showDeveloperTools)
            {
                SetBar(Bars.Character);
            }
            ToolBar.IsShowing = showDeveloperTools;
            
            // With no level, the null-conditional comparison is false, so the island controller is
            // not read.
            var isInDiscoveryMode = levelManager.Level?.LevelType == LevelTypes.QuestIsland && levelManager.Overworld.IslandController.IsInDiscoveryPhase;
            var isDoingIntroAnim = levelManager.Level?.LevelType == LevelTypes.QuestIsland && levelManager.Overworld.IslandController.IsDoingIntroAnim;
            
            var dialogueMgr = DialogueManager.Instance;
            var showDialogue= dialogueMgr != null && dialogueMgr.ShouldShowDialogue;
            
            if (DiscoveryModeReminder)
            {
                DiscoveryModeReminder.gameObject.SetActive(isInDiscoveryMode && !isDoingIntroAnim && !showDialogue);
            }
            
            // HUD elements need navigation enabled and are hidden during discovery.
            var showHudElements = state.IsNavigationEnabled && !isInDiscoveryMode;
            
            InfoPanelButton.IsShowing = showHudElements && levelManager.Overworld.CurrentIslandAsset != PrefabLibrary.Instance.TutorialIsland;
            TrainingSettingsBar.IsShowing = state.AreTrainingSettingsEnabled && level && level.LevelType != LevelTypes.MainIsland && level.LevelType != LevelTypes.QuestIsland;
            
            // Modes not listed throw, so every LevelManagerModes value needs a case here.
            var showAgentNavigation = levelManager.Mode switch
            {
                LevelManagerModes.Overworld => !(isMainIsland || isTutorialIsland),
                LevelManagerModes.TrainingCloud => true,
                LevelManagerModes.WorldMap => false,
                LevelManagerModes.MultiCloud => true,
                _ => throw new ArgumentOutOfRangeException()
            };

            // With the info panel open, dialogue is routed to the secondary box.
            showAgentNavigation |= (CurrentPanel == Panels.Info);
            
            // When dialogue is due, exactly one of the two boxes shows, chosen by
            // showAgentNavigation.
            DialogueBox.IsShowing = showDialogue && !showAgentNavigation;
            SecondaryDialogueBox.IsShowing = showDialogue && showAgentNavigation; 
            
            // Reads DialogueBox.IsShowing as assigned just above, so it must stay after it; the
            // secondary box does not hide navigation.
            var showNavigationElements = showHudElements && !DialogueBox.IsShowing;
            
            CloudButton.IsShowing = showNavigationElements && (levelManager.Mode != LevelManagerModes.MultiCloud);
            MapButton.IsShowing = showNavigationElements && levelManager.Mode == LevelManagerModes.Overworld;
            ReturnToIslandButton.IsShowing = showNavigationElements && levelManager.Mode != LevelManagerModes.Overworld;
            
            // Both bars need a loaded level and are exclusive through CurrentBar; the character
            // bar also needs the status flag.
            CharacterBar.IsShowing = level && state.IsAnimoStatusEnabled && !isWorldMap && CurrentBar == Bars.Character;
            ItemBar.IsShowing = level && !isWorldMap && CurrentBar == Bars.Item;

            CharacterPanel.IsShowing = CurrentPanel == Panels.Character;
            ItemPanel.IsShowing = CurrentPanel == Panels.Item;
            SettingsPanel.IsShowing = CurrentPanel == Panels.Settings;
            InfoPanel.IsShowing = CurrentPanel == Panels.Info;
            // Comes after CharacterPanel.IsShowing is set, because ShouldShowRewardPanel reads it.
            AgentSessionPanel.IsShowing = ShouldShowRewardPanel();

            // With raycastTarget on, the blocker graphic receives pointer hits while a panel or a
            // dialogue box is open.
            BlockerGraphic.raycastTarget = IsPanelOpen || DialogueBox.IsShowing || SecondaryDialogueBox.IsShowing;
            // A hovered element blocks the grid even when no panel is open.
            LevelEditor.GridInteraction.IsBlockedByUI = IsPanelOpen || HoveredElements.Count > 0;
            
            var (charId, huskId) = GetCurrentSelectedCharacter();
            var charAsset = PrefabLibrary.Instance.GetCharacterAsset(charId);
            // Placed after the character and item panel flags are set, since either one hides the
            // status panel.
            StatusPanel.IsShowing = state.IsAnimoStatusEnabled && charAsset != null && !CharacterPanel.IsShowing && !ItemPanel.IsShowing;

            // With no husk id, the photo booth keeps its previous target and state.
            if (huskId is { } huskTypeId)
            {
                PhotoBooth.TargetHuskId = huskTypeId;
                PhotoBooth.CanSwap = !StatusPanel.IsShowingPanel;
                // Depends on the StatusPanel and CharacterPanel flags set earlier this frame.
                PhotoBooth.PhotoBoothState = DetectPhotoBoothState();
            }

            // Cleared every frame; they are refilled below only while a level is loaded.
            AvailableRewardSources.Clear();
            AccessibleItemsInLevel.Clear();
            CurrentItemsInLevel.Clear();
            // Reset and then OR-ed, so the flag holds only for this frame's editing state.
            IsEditingText = false;
            IsEditingText |= CharacterPanel.NameField.IsEditing;

            if (level)
            {
                // The pooled set is released when the using declaration goes out of scope at the
                // end of this if block.
                using var set = PooledSet<TypeIds>.Acquire(out var typeIds);

                foreach (var gridObject in level.Grid.Objects)
                {
                    if (gridObject == null) continue;

                    // The same pooled set is passed to every object's GetAccessSet; after the
                    // loop, its contents are copied to AccessibleItemsInLevel.
                    gridObject.Info.GetAccessSet(typeIds);
                    CurrentItemsInLevel.Add(gridObject.TypeId);
                }

                foreach (var typeId in typeIds)
                {
                    AccessibleItemsInLevel.Add(typeId);
                }

                foreach (var cat in RewardRegistry.Instance.Categories)
                {
                    if (cat.AppliesToGrid(level.Grid))
                    {
                        // With no filter every applicable category is added; only an explicit
                        // false from the filter excludes one.
                        if (UIState.Instance.CategoryFilter?.Invoke(cat) is false) continue;
                        AvailableRewardSources.Add(cat);
                    }
                }
                
                
                UnlockedCharacterVariants.Clear();
                UnlockedItemIds.Clear();

                foreach (var characterAsset in PrefabLibrary.Instance.Characters)
                {
                    if (characterAsset.IsUnlocked)
                    {
                        UnlockedCharacterVariants.Add(characterAsset.Id);
                    }
                }
                
                foreach (var itemAsset in PrefabLibrary.Instance.Items)
                {
                    // Items must be both unlocked and unlockable, and transformers are always left
                    // out.
                    if (itemAsset.IsUnlocked && itemAsset.CanBeUnlocked && itemAsset.ObjectType != TypeIds.Transformer)
                    {
                        UnlockedItemIds.Add(itemAsset.ObjectType);
                    }
                }
            }

        }

        /// <summary>
        /// True only when the reward panel is enabled, the character panel is closed, a nonzero
        /// character is selected, and the second item of GetAgentLocation has a value; e.g.
        /// character 4 whose second item is null gives false.
        /// </summary>
        public bool ShouldShowRewardPanel()
        {
            if (UIState.Instance.IsRewardPanelEnabled is false) return false;
            if (CharacterPanel.IsShowing) return false;

            var selected = SelectedCharacterId;
            if (selected is null or 0) return false;

            var lm = LevelEditor.LevelManager;
            var cloudIndex = lm.GetAgentLocation(selected.Value).Item2;

            return cloudIndex.HasValue;
        }
        
        private PhotoBoothStates DetectPhotoBoothState()
        {
            if (StatusPanel.IsShowing)
                return PhotoBoothStates.Status;

            if (CharacterPanel.IsShowing)
            {
                return CharacterPanel.CurrentTab switch
                {
                    CharacterPanelTabs.Nature => PhotoBoothStates.NaturePanel,
                    CharacterPanelTabs.Cosmetics => PhotoBoothStates.CosmeticsPanel,
                    CharacterPanelTabs.Progress => PhotoBoothStates.ProgressPanel,
                    _ => PhotoBoothStates.None
                };
            }

            return PhotoBoothStates.None;
        }

        /// <summary>
        /// Precedence: the dragged character, then the grid selection's behaviour, then the
        /// character tool. With none of these, or no LevelEditor, both ids are null; for behaviours
        /// the husk id is the VariantId.
        /// </summary>
        private (int? charId, int? huskId) GetCurrentSelectedCharacter()
        {
            if (LevelEditor == null) return (null, null);

            if (LevelEditor.Dragger.DraggedObjectBehaviour is CharacterBehaviour draggedChar)
            {
                return (draggedChar.Character.CharacterId, draggedChar.Character.VariantId);
            }

            if (LevelEditor.GridSelection.CurrentBehaviour is CharacterBehaviour hoveredChar)
            {
                return (hoveredChar.Character.CharacterId, hoveredChar.Character.VariantId);
            }

            if (LevelEditor.CurrentTool is CharacterTool charTool)
            {
                return (charTool?.CharacterIdToPlace, PrefabLibrary.Instance.GetCharacterHuskId(charTool?.CharacterIdToPlace));
            }

            return (null, null);
        }
        
        /// <summary>
        /// Switching bars keeps the open panel only if it belongs to the new bar; panels without a
        /// bar, such as settings or info, are closed.
        /// </summary>
        public void SetBar(Bars bar)
        {
            if (bar == CurrentBar) return;

            CurrentBar = bar;

            var barForCurrentPanel = GetPanelBar(CurrentPanel);
            if (barForCurrentPanel == bar)
                return;

            ShowPanel(Panels.None);
        }
        
        /// <summary>
        /// Opening the item panel clears the grid selection. The character panel is refused while
        /// UIState disables it, and the current panel stays. Afterwards the panel's bar is
        /// selected; SetBar then finds that bar matches and returns, so the two calls don't loop.
        /// </summary>
        public void ShowPanel(Panels panel)
        {
            if (panel == Panels.Item)
            {
                LevelEditor.GridSelection.SelectNull();
            }

            if (panel == Panels.Character && !UIState.Instance.IsAnimoPanelEnabled)
            {
                return;
            }
            
            CurrentPanel = panel;

            var bar = GetPanelBar(panel);
            if (bar.HasValue)
                SetBar(bar.Value);
        }
        
        private static Bars? GetPanelBar(Panels panel)
        {
            return panel switch
            {
                Panels.Character => Bars.Character,
                Panels.Item => Bars.Item,
                _ => null
            };
        }
        
        /// <summary>
        /// Panels.Award has no panel element here and gives null, like Panels.None.
        /// </summary>
        private AnimoPanelElement GetPanel(Panels panel)
        {
            // Panel values outside the listed ones throw.
            return panel switch
            {
                Panels.None => null,
                Panels.Award => null,
                Panels.Character => CharacterPanel,
                Panels.Item => ItemPanel,
                Panels.Info => InfoPanel,
                Panels.Settings => SettingsPanel,
                _ => throw new ArgumentOutOfRangeException(nameof(panel), panel, null)
            };
        }
        
        /// <summary>
        /// Requesting the open panel closes it; any other value replaces it, subject to ShowPanel's
        /// rules.
        /// </summary>
        public void TogglePanel(Panels panel)
        {
            ShowPanel(CurrentPanel == panel ? Panels.None : panel);
        }

        public void OnElementHover(AnimoUIElement element)
        {
            if (!HoveredElements.Contains(element))
                HoveredElements.Add(element);
        }
     
        public void OnElementExit(AnimoUIElement element)
        {
            HoveredElements.Remove(element);
        }

        /// <summary>
        /// Clears the static flag so no text editing is reported while this UI is disabled.
        /// </summary>
        void OnDisable()
        {
            IsEditingText = false;
        }

        /// <summary>
        /// Works only in the overworld and off the tutorial and main islands. An info panel that is
        /// already open is kept rather than toggled shut before the quest is highlighted.
        /// </summary>
        public void OnQuestBubbleClick(QuestBubble questBubble)
        {
            if (questBubble.QuestBehaviour == null) return;
            if (LevelManager.Instance.Mode != LevelManagerModes.Overworld) return;
            
            var currentIsland = LevelManager.Instance.Overworld.CurrentIslandAsset;
            if (currentIsland == PrefabLibrary.Instance.TutorialIsland || currentIsland == PrefabLibrary.Instance.MainIsland)
            {
                return;
            }
            
            if (CurrentPanel != Panels.Info)    
            {
                TogglePanel(Panels.Info);
            }

            InfoPanel.HighlightQuest(questBubble.QuestBehaviour.QuestAsset, currentIsland);
        }
    }
}
