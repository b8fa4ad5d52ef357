// Stand-in for UnityEngine.Playables: a director with no timeline to evaluate, so no notifications arrive.
namespace UnityEngine.Playables
{
    public struct Playable
    {
    }

    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    public class PlayableDirector : Behaviour
    {
        public void Play()
        {
        }

        public void Pause()
        {
        }
    }
}
