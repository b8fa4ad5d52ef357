/*
 * Lets the player choose the training-cloud simulation speed from a list of multipliers. A click
 * opens the shared selector pop-up with this button as its ISelectorSource. The pop-up reads
 * options through GetSelectorCount and GetSelectorInfo, and it reports the pick through
 * OnSelectorClose, which writes the multiplier to LevelEditor.CloudSpeed. Each frame in a training
 * cloud level, Update shows the icon of the option nearest the current cloud speed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class SpeedButton : AnimoButtonElement, ISelectorSource
    {
        [Serializable]
        public class Speed
        {
            public Sprite Icon;
            public float Multiplier;

            public (string, Sprite) GetInfo() => (ToolTip, Icon);
            /// <summary>
            /// A multiplier of exactly 1 reads "Regular Speed". Others use at most one decimal
            /// place, so 2 gives "2x" and 0.5 gives "0.5x".
            /// </summary>
            public string ToolTip => Multiplier == 1.0f ? "Regular Speed" : $"{Multiplier:0.#}x";
        }

        public List<Speed> Speeds;

        public Image SelectedImage;

        public override string ToolTip => "Simulation Speed (Does not speed up training)";

        public RectTransform SelectorAnchor;

        protected override void Awake()
        {
            base.Awake();
            // Sorting by multiplier makes pop-up option indices run from slowest to fastest. The
            // index given to OnSelectorClose refers to this sorted order.
            Speeds.Sort((a, b) => a.Multiplier.CompareTo(b.Multiplier));
        }

        protected override void OnButtonClick()
        {
            AnimoUI.SelectorPopUp.Show(this);
        }

        private void Update()
        {
            var level = LevelManager.Level;
            if(!level)
                return;
            
            if(level.LevelType != LevelTypes.TrainingCloud)
                return;

            var cloudSpeed = LevelEditor.CloudSpeed;
            Speed best = null;
            // Picks the nearest multiplier, and on a tie the earlier, slower entry stays because
            // the test is strict. For example, with speeds 1, 2 and 4 and a cloud speed of 3, both
            // 2 and 4 are 1 away, so 2 is shown.
            foreach (var speed in Speeds)
            {
                if (best == null)
                {
                    best = speed;
                    continue;
                }

                var bestDelta = MathF.Abs(cloudSpeed - best.Multiplier);
                var newDelta = MathF.Abs(cloudSpeed - speed.Multiplier);
                if (newDelta < bestDelta)
                {
                    best = speed;
                }
            }

            // best is null only when Speeds is empty, and the image is then left as it was.
            if (best != null)
            {
                SelectedImage.sprite = best.Icon;
            }
        }
        
        public RectTransform GetSelectorAnchor()
        {
            return SelectorAnchor;
        }

        public int GetSelectorCount()
        {
            return Speeds.Count;
        }

        public (string, Sprite) GetSelectorInfo(int optionIndex)
        {
            return Speeds[optionIndex].GetInfo();
        }

        public void OnSelectorHover(int? optionIndex)
        {
        }

        public void OnSelectorClose(int? optionIndex)
        {
            // A null index means the pop-up closed without a pick, so the speed is not changed.
            if (optionIndex != null)
            {
                UpdateSpeed(Speeds[optionIndex.Value]);
            }
        }
        
        public void GetDividerPositions(List<int> outPositions)
        {
        }
        
        private void UpdateSpeed(Speed speed)
        {
            LevelEditor.CloudSpeed = speed.Multiplier;
        }
    }
}
