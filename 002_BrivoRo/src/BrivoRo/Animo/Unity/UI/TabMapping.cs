/*
 * Pairs tab buttons with values and tracks the current pair by index, where -1 means none. It is a
 * plain serializable class, so its owner must call Awake once and Update every frame. Awake makes
 * each tab select itself on click and starts on the first pair. Update marks the current tab
 * selected and falls back when that tab is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    [Serializable]
    public class TabMapping<T>
    {
        public List<TabTuple<T>> Mappings = new List<TabTuple<T>>();

        private int _currentIndex = -1;

        public PanelTabButton CurrentTab
        {
            get => _currentIndex >= 0 ? Mappings[_currentIndex].Tab : null;
            set => _currentIndex = Mappings.FindIndex(it => it.Tab == value);
        }
        public T CurrentValue
        {
            get => _currentIndex >= 0 ? Mappings[_currentIndex].Value : default;
            // Null values never match, and a value that is not in the list sets the index to -1.
            set => _currentIndex = Mappings.FindIndex(it => it.Value?.Equals(value) == true);
        }

        public void Awake()
        {
            foreach (var (tab, value) in Mappings)
            {
                tab.OnClick += it =>
                {
                    CurrentTab = it;
                };
            }

            _currentIndex = 0;
        }

        public void Update()
        {
            var firstShowing = -1;

            for (int i = 0; i < Mappings.Count; i++)
            {
                var (tab, value) = Mappings[i];
                tab.IsSelected = i == _currentIndex;

                if (tab.IsShowing && firstShowing < 0)
                {
                    firstShowing = i;
                }
            }

            if (CurrentTab && !CurrentTab.IsShowing)
            {
                // Example: with tabs A, B, C, where A is current but hidden and B is showing, the
                // index moves to 1. If no tab is showing it becomes -1.
                _currentIndex = firstShowing;
            }
        }
    }

    [Serializable]
    public class TabTuple<T>
    {
        public PanelTabButton Tab;
        public T Value;

        /// <summary>
        /// Lets the loops unpack each pair as (tab, value).
        /// </summary>
        public void Deconstruct(out PanelTabButton tab, out T value)
        {
            tab = Tab;
            value = Value;
        }
    }
}
