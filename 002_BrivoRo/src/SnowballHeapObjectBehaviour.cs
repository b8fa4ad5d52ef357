/*
 * Grid behaviour for SnowballHeapObject; Snowball casts GridObject to that type and throws if it
 * is anything else.
 */
using System;
using BrivoRo.Animo.Objects.SnowballHeap;

public class SnowballHeapObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(SnowballHeapObject);

    public SnowballHeapObject Snowball => (SnowballHeapObject)GridObject;
}
