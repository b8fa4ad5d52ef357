/*
 * Asset describing an animation test: a JSON grid environment, a turn count from 1 to 99 after
 * which the test loops, and per-character test instructions.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using UnityEngine;

[CreateAssetMenu(menuName = "BrivoRo/New Animation Test", fileName = "AnimationTest", order = 0)]
public class AnimationTest : ScriptableObject
{
    [Tooltip("The json file containing the testing environment.")]
    public TextAsset GridData;
    [Tooltip("The turn after which the test will loop.")]
    [Range(1, 99)]
    public int Duration = 1;
    [Tooltip("List of Animos to test in the level.")]
    public List<CharacterTestInstruction> AnimoTests = new List<CharacterTestInstruction>();
}
