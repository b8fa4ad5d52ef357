/*
 * Button bound to one character action, with a tooltip naming it; Wait is labelled Talk, and an
 * action outside the listed ones throws when the tooltip is read.
 */
using System;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterActionButton : AnimoButtonElement
    {
        public CharacterObject.Actions Action;

        protected override void OnButtonClick()
        {
        }
        public override string ToolTip => Action switch
        {
            CharacterObject.Actions.Wait => "Talk",
            CharacterObject.Actions.Forward => "Move Forward",
            CharacterObject.Actions.TurnRight => "Turn Right",
            CharacterObject.Actions.TurnLeft => "Turn Left",
            CharacterObject.Actions.TurnAround => "Turn Around",
            CharacterObject.Actions.Grab => "Grab",
            CharacterObject.Actions.Use => "Use",
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
