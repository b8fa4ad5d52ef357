/*
 * Option button that picks the reward's target. Every frame Update rebuilds _targets from the
 * current interaction's target types, when it is a TargetedReward. Each type expands into concrete
 * targets, and any that UIState.Instance.TargetFilter rejects are then dropped. Selector count,
 * info and UpdateReward all index into that list, so an option index only matches the list built
 * that frame. IsWarning flags a chosen target that is not in the current list.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Config;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI {
    public class RewardTargetButton : RewardButton {
        /// <summary>
        /// List order follows the interaction's Targets order, then the order each case enumerates.
        /// </summary>
        private readonly List<RewardTarget> _targets = new List<RewardTarget>();

        protected override Sprite GetCurrentSprite() {
            // Uses the preview's target; a lookup with no info gives no sprite.
            return GetTargetInfo(Element.PreviewReward.Target)?.Item2;
        }

        public override int GetSelectorCount() {
            return _targets.Count;
        }

        public override (string, Sprite) GetSelectorInfo(int optionIndex) {
            // Missing target info becomes (null, null).
            return GetTargetInfo(_targets[optionIndex]).GetValueOrDefault();
        }

        public override string ToolTip => "Target";

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex) {
            currentReward.Target = _targets[optionIndex];
            return currentReward;
        }

        private static (string, Sprite)? GetTargetInfo(RewardTarget? target) {
            return PrefabLibrary.Instance.GetTargetInfo(target);
        }

        protected override void Update() {
            base.Update();
            // The list is cleared first so a reward without targets ends with an empty list.
            _targets.Clear();

            if (Element.CurrentReward.Reward is not TargetedReward rewardInteraction) {
                return;
            }

            foreach (var rewardTargetType in rewardInteraction.Targets) {
                switch (rewardTargetType) {
                    case RewardTargetTypes.Anything:
                        _targets.Add(RewardTarget.Anything());
                        break;

                    case RewardTargetTypes.ObjectType:
                        foreach (var item in PrefabLibrary.Instance.Items) {
                            var objectType = item.ObjectType;
                            // An item becomes a target only when it is unlocked, passes the
                            // interaction's object type filter, and is accessible in the level.
                            if (CommonSaveData.IsItemUnlocked(objectType)
                                && rewardInteraction.TargetObjectTypeFilter(ObjectRegistry.GetInfo(objectType))
                                && this.AnimoUI.AccessibleItemsInLevel.Contains(objectType))
                                _targets.Add(RewardTarget.ObjectType(objectType));
                        }

                        break;

                    case RewardTargetTypes.GroundTargets:
                        foreach (var material in EnumUtils<GroundMaterials>.Values) {
                            // InvalidCell is always left out, whatever the filter says.
                            if (rewardInteraction.TargetGroundMaterialFilter(material) && material != GroundMaterials.InvalidCell)
                                _targets.Add(RewardTarget.Ground(material));
                        }

                        break;

                    case RewardTargetTypes.Characters:
                        // All negative ids fold into one Autonimo entry. Before the first positive
                        // id, a single AnyCharacter entry is added, and then one entry per
                        // positive id follows. For example, grid ids -1, -2, 3 and 5, with 5
                        // selected and self-targeting off, give Autonimo, AnyCharacter,
                        // Character(3).
                        var hasAnyCharacter = false;
                        var hasAutonimo = false;
                        // With no level in the editor, no character targets are added.
                        var level = AnimoUI.LevelEditor.Level;
                        if (level != null) {
                            foreach (var character in level.Grid.Characters) {
                                if (character.CharacterId == AnimoUI.SelectedCharacterId && !rewardInteraction.CanUserTargetSelf) {
                                    continue;
                                }
                                switch (character.CharacterId) {
                                    case < 0:
                                        if (!hasAutonimo) {
                                            hasAutonimo = true;
                                            _targets.Add(RewardTarget.Autonimo());
                                        }
                                        continue;
                                    case 0:
                                        // A character id of 0 on the grid is treated as an error
                                        // and stops the rebuild.
                                        throw new Exception($"Character with {nameof(CharacterObject.CharacterId)} 0 is detected on grid");
                                    default:
                                        if (!hasAnyCharacter) {
                                            hasAnyCharacter = true;
                                            _targets.Add(RewardTarget.AnyCharacter());
                                        }
                                        
                                        _targets.Add(RewardTarget.Character(character.CharacterId));
                                        break;
                                }
                            }
                        }

                        break;
                    
                    case RewardTargetTypes.Block:
                        _targets.Add(RewardTarget.Block());
                        break;

                    case RewardTargetTypes.States:
                        // Each state enum value is added once for every configured info whose Id
                        // equals it, in enum order.
                        foreach (var characterState in EnumUtils<CharacterObject.States>.Values) {
                            foreach (var info in PrefabLibrary.Instance.RewardUIOptions.GetTargetInfoCategory(rewardTargetType).Infos)
                            {
                                if (info.Id == (int)characterState) {
                                    _targets.Add(RewardTarget.State(characterState));
                                }
                            }
                        }

                        break;
                    
                    case RewardTargetTypes.Heights:
                        // A missing Heights category adds nothing. Otherwise the configured ids
                        // are kept where TargetHeightsFilter accepts them.
                        var infos = PrefabLibrary.Instance.RewardUIOptions.GetTargetInfoCategory(rewardTargetType)?.Infos;
                        if (infos == null)
                            break;
                        foreach (var info in infos) {
                            if (rewardInteraction.TargetHeightsFilter(info.Id))
                                _targets.Add(RewardTarget.Height(info.Id));
                        }
                        break;
                    
                    case RewardTargetTypes.Fail:
                        _targets.Add(RewardTarget.Fail());
                        break;
                    
                    case RewardTargetTypes.Nothing:
                        _targets.Add(RewardTarget.Nothing());
                        break;

                    default:
                        // A target type not handled above throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            // A target is dropped only when a filter exists and returns false; with no filter,
            // null == false is false and all targets are kept.
            _targets.RemoveAll(it => UIState.Instance.TargetFilter?.Invoke(it) == false);
        }
        /// <summary>
        /// Needy while open, or while the interaction takes a target and none is chosen.
        /// </summary>
        public override bool IsNeedy => IsSelectorOpen || ((Element.CurrentReward.Reward?.HasTarget ?? false) && Element.CurrentReward.Target == null);

        /// <summary>
        /// Also true when no target is chosen yet, because TargetExists returns false for null.
        /// </summary>
        public override bool IsWarning => Element.CurrentReward.Reward is { HasTarget: true } && !TargetExists(Element.CurrentReward.Target);
        public override bool IsAbsent => Element.CurrentReward.Reward == null || !Element.CurrentReward.Reward.HasTarget;
        public override bool IsVanish => false;

        private bool TargetExists(RewardTarget? target) {
            return target.HasValue && _targets.Contains(target.Value);
        }
    }
}
