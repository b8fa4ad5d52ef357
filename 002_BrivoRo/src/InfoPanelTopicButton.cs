/*
 * List button for a topic page, showing the page title and an attention flag in its animator.
 */
using TMPro;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class InfoPanelTopicButton : InfoPanelListButton
{
    public Animator Animator;
    [AnimatorParameter] public int Anim_HasAttention;

    public TextMeshProUGUI TitleText;
    public TopicPage TopicPage;

    /// <summary>
    /// Hidden while the page is missing or still locked.
    /// </summary>
    public override bool ShouldShow => TopicPage && TopicPage.IsUnlocked;

    private void OnEnable()
    {
        if (TitleText && TopicPage)
        {
            TitleText.text = (string)TopicPage.TitleString;
        }
    }

    private void Update()
    {
        Animator.TrySetBool(Anim_HasAttention, TopicPage && TopicPage.HasAttention);
        // The title is rewritten every frame, not only on enable, so runtime changes to the page
        // title are picked up.
        TitleText.text = (string)TopicPage.TitleString;
    }
}
