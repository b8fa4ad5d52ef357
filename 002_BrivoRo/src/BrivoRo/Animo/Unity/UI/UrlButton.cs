/*
 * Opens a configured URL, first recording the analytics event chosen by FireAnalytic.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class UrlButton : AnimoButtonElement
    {
        public string Url;
        public UrlAnalytics FireAnalytic;

        protected override void OnButtonClick()
        {
            // An enum value not listed throws before the URL is opened.
            switch (FireAnalytic)
            {
                case UrlAnalytics.Steam:
                    Analytics.SteamButtonPressed();
                    break;
                case UrlAnalytics.Discord:
                    Analytics.DiscordButtonPressed();
                    break;
                case UrlAnalytics.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            Application.OpenURL(Url);
        }
    }
}
