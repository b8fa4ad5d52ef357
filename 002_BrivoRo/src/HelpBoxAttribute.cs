using System;
using UnityEngine;

/// <summary>
/// Shows a message box above a field in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class HelpBoxAttribute : PropertyAttribute
{
    public readonly string Message;
    public readonly HelpBoxMessageType MessageType;

    public HelpBoxAttribute(string message, HelpBoxMessageType messageType)
    {
        Message = message;
        MessageType = messageType;
    }
}
