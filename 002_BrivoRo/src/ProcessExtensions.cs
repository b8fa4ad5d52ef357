using System;
using System.Diagnostics;
using System.Threading;

public static class ProcessExtensions
{
    /// <summary>
    /// Starts the process and reads both redirected streams line by line. Each line, the null line
    /// that ends each stream, and the exit are handed to the callbacks on the synchronization
    /// context of the caller, so they run one at a time on its thread; without a context they run
    /// on the reading threads.
    /// </summary>
    public static Process StartAndGetUpdatesOnSyncContext(this ProcessStartInfo startInfo, Action<ProcessOutput> onOutput, Action<Process> onExit)
    {
        var context = SynchronizationContext.Current;
        var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };

        void Post(Action action)
        {
            if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }

        process.OutputDataReceived += (_, e) => Post(() => onOutput(new ProcessOutput(e.Data, false)));
        process.ErrorDataReceived += (_, e) => Post(() => onOutput(new ProcessOutput(e.Data, true)));
        process.Exited += (_, _) => Post(() => onExit(process));

        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }
}
