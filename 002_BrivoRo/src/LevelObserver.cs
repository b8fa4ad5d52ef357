/*
 * Base for level-type hooks that Level calls before and after each step, and on reset.
 */
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

public abstract class LevelObserver : MonoBehaviour
{
    public abstract LevelTypes LevelType { get; }

    public abstract void BeforeStep(Level level);

    public abstract void AfterStep(Level level);

    public abstract void OnReset(Level level);
}
