using System;

/// <summary>
/// A tutorial dialogue that plays once accuracy, or quest progress, reaches Accuracy.
/// </summary>
[Serializable]
public class AccuracyGatedDialogue
{
    public float Accuracy;
    public Dialogue Dialogue;
}
