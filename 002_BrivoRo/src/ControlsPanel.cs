/*
 * Empty panel type built on the shared UI element base class.
 */
using BrivoRo.Animo.Unity.UI;

public class ControlsPanel : AnimoUIElement
{
}
