/*
 * Base class for info panel list buttons: subclasses decide visibility and a click selects the
 * button in its owning list.
 */
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public abstract class InfoPanelListButton : AnimoButtonElement
{
    public InfoPanelList List;

    public abstract bool ShouldShow { get; }

    /// <summary>
    /// Reset fills List in the editor and Awake fills it at runtime, in both cases only when it is
    /// unassigned.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        if (!List)
        {
            List = GetComponentInParent<InfoPanelList>();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (!List)
        {
            List = GetComponentInParent<InfoPanelList>();
        }
    }

    protected override void OnButtonClick()
    {
        List.OnButtonClick(this);
    }
}
