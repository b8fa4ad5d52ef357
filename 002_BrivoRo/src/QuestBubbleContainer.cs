/*
 * Keeps one quest bubble per marker of every current quest behaviour. The pool grows on demand and
 * never shrinks. For example, two quests with 2 and 1 markers use bubbles 0 to 2. Any further
 * bubbles from earlier frames get a null target, which releases them for later reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestBubbleContainer : MonoBehaviour
{
    public List<QuestBubble> QuestBubbles = new();
    public QuestBubble QuestBubblePrefab;

    void Update()
    {
        List<QuestBehaviour> behaviours = LevelManager.GetCurrentQuestBehaviours();
        int count = 0;
        if (behaviours != null)
        {
            foreach (QuestBehaviour questBehaviour in behaviours)
            {
                for (int i = 0; i < questBehaviour.MarkerCount; i++)
                {
                    if (count >= QuestBubbles.Count)
                        QuestBubbles.Add(Instantiate(QuestBubblePrefab, transform));

                    QuestBubbles[count].SetTarget(questBehaviour, i);
                    count++;
                }
            }
        }

        for (int i = count; i < QuestBubbles.Count; i++)
        {
            QuestBubbles[i].SetTarget(null, 0);
        }
    }
}
