/*
 * Receives Timeline markers on a PlayableDirector. It loads an island or plays and pauses the
 * overworld, and does nothing when the game is not in overworld mode.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class OverworldControlTimelineReceiver : MonoBehaviour, INotificationReceiver {
    public void OnNotify(Playable origin, INotification notification, object context) {
        if (notification is OverworldIslandLoadMarker islandLoad) {
            LevelManager.GetOverworld()?.LoadIsland(islandLoad.Island);
            return;
        }

        if (notification is not OverworldPlayPauseControlMarker playPause) {
            return;
        }

        var overworld = LevelManager.GetOverworld();
        if (playPause.IsPlay) {
            overworld?.Play();
        } else {
            overworld?.Pause();
        }
    }
}
