using System;
using System.Collections.Generic;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// Chooses how much the current training cloud wiggles its characters, blocks or items on each
    /// reset.
    /// </summary>
    public class WiggleButton : AnimoButtonElement, ISelectorSource
    {
        public enum Targets
        {
            Characters,
            Blocks,
            Items,
        }

        [Serializable]
        public class WiggleOption
        {
            public Sprite Icon;
            public string Label;
            public float Probability;
            public int Distance;

            public (string, Sprite) GetInfo() => (Label, Icon);
        }

        public Targets Target;
        public List<WiggleOption> Options;
        public RectTransform SelectorAnchor;
        public Image SelectedImage;

        public override string ToolTip => $"{Target} Wiggle";

        public RectTransform GetSelectorAnchor()
        {
            return SelectorAnchor;
        }

        public int GetSelectorCount()
        {
            return Options.Count;
        }

        public (string, Sprite) GetSelectorInfo(int optionIndex)
        {
            return Options[optionIndex].GetInfo();
        }

        public void OnSelectorHover(int? optionIndex)
        {
        }

        public void OnSelectorClose(int? optionIndex)
        {
            if (optionIndex != null)
            {
                UpdateWiggle(Options[optionIndex.Value]);
            }
        }

        public void GetDividerPositions(List<int> outPositions)
        {
        }

        /// <summary>
        /// The wiggle can only be changed while the level is not playing.
        /// </summary>
        protected override void OnButtonClick()
        {
            var level = LevelEditor.Level;
            if (level is null || level.IsPlaying)
                return;
            AnimoUI.SelectorPopUp.Show(this);
        }

        /// <summary>
        /// Writes the wiggle into the current training cloud and saves it at once. It does nothing
        /// when there is no current cloud.
        /// </summary>
        private void UpdateWiggle(WiggleOption option)
        {
            var cloudLevel = LevelManager.TrainingCloud.CurrentCloud;
            if (cloudLevel == null)
                return;

            var wiggle = new Wiggle(option.Probability, option.Distance);
            switch (Target)
            {
                case Targets.Characters:
                    cloudLevel.LevelData.CharacterWiggle = wiggle;
                    break;
                case Targets.Blocks:
                    cloudLevel.LevelData.BlockWiggle = wiggle;
                    break;
                case Targets.Items:
                    cloudLevel.LevelData.ObjectWiggle = wiggle;
                    break;
            }
            cloudLevel.SaveLevel();
        }

        /// <summary>
        /// Shows the option matching the current cloud's wiggle, or the first option when none
        /// matches.
        /// </summary>
        private void Update()
        {
            var cloudLevel = LevelManager.TrainingCloud.CurrentCloud;
            if (cloudLevel == null || Options.Count == 0)
                return;

            var wiggle = Target switch
            {
                Targets.Characters => cloudLevel.LevelData.CharacterWiggle,
                Targets.Blocks => cloudLevel.LevelData.BlockWiggle,
                _ => cloudLevel.LevelData.ObjectWiggle,
            };
            var selected = Options.Find(it => it.Probability == wiggle.Probability && it.Distance == wiggle.Distance) ?? Options[0];
            SelectedImage.sprite = selected.Icon;
        }
    }
}
