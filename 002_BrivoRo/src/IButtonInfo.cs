using UnityEngine;

/// <summary>
/// What a button shows for one value: its id, label and icon.
/// </summary>
public interface IButtonInfo<T>
{
    T Id { get; }
    string Label { get; }
    Sprite Icon { get; }
}
