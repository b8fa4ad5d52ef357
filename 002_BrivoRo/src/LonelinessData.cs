/*
 * Holds loneliness gain rates indexed by available agent count. Counts beyond the table reuse the
 * last rate: three rates and five agents give index min(4, 2) = 2.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/Loneliness")]
public class LonelinessData : ScriptableObject {
    [Tooltip("Loneliness gain per step for each amount of agents available.")]
    [SerializeField]
    private float[] GainRates;

    public float GainRate(int agentCount) {
        agentCount = Mathf.Min(agentCount - 1, GainRates.Length - 1);
        return GainRates[agentCount];
    }
}
