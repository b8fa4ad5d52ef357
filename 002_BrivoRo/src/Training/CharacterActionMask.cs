namespace Training
{
    using System;
    using BrivoRo.Animo.Objects.Character;

    /// <summary>
    /// Fills a character's discrete action mask, one entry for each value of
    /// <see cref="CharacterObject.Actions"/>; true means the action may not be taken.
    /// </summary>
    public static class CharacterActionMask
    {
        /// <summary>
        /// Only Forward is ever masked: when the character cannot walk into the cell in front.
        /// Every other action has an intent in every state.
        /// </summary>
        public static void ApplyActionMask(CharacterObject character, bool[] masks)
        {
            Array.Clear(masks, 0, masks.Length);
            masks[(int)CharacterObject.Actions.Forward] = !character.IsOnGrid || !character.CanWalkForward();
        }
    }
}
