/*
 * Links the flute simulation type to the shared holdable object view.
 */
using BrivoRo.Animo.Objects.Flute;
using UnityEngine;

public class FluteObjectBehaviour : HoldableObjectBehaviour
{
    public override System.Type SimulationType => typeof(FluteObject);
}
