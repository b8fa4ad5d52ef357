/*
 * Lists the selected character's stored training sessions, one AnimoSessionPanel each, and sums
 * their step counts and lengths. Update reads the selection and rebuilds the panel list from the
 * checkpoint database. LateUpdate then totals each panel's StepCount and SessionLengthSecs, which
 * the panels fill in their own Update. Panels are reused by position and surplus ones are
 * destroyed. A placeholder shows when no panels remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoProgressPanel : CharacterPanelTab
    {
        public override CharacterPanelTabs Tab => CharacterPanelTabs.Progress;

        [Header("References")]
        public RectTransform SessionPanelContainer;
        public AnimoSessionPanel SessionPanel;
        public RectTransform ProgressPlaceholder;
        public TextMeshProUGUI TotalStepCountText;
        public int TotalStepCount;
        public TextMeshProUGUI TotalTrainingTimeText;
        public int TotalTrainingTimeSecs;

        [Header("State")]
        int? _agentId;
        List<string> _sessionIds = new List<string>();
        List<AnimoSessionPanel> _sessionPanels = new List<AnimoSessionPanel>();

        protected override void Awake()
        {
            base.Awake();

            // Hides panels placed in the container beforehand. They are never added to
            // _sessionPanels, so that list only tracks instances created here.
            foreach (var sessionPanel in SessionPanelContainer.GetComponentsInChildren<AnimoSessionPanel>(true))
            {
                sessionPanel.gameObject.SetActive(false);
            }
        }

        protected void Update()
        {
            _agentId = AnimoUI.SelectedCharacterId;
            UpdateSessions();
        }

        void LateUpdate()
        {
            TotalStepCount = 0;
            TotalTrainingTimeSecs = 0;
            foreach (var sessionPanel in _sessionPanels)
            {
                TotalStepCount += sessionPanel.StepCount;
                TotalTrainingTimeSecs += sessionPanel.SessionLengthSecs;
            }

            TotalStepCountText.text = TotalStepCount.ToString();
            if(TotalTrainingTimeText)
                TotalTrainingTimeText.text = TimeSpan.FromSeconds(TotalTrainingTimeSecs).ToString("c");
        }

        void UpdateSessions()
        {
            var db = AnimoSystem.Database;
            var tsm = TrainingSessionManager.Instance;

            _sessionIds.Clear();
            if (_agentId != null)
                db.Checkpoints.GetAgentSessions(_agentId.Value, _sessionIds);
            // The newest session is dropped when the training manager still returns a state for
            // it, so that session gets no panel. For example, ids [a, b, c] with c known to the
            // manager become [a, b].
            if (_sessionIds.Count > 0)
            {
                var lastSessionId = _sessionIds.Last();
                var sessionState = tsm.GetSession(lastSessionId);
                if (sessionState != null)
                    _sessionIds.RemoveAt(_sessionIds.Count - 1);
            }

            for (int i = 0; i < _sessionIds.Count; i++)
            {
                var sessionId = _sessionIds[i];
                var sessionPanel = _sessionPanels.Count > i
                    ? _sessionPanels[i]
                    : null;
                if (sessionPanel == null)
                {
                    sessionPanel = Instantiate(SessionPanel, SessionPanelContainer.transform);
                    _sessionPanels.Add(sessionPanel);
                }

                // Panels are numbered from 1 by their position in the id list.
                sessionPanel.SessionName = (i + 1).ToString();
                sessionPanel.AgentId = _agentId.Value;
                sessionPanel.SessionId = sessionId;
                sessionPanel.gameObject.SetActive(true);
            }
            for (int i = _sessionIds.Count; i < _sessionPanels.Count; ++i)
            {
                Destroy(_sessionPanels[i].gameObject);
            }
            // Drops the destroyed tail from the list. With 2 ids and 5 panels, indexes 2 to 4 are
            // removed.
            _sessionPanels.RemoveRange(_sessionIds.Count, _sessionPanels.Count - _sessionIds.Count);

            if (ProgressPlaceholder != null)
                ProgressPlaceholder.gameObject.SetActive(_sessionPanels.Count == 0);
        }
    }
}
