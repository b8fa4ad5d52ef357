/*
 * Each frame, hands the island to the info element, sorts a pooled copy of the island's quests,
 * and assigns them in order to the fixed set of QuestElements. Elements beyond the quest count are
 * hidden, and quests beyond the element count are never shown. HighlightQuest forwards to every
 * element that currently holds the given quest.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Unity.UI
{
    public class QuestList : AnimoUIElement
    {
        public IslandAsset Island;
        public IslandInfoElement InfoElement;
        public List<QuestElement> QuestElements = new();

        protected void Update() {
            InfoElement.Island = Island;
            
            var island = Island;
            if (!island) {
                // Hiding here makes the IsShowing check below return before the null island is
                // read.
                IsShowing = false;
            }
            

            if (!IsShowing) return;
            
            // The pooled copy is released when the method ends because of the using declaration.
            // Sorting it leaves the island's own list in its order.
            using var quests = island.QuestAssets.GetPooledCopy(it => it); 
            quests.List.Sort(QuestSortComparison);
            for (var i = 0; i < QuestElements.Count; i++) {
                var questElement = QuestElements[i];
                if (i >= quests.List.Count) {
                    questElement.IsShowing = false;
                }
                else {

                    var quest = quests.List[i];
                    questElement.IsShowing = true;
                    questElement.Quest = quest;
                }
            }
        }

        private static int QuestSortComparison(QuestAsset a, QuestAsset b) {
            // Key quests are shifted down by 100 so they sort first. For example, key quest 3
            // becomes -97 and comes before ordinary quest 1.
            var aKeyNumber = a.Options.IsKeyQuest ? a.Options.QuestNumber - 100 : a.Options.QuestNumber;
            var bKeyNumber = b.Options.IsKeyQuest ? b.Options.QuestNumber - 100 : b.Options.QuestNumber;
            return aKeyNumber.CompareTo(bKeyNumber);
        }

        public void HighlightQuest(QuestAsset questAsset) {
            foreach (var questElement in QuestElements) {
                if (questElement.Quest == questAsset) {
                    questElement.Highlight();
                }
            }
        }
    }
}
