/*
 * Gathers enum-typed fields into an asset that can be created from the editor's asset menu,
 * grouped under inspector headers by subject: Imogen, Animo, quests, items, dog and SnowPal. The
 * class has no methods, so each field only holds one value of its enum type as set in the
 * inspector.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;


/// <summary>
/// New assets get the default file name "AnimationIntegers" and are listed under the
/// "Animo/Animation Integers" menu path.
/// </summary>
[CreateAssetMenu(fileName = "AnimationIntegers", menuName = "Animo/Animation Integers")]
public class AnimationEnums : ScriptableObject
{
    [Header("Imogen")]
    [Numbered]
    public ImogenEmotions ImogenEmotions;
    
    /// <summary>
    /// The inspector shows this field with the label given here instead of its field name.
    /// </summary>
    [InspectorName("Positions (Island/Photobooth)")]
    [Numbered]
    public ImogenPositions ImogenPositions;

    [Numbered]
    public ImogenTabletStates ImgImogenTabletStates;

    [Numbered]
    public HintDialogueStates HintDialogueStates;

    [Header("Animo")]
    [Numbered]
    public CharacterActions CharacterAnimations;

    /// <summary>
    /// The type is written with its full namespace, even though that namespace is also imported
    /// above.
    /// </summary>
    [Numbered]
    public BrivoRo.Animo.Unity.UI.PhotoBoothStates PhotoBoothStates;

    [Numbered]
    public SpecialWaits SpecialWaits;

    [Numbered]
    public Directions Directions;

    [Header("Quests")]
    [Numbered]
    public QuestStates QuestStates;

    [Numbered]
    public QuestResultAnimations QuestResults;

    [Header("Items")]
    [Numbered]
    public TypeIds ItemTypeIds;

    /// <summary>
    /// These two dog fields use enums nested inside other types.
    /// </summary>
    [Header("Dog")]
    [Numbered]
    public DogAnimation.DogAnimations DogActions;

    [Numbered]
    public DogObject.States DogStates;

    [Header("SnowPal")]
    [Numbered]
    public SnowPalAnimations SnowPalActions;

    [Numbered]
    public SnowPalObject.States SnowPalStates;

    [Numbered]
    public SnowPalWaits SnowPalWaits;
}
