/*
 * Serializable holder for a character's network sprite, embedded in CharacterAsset.
 */
using System;
using UnityEngine;
[Serializable]
public class CharacterNetwork
{
    public Sprite NetworkSprite;
}
