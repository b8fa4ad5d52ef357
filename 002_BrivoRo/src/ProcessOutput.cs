using UnityEngine;

/// <summary>
/// One line a started process wrote, or null Data once one of its streams has ended.
/// </summary>
public readonly struct ProcessOutput
{
    public string Data { get; }
    /// <summary>
    /// True when the line came from standard error.
    /// </summary>
    public bool IsError { get; }

    public ProcessOutput(string data, bool isError)
    {
        Data = data;
        IsError = isError;
    }

    /// <summary>
    /// Logs the line after the prefix; standard error lines are logged as warnings when
    /// errorsAsWarnings is set and as errors otherwise. The end-of-stream marker is not logged.
    /// </summary>
    public void Log(string prefix, bool errorsAsWarnings)
    {
        if (Data == null)
            return;

        if (!IsError)
            Debug.Log(prefix + Data);
        else if (errorsAsWarnings)
            Debug.LogWarning(prefix + Data);
        else
            Debug.LogError(prefix + Data);
    }
}
