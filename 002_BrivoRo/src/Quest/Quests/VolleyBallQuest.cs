/*
 * Holds the authored settings for a volleyball quest: the red and blue team markers, the ball,
 * lists of red and blue paint objects and the number of fly-overs required, with items given as
 * grid references that are looked up in a grid at run time.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.QuestMarker;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace Quest.Quests
{
    public class VolleyBallQuest : QuestAsset<VolleyBallQuestBehaviour>
    {

        public GridObjectReference<QuestMarkerObject> SelectedRedQuestMarker;
        public GridObjectReference<QuestMarkerObject> SelectedBlueQuestMarker;

        public GridObjectReference<BallObject> SelectedBall;

        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public GridObjectReferenceList<RedPaintObject> SelectedRedPaints = new GridObjectReferenceList<RedPaintObject>();
        public GridObjectReferenceList<BluePaintObject> SelectedBluePaints = new GridObjectReferenceList<BluePaintObject>();

        public int FlyOversRequired = 5;
    }
}
