// Stand-in for the Febucci Text Animator package: text is shown at once, with no typewriter or effects.
namespace Febucci.UI
{
    using UnityEngine;

    public class TextAnimator : MonoBehaviour
    {
        public bool allLettersShown { get; internal set; } = true;
    }

    public class TextAnimatorPlayer : MonoBehaviour
    {
        public TextAnimator textAnimator => GetComponent<TextAnimator>();

        public void ShowText(string text)
        {
        }

        public void SkipTypewriter()
        {
        }
    }
}

namespace Febucci.UI.Core
{
    /// <summary>Only present so that the namespace resolves.</summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Febucci.Attributes
{
    /// <summary>Only present so that the namespace resolves.</summary>
    internal static class NamespaceAnchor
    {
    }
}
