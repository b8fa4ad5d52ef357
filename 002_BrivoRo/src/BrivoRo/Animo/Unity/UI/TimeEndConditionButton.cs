/*
 * Lets the player pick a step limit after which training in the current training cloud resets. A
 * click opens the shared selector pop-up, but only while a level exists and is not playing. The
 * pop-up lists TimeConditions sorted by StepCount, and OnSelectorClose writes the chosen StepCount
 * to the cloud's end conditions and saves the level. Each frame, Update reads the stored limit
 * back into _currentLimit, which feeds the tooltip, and shows the icon of the largest option not
 * above that limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class TimeEndConditionButton : AnimoButtonElement, ISelectorSource
    {
        [Serializable]
        public class TimeCondition
        {
            public Sprite Icon;
            public int StepCount;

            public (string, Sprite) GetInfo() => (GetTooltipString(StepCount), Icon);
        }

        public List<TimeCondition> TimeConditions;
        public RectTransform SelectorAnchor;

        public Image SelectedImage;

        /// <summary>
        /// Step limit last read from the current cloud in Update. When it is null, the tooltip
        /// reads "Train Continuously".
        /// </summary>
        private int? _currentLimit;

        public RectTransform GetSelectorAnchor()
        {
            return SelectorAnchor;
        }

        public int GetSelectorCount()
        {
            return TimeConditions.Count;
        }

        public (string, Sprite) GetSelectorInfo(int optionIndex)
        {
            return TimeConditions[optionIndex].GetInfo();
        }

        public void OnSelectorHover(int? optionIndex)
        {
        }

        public void OnSelectorClose(int? optionIndex)
        {
            // A null index means the pop-up closed without a pick, so the limit is left unchanged.
            if (optionIndex != null)
            {
                UpdateTimeCondition(TimeConditions[optionIndex.Value]);
            }
        }

        public override string ToolTip => GetTooltipString((_currentLimit));

        private void UpdateTimeCondition(TimeCondition timeCondition)
        {
            if (!LevelManager.Level)
                return;

            // Only training cloud levels carry a step limit that can be edited here. Any other
            // level type ignores the pick.
            if (LevelManager.Level.LevelType != LevelTypes.TrainingCloud)
                return;
    
            var cloudLevel = LevelManager.TrainingCloud.CurrentCloud;
            
            if (cloudLevel == null)
                return;
            // The limit is written to the cloud's level data and then saved straight away.
            cloudLevel.LevelData.EndConditions.StepLimit = timeCondition.StepCount;
            cloudLevel.SaveLevel();
        }

        private static string GetTooltipString(int? stepCount)
        {
            // For example, a limit of 500 gives "Reset Training After 500 steps".
            return stepCount == null ? "Train Continuously" : $"Reset Training After {stepCount} steps";
        }
        
        public void GetDividerPositions(List<int> outPositions)
        {
        }

        protected override void OnButtonClick()
        {
            var level = LevelEditor.Level;
            // The limit can only be changed while the level is stopped.
            if (level is null || level.IsPlaying)
                return;
            AnimoUI.SelectorPopUp.Show(this);
        }

        protected override void Awake()
        {
            base.Awake();
            // Ascending order lets Update's scan stop at the first option above the current limit.
            TimeConditions.Sort((a, b) => a.StepCount.CompareTo(b.StepCount));
        }

        private void Update()
        {
            if (!LevelManager.Level)
                return;

            var cloudLevel = LevelManager.TrainingCloud.CurrentCloud;

            if (cloudLevel == null)
                return;

            _currentLimit = cloudLevel.LevelData.EndConditions.StepLimit;

            // Requires at least one option. The smallest option stays selected when every option
            // is above the limit. For example, with options 100, 500 and 1000 and a limit of 700,
            // 100 and 500 pass and 1000 ends the loop, so 500's icon shows. With a null limit
            // every comparison is false, so the largest option is shown.
            var selectedCondition = TimeConditions[0];
            
            foreach (var condition in TimeConditions)
            {
                if (condition.StepCount > _currentLimit)
                    break;
                selectedCondition = condition;
            }

            SelectedImage.sprite = selectedCondition.Icon;
        }
    }
}
