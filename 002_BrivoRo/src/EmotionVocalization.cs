using System;

/// <summary>
/// The speech sound parameter the talking event uses while Imogen shows this emotion.
/// </summary>
[Serializable]
public class EmotionVocalization
{
    public ImogenEmotions Emotion;
    public FmodEventParam SpeechParameter;
}
