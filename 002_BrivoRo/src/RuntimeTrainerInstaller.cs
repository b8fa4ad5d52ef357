/*
 * Runs a platform-specific install script once and offers a quick check of whether the trainer is
 * already installed. The install phase, the last reported step and the last output line are kept
 * as static state, and GetProgress reads them. Initialize merges overlapping calls into one shared
 * task. InitializeInternal runs the install through RunLLMScript. RunLLMScript starts the process,
 * passes each output line to ParseOutput, and settles its task only after it has seen both the end
 * of standard output and the process exit, in either order. The static constructor also creates
 * the folder that session directories are placed under.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class RuntimeTrainerInstaller
{
    public static bool IsReady => Phase == SetupPhase.Done;
    public static SetupPhase Phase { get; private set; }
    public static string LastInstallerOutput { get; private set; }
    static TrainingPlatform Platform => TrainingPlatform.Current;
    /// <summary>
    /// Denominator for GetProgress: a script reporting step 3 yields 3/7, about 0.43.
    /// </summary>
    private const int TotalStepCount = 7;
    private static int LastScriptStep { get; set; }

    /// <summary>
    /// Holds the running install so that callers arriving during the Installing phase await this
    /// same task instead of starting a second script.
    /// </summary>
    private static Task _InitializeTask;

    /// <summary>
    /// Coalesces overlapping start requests so launching multiple sessions at once can't trigger concurrent
    /// installs. Callers always await till installation is done, and if already installing, just awaits until done.
    /// </summary>
    public static async Task<SetupPhase> Initialize()
    {
        if (IsReady)
            return SetupPhase.Done;

        // A caller that arrives mid-install waits on the shared task and returns whatever Phase it
        // ended in, which is Done or Failed.
        if (Phase == SetupPhase.Installing)
        {
            await _InitializeTask;
            return Phase;
        }

        // Set before the script starts so that overlapping callers take the waiting branch above.
        Phase = SetupPhase.Installing;
        try
        {
            _InitializeTask = InitializeInternal();
            await _InitializeTask;
        }
        catch (Exception e)
        {
            Debug.LogError($"Trainer Install failed due to exception: {e.Message}");
            // Only thrown exceptions reach here. A script that reports failure does not throw;
            // InitializeInternal sets Phase to Failed, which is returned normally.
            Phase = SetupPhase.Failed;
            throw;
        }

        return Phase;
    }


    private static async Task InitializeInternal()
    {
        Debug.Log("Trainer Install");
        var startTime = DateTime.UtcNow;
        Analytics.InstallStart();

        Debug.Log("Start installation.");

        Phase = SetupPhase.Installing;

        // False when the script printed an LLMFAIL line, or when it ended without printing a final
        // LLMFAIL or LLMSUCCESS line.
        var succeeded = await RunLLMScript(Platform.InstallStartInfo(), "Install");
        if (!succeeded)
        {
            Debug.Log("Trainer Install: Post-Install Check Failed.");
            Phase = SetupPhase.Failed;
            Analytics.InstallFail(DateTime.UtcNow - startTime);
            return;
        }

        Debug.Log("Installation successful");
        Phase = SetupPhase.Done;
        Analytics.InstallDone(DateTime.UtcNow - startTime);
    }

    public static async Task<bool> IsInstalledAsync()
    {
        // Once an install has failed in this run, the check reports not installed without starting
        // the script.
        if (Phase == SetupPhase.Failed) return false;

        Debug.Log("Start check installed.");
        var startInfo = Platform.CheckInstalledStartInfo();

        try
        {

            // Races the check script against 10 seconds. If the delay wins, WhenAny returns a
            // plain Task rather than a Task<bool>, so the pattern below fails and the method logs
            // the timeout.
            var timeoutTask = Task.Delay(10000);
            var isInstalledTask = RunLLMScript(startInfo, "IsInstalledAsync: ");
            if (await Task.WhenAny(timeoutTask, isInstalledTask) is Task<bool> completedTask)
            {
                // The task has already completed, so reading Result does not block.
                var result = completedTask.Result;
                if (result)
                {
                    Phase = SetupPhase.Done;
                    Debug.Log("Already Installed, Setting Phase to Done");
                }
                return result;
            }

        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        Debug.LogError("Check Install Timeout");
        return false;

    }

    /// <summary>
    /// Runs an LLM install or check script and parses its output for success or failure signals.
    /// Resolves once both the output stream and the process have ended. Logs an error if neither signal arrives.
    /// </summary>
    private static Task<bool> RunLLMScript(ProcessStartInfo startInfo, string prefix)
    {
        // Completed only through SetScriptResult, by whichever callback sees the second of the two
        // events: the end of output or the process exit.
        var tcs = new TaskCompletionSource<bool>();

        bool? didSucceed = null;
        bool hasStreamEnded = false;
        bool processEnded = false;
        ProcessExtensions.StartAndGetUpdatesOnSyncContext(startInfo,
        o =>
        {
            o.Log(prefix, true);//log it
            var (step, endSignal) = ParseOutput(o);
            if (step.HasValue)
            {
                LastScriptStep = step.Value;
            }
            switch (endSignal)
            {
                case EndSignal.Fail:
                    didSucceed = false;
                    return;
                case EndSignal.Success:
                    didSucceed = true;
                    return;
                case EndSignal.EOF:
                    {
                        // A null line on the error stream is ignored; only the end of standard
                        // output counts toward completion.
                        if (!o.IsError)
                        {
                            hasStreamEnded = true;
                            if (processEnded)
                            {
                                SetScriptResult(tcs, didSucceed);
                            }
                        }
                        return;
                    }
            }
        },
        e =>
        {
            // Recorded so that a later end of output can settle the task if the stream has not
            // ended yet.
            processEnded = true;
            Debug.Log(prefix + " Exit Code: " + e.ExitCode);

            if (hasStreamEnded)
            {
                SetScriptResult(tcs, didSucceed);
            }

        });

        return tcs.Task;
    }


    /// <summary>
    /// Lines have the form PREFIX::step::message. For example, "LLMSUCCESS::7::Done" splits into
    /// three parts, giving step 7, output "Done" and Success. A null line means end of stream, and
    /// a line with no known prefix returns (null, null).
    /// </summary>
    private static (int? step, EndSignal? endSignal) ParseOutput(ProcessOutput pOut)
    {
        var outStr = pOut.Data;
        if (outStr == null)
        {
            return (null, EndSignal.EOF);
        }

        const string failPrefix = "LLMFAIL::";
        const string successPrefix = "LLMSUCCESS::";
        const string regularMessagePrefix = "LLM::";
        const string separator = "::";

        int? step = null;

        void UpdateOutput(string[] splitOutput)
        {
            // A malformed line is still shown in full as the last output, and the step stays null,
            // so LastScriptStep keeps its previous value.
            if (splitOutput.Length < 3)
            {
                Debug.LogError($"Bad Output Format");
                LastInstallerOutput = outStr;
            }
            else
            {
                step = int.Parse(splitOutput[1]);
                // Split cuts at every "::", so only the text before any further separator in the
                // message is kept.
                LastInstallerOutput = splitOutput[2];
            }
        }


        if (outStr.StartsWith(failPrefix))
        {
            var splitOutput = outStr.Split(separator);
            UpdateOutput(splitOutput);
            return (step, EndSignal.Fail);
        }
        else if (outStr.StartsWith(successPrefix))
        {
            var splitOutput = outStr.Split(separator);
            UpdateOutput(splitOutput);
            return (step, EndSignal.Success);
        }
        else if (outStr.StartsWith(regularMessagePrefix))
        {
            var splitOutput = outStr.Split(separator);
            UpdateOutput(splitOutput);
        }

        return (step, null);
    }
    private enum EndSignal
    {
        Fail,
        Success,
        EOF
    }

    /// <summary>
    /// Only the Installing phase reports a partial value; 1.0f forces float division of the step by
    /// the total.
    /// </summary>
    public static float GetProgress()
    {
        return Phase switch
        {
            SetupPhase.Failed => 0,
            SetupPhase.None => 0,
            SetupPhase.Installing => 1.0f * LastScriptStep / TotalStepCount,
            SetupPhase.Done => 1,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private static string SessionsDirectory { get; }

    /// <summary>
    /// Runs before the first use of the class. CreateDirectory does nothing if the folder already
    /// exists.
    /// </summary>
    static RuntimeTrainerInstaller()
    {
        SessionsDirectory = Path.Combine(Application.persistentDataPath, "TrainingSessions");
        Directory.CreateDirectory(SessionsDirectory);
    }

    /// <summary>
    /// Only builds the path; the per-session folder itself is not created here.
    /// </summary>
    public static string GetSessionDirectory(string sessionId)
    {
        return Path.Combine(SessionsDirectory, sessionId);
    }

    /// <summary>
    /// A missing final signal is logged and treated as failure. TrySetResult ignores any later
    /// second call, so both callbacks may reach it without an exception.
    /// </summary>
    internal static void SetScriptResult(TaskCompletionSource<bool> taskCompletionSource, bool? didSucceed)
    {
        if (!didSucceed.HasValue)
        {
            Debug.LogError("Missing final statement (LLMFAIL/LLMSUCCESS) from install script.");
        }
        // We want the task result to always be a non-null bool.
        taskCompletionSource.TrySetResult(didSucceed == true);
    }

}
