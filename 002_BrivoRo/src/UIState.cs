/*
 * Holds shared UI switches and filter predicates behind a static Instance. DisableAll turns off
 * every boolean switch but leaves MaxRewardCount and the filters untouched. ResetState restores
 * every switch, the reward count and the filters to the values the field initializers give.
 */
using System;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class UIState : MonoBehaviour
{
    /// <summary>
    /// The setter is public, so any code can replace the instance directly.
    /// </summary>
    public static UIState Instance { get; set; }

    [Header("UI Disabling")]
    public bool AreTrainingSettingsEnabled = true;

    public bool IsNavigationEnabled = true;

    public bool IsAnimoStatusEnabled = true;

    public bool IsErasingAnimoEnabled = true;

    public bool AreToolsEnabled = true;

    public bool IsRewardPanelEnabled = true;

    public bool IsTrainingGraphEnabled = true;

    public bool IsNameBarEnabled = true;

    public bool IsCosmeticsTabEnabled = true;

    public bool IsProgressTabEnabled = true;

    public bool IsAnimoPanelEnabled = true;

    public bool IsCameraMoveEnabled = true;

    /// <summary>
    /// Default 5. ResetState restores it, and DisableAll leaves it unchanged.
    /// </summary>
    public int MaxRewardCount = 5;

    /// <summary>
    /// ResetState sets all six predicates to null. DisableAll does not change them.
    /// </summary>
    public Predicate<LevelEditorTools> ToolFilter { get; set; }
    public Predicate<Panels> PanelFilter { get; set; }
    public Predicate<RewardCategory> CategoryFilter { get; set; }
    public Predicate<Reward> InteractionFilter { get; set; }
    public Predicate<RewardTarget> TargetFilter { get; set; }
    public Predicate<RewardAmounts> AmountFilter { get; set; }

    /// <summary>
    /// The values here mirror the field initializers, so a new switch needs to be added in both
    /// places and in DisableAll.
    /// </summary>
    public void ResetState()
    {
        AreTrainingSettingsEnabled = true;
        IsNavigationEnabled = true;
        IsAnimoStatusEnabled = true;
        IsErasingAnimoEnabled = true;
        AreToolsEnabled = true;
        IsRewardPanelEnabled = true;
        IsNameBarEnabled = true;
        IsTrainingGraphEnabled = true;
        IsCosmeticsTabEnabled = true;
        IsProgressTabEnabled = true;
        IsAnimoPanelEnabled = true;
        IsCameraMoveEnabled = true;
        MaxRewardCount = 5;

        // filters
        ToolFilter = null;
        PanelFilter = null;
        CategoryFilter = null;
        InteractionFilter = null;
        TargetFilter = null;
        AmountFilter = null;
    }

    public void DisableAll()
    {
        AreTrainingSettingsEnabled = false;
        IsNavigationEnabled = false;
        IsAnimoStatusEnabled = false;
        IsErasingAnimoEnabled = false;
        AreToolsEnabled = false;
        IsRewardPanelEnabled = false;
        IsNameBarEnabled = false;
        IsTrainingGraphEnabled = false;
        IsCosmeticsTabEnabled = false;
        IsProgressTabEnabled = false;
        IsAnimoPanelEnabled = false;
        IsCameraMoveEnabled = false;
    }

    /// <summary>
    /// If an instance already exists, only this component is destroyed, not its GameObject. Unity
    /// treats a destroyed object as false, so a new UIState takes over after the old one is gone.
    /// In the other branch this component always ends up as Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance)
        {
            Destroy(this);
        }
        else
        {
            if (!Instance)
            {
                Instance = FindObjectOfType<UIState>();
            }
            Instance = this;
        }
    }
}
