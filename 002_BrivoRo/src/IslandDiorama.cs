/*
 * Shows one island on the world map. Each frame it compares the island's unlock story state with
 * the map's state to set the enabled, hovered and hinted animator flags. It also eases this
 * transform's weight in a Cinemachine target group toward 1 when unlocked and 0 when locked. A
 * click fires an animation trigger and an analytics event.
 */
using System.Linq;
using Cinemachine;
using BrivoRo.Animo.Constants;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class IslandDiorama : MonoBehaviour {

    public IslandAsset Island;
    public WorldMap WorldMap;
        
    [SerializeField] public Animator Animator;
    [SerializeField, AnimatorParameter] private int Anim_IsEnabled;
    [SerializeField, AnimatorParameter] private int Anim_IsHovered;
    [SerializeField, AnimatorParameter] private int Anim_IsHinted;
    [SerializeField, AnimatorParameter] private int Anim_OnClicked;

    public CinemachineTargetGroup TargetGroup;
    public float LerpRate = 0.1f;
    
    /// <summary>
    /// Editor reset hook that finds the parent world map and, if no target group is set, takes the
    /// first scene group that already lists this transform.
    /// </summary>
    private void Reset() {
        WorldMap = GetComponentInParent<WorldMap>();

        if(!TargetGroup)
        foreach (var targetGroup in FindObjectsByType<CinemachineTargetGroup>(FindObjectsInactive.Include, FindObjectsSortMode.None)) {
            if (targetGroup.m_Targets.All(it => it.target != transform)) continue;
            TargetGroup = targetGroup;
            break;
        }
    }

    private void Update() {
        // A missing island gets index -1, which counts as enabled at any story state.
        var storyState = Island ? Island.UnlockStoryState.Index() : -1;
        var ourStoryState = WorldMap.StoryState.Index();
        
        var isTargetEnabled = storyState <= ourStoryState;
        
        Animator.TrySetBool(Anim_IsEnabled, isTargetEnabled);
        Animator.TrySetBool(Anim_IsHovered, WorldMap.HoveredDiorama == this);
        UpdateTargetGroup(isTargetEnabled);
        Animator.TrySetBool(Anim_IsHinted, WorldMap.HintedIsland && WorldMap.HintedIsland == Island);
        UpdateTargetGroup(isTargetEnabled);
    }

    /// <summary>
    /// Each call moves the weight LerpRate of the way to its target: weight 0 at rate 0.1 becomes
    /// 0.1, then 0.19. A transform that is not yet a member is added with weight 0 and radius 1.
    /// </summary>
    private void UpdateTargetGroup(bool isUnlocked) {
        if (!TargetGroup) return;

        var found = false;
        var target = isUnlocked ? 1 : 0;

        for (int i = 0; i < TargetGroup.m_Targets.Length; i++) {
            var tg = TargetGroup.m_Targets[i];
            if (tg.target != transform) continue;
            
            tg.weight = Mathf.Lerp(tg.weight, target, LerpRate);
            // The targets are structs, so the modified copy has to be written back into the array.
            TargetGroup.m_Targets[i] = tg;
            found = true;
        }

        if (!found) {
            TargetGroup.AddMember(transform, 0, 1);
        }
    }

    public void OnClicked() {
        Animator.TrySetTrigger(Anim_OnClicked);
        Analytics.DioramaClicked(Island.SaveId);
    }
}
