/*
 * Serializable button data pairing an action id with a label and an icon; the explicit interface
 * members just read the public fields, so generic button code can use it.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

[Serializable]
public class ActionInfo : IButtonInfo<CharacterObject.Actions>
{
    public CharacterObject.Actions Id;
    public string Label;
    public Sprite Icon;

    CharacterObject.Actions IButtonInfo<CharacterObject.Actions>.Id {
        get => Id;
    }

    string IButtonInfo<CharacterObject.Actions>.Label {
        get => Label;
    }

    Sprite IButtonInfo<CharacterObject.Actions>.Icon {
        get => Icon;
    }
}
