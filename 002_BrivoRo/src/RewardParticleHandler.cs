/*
 * Emits one particle per reward event and encodes its cell in a RowCount by ColumnCount grid in
 * the alpha of the start color, with the reward index as the row and the reward size as the
 * column. In the editor, number keys emit test particles, with Shift choosing the amount.
 */
using System;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.InputSystem;

public class RewardParticleHandler : MonoBehaviour
{
    public ParticleSystem ParticleSystem;
    public int ColumnCount = 6;
    public int RowCount = 5;
    
    public void Emit(RewardAmounts amount, int rewardIndex)
    {
        // Only these six amounts map to a column; any other amount throws
        // ArgumentOutOfRangeException.
        int column;
        switch (amount)
        {
            case RewardAmounts.XSmallNeg:
                column = 0;
                break;
            case RewardAmounts.SmallNeg:
                column = 1;
                break;
            case RewardAmounts.Neg:
                column = 2;
                break;
            case RewardAmounts.Pos:
                column = 3;
                break;
            case RewardAmounts.BigPos:
                column = 4;
                break;
            case RewardAmounts.XBigPos:
                column = 5;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(amount), amount, null);
        }

        // For reward index 1 with Pos: cell 1 * 6 + 3 = 9 of 6 * 5 = 30, so alpha is 0.3. Alpha
        // stays below 1 only while rewardIndex is below RowCount.
        int cellIndex = rewardIndex * ColumnCount + column;
        int cellCount = RowCount * ColumnCount;
        float alpha = ((float)cellIndex / cellCount);
        
        var emitParams = new ParticleSystem.EmitParams
        {
            startColor = new Color(1, 1, 1, alpha),
        };
        ParticleSystem.Emit(emitParams, 1);
        
    }

    private RewardAmounts _debugAmount;
    /// <summary>
    /// Editor-only test input: a digit key with Shift picks the amount, and digits 1 to 5 without
    /// Shift emit it, with the digit minus one as the reward index.
    /// </summary>
    private void Update()
    {
        if (!Application.isEditor)
        {
            return;
        }
        var keyBoard = Keyboard.current;
        bool shift = keyBoard.shiftKey.isPressed;

        if (keyBoard.digit1Key.wasPressedThisFrame)
        {
            if (shift)
                _debugAmount = RewardAmounts.XBigNeg;
            else
                Emit(_debugAmount, 0);
        }
        if (keyBoard.digit2Key.wasPressedThisFrame)
        {
            if (shift)
                _debugAmount = RewardAmounts.BigNeg;
            else
                Emit(_debugAmount, 1);
        }

        if (keyBoard.digit3Key.wasPressedThisFrame)
        {
            if (shift)
                _debugAmount = RewardAmounts.SmallNeg;
            else
                Emit(_debugAmount, 2);
        }
        if (keyBoard.digit4Key.wasPressedThisFrame)
        {
            if (shift)
                _debugAmount = RewardAmounts.Pos;
            else
                Emit(_debugAmount, 3);
        }
        
        if (keyBoard.digit5Key.wasPressedThisFrame)
        {
            if (shift)
                _debugAmount = RewardAmounts.BigPos;
            else
                Emit(_debugAmount, 4);
        }
        
        if (keyBoard.digit6Key.wasPressedThisFrame)
        {
            if (shift)
                _debugAmount = RewardAmounts.XBigPos;
        }
    }
}
