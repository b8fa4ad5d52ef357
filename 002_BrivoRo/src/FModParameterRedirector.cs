/*
 * Maps names to lists of ParamTarget entries, so that SetFmodParameter("x") applies every target
 * listed under every entry named "x".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;

public class FModParameterRedirector : MonoBehaviour
{
    [SerializeField]
    public List<NamedParameter> Events = new();

    [Serializable]
    public class NamedParameter
    {
        public string Name;
        public List<ParamTarget> Targets;
    }

    /// <summary>
    /// Forwards editor-time validation to each target of each entry.
    /// </summary>
    private void OnValidate()
    {
        foreach (var target in Events.SelectMany(e => e.Targets))
        {
            target.OnValidate();
        }
    }

    [UsedImplicitly]
    public void SetFmodParameter(string eventName)
    {
        var found = false;
        foreach (var namedParameter in Events)
        {
            if (namedParameter.Name != eventName)
                continue;
            foreach (var target in namedParameter.Targets)
            {
                target.Apply();
                found = true;
            }
        }

        // found is set only when a target was applied, so a matching name with an empty Targets
        // list also logs the warning.
        if (!found)
        {
            Debug.LogWarning("Event name " + eventName + " event is null or unset", gameObject);
        }
    }
}
