/*
 * Links the flower sprout simulation type to the shared grid object view.
 */
using BrivoRo.Animo.Objects.FlowerSprout;
using UnityEngine;

public class FlowerSproutObjectBehaviour : GridObjectBehaviour
{
    public override System.Type SimulationType => typeof(FlowerSproutObject);
}
