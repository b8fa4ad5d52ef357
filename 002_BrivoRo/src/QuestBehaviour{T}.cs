/// <summary>
/// Typed access to QuestAsset, casting the stored base asset to T.
/// </summary>
public abstract class QuestBehaviour<T> : QuestBehaviour where T : QuestAsset
{
    public new T QuestAsset
    {
        get => (T)base.QuestAsset;
        set => base.QuestAsset = value;
    }
}
