/*
 * Runs an executable without a window or shell, waits for it to finish, and returns its exit code.
 */
using System;
using System.Diagnostics;

namespace ObtaTro.Utils;
public static class ProcessRunner
{
    public static int RunWait(string fileName, string args = "")
    {
        if (fileName is null) throw new ArgumentNullException(nameof(fileName), $"{nameof(fileName)} cannot be null.");

        var startInfo = new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = args,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = new Process
        {
            StartInfo = startInfo,
            EnableRaisingEvents = true
        };

        // Start throws when the file cannot be launched, for example when it is not found.
        process.Start();
        // Both redirected streams are read asynchronously and discarded, so a chatty child process
        // cannot stall on a full output pipe while WaitForExit waits.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();
        return process.ExitCode;
    }
}
