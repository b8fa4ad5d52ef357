/*
 * Pairs an FMOD emitter with one parameter value and pushes that value to it.
 */
using FMOD;
using FMODUnity;
using System;
using UnityEngine;

[Serializable]
public class ParamTarget
{
    public StudioEventEmitter Emitter;
    public FmodEventParam ParameterValue;

    public void OnValidate()
    {
        if (ParameterValue == null)
        {
            ParameterValue = new FmodEventParam();
        }

        // Copies the emitter's event into the parameter, so the parameter follows whichever
        // emitter is assigned.
        if(Emitter)
        {
            ParameterValue.Event = Emitter.EventReference;
        }
    }

    public void Apply()
    {
        // Both halves of the parameter id must match. The stored value is updated as well as the
        // live one, so a restarted event keeps it.
        foreach (var Param in Emitter.Params)
        {
            if (Param.ID.data1 == ParameterValue.ParamId.data1 && Param.ID.data2 == ParameterValue.ParamId.data2)
            {
                Param.Value = ParameterValue.Value;
            }
        }
        Emitter.SetParameter(ParameterValue.ParamId, ParameterValue.Value, false);
    }
}
