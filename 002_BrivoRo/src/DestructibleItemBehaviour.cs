/*
 * Links the destructible prop simulation type to the shared grid object view.
 */
using BrivoRo.Animo.Objects.DestructibleProp;
using UnityEngine;

public class DestructibleItemBehaviour : GridObjectBehaviour
{
    public override System.Type SimulationType => typeof(DestructiblePropObject);
}
