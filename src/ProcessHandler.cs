using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Mimera.Common.Installation
{
    public static class ProcessHandler
    {
        /// <summary>
        /// Starts the program without a shell, waits for it and logs the command, its output and
        /// exit code. The working directory is workingDirectory, else the program's own folder.
        /// With checkForTrustedCommand, a program without an Authenticode signature that chains to
        /// a trusted root is not started. Returns the exit code, or -1 when it did not run.
        /// </summary>
        public static int RunProcessCommand(string command, string arguments, string workingDirectory, bool checkForTrustedCommand, ProcessWindowStyle windowStyle)
        {
            LogFile.Out("Run command: " + command + " " + arguments);
            try
            {
                if (checkForTrustedCommand && !IsTrustedCommand(command))
                {
                    LogFile.Out("ERROR: Command is not signed by a trusted certificate, not started: " + command);
                    return -1;
                }

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = command;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WindowStyle = windowStyle;
                    process.StartInfo.CreateNoWindow = windowStyle == ProcessWindowStyle.Hidden;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    string folder = string.IsNullOrEmpty(workingDirectory) ? Path.GetDirectoryName(command) : workingDirectory;
                    if (!string.IsNullOrEmpty(folder))
                    {
                        process.StartInfo.WorkingDirectory = folder;
                    }

                    process.Start();
                    // Standard error is read on another thread so that neither pipe can fill up
                    // and block the program.
                    var error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    if (output.Trim().Length > 0)
                    {
                        LogFile.Out("Output: " + output.Trim());
                    }

                    if (error.Result.Trim().Length > 0)
                    {
                        LogFile.Out("Error output: " + error.Result.Trim());
                    }

                    LogFile.Out("Exit code: " + process.ExitCode + " from " + command);
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: Could not run " + command + ": " + ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// True when the file, found as given or else on the PATH, has an Authenticode signature
        /// whose chain builds to a trusted root. Revocation is not checked.
        /// </summary>
        private static bool IsTrustedCommand(string command)
        {
            string file = command;
            if (!File.Exists(file) && !Path.IsPathRooted(command))
            {
                file = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                    .Split(Path.PathSeparator)
                    .Where(p => !string.IsNullOrEmpty(p))
                    .Select(p => Path.Combine(p, command))
                    .FirstOrDefault(File.Exists);
            }

            if (file == null || !File.Exists(file))
            {
                LogFile.Out("ERROR: Could not find command: " + command);
                return false;
            }

            try
            {
                using (X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(file)))
                using (X509Chain chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    return chain.Build(signer);
                }
            }
            catch (Exception ex)
            {
                LogFile.Out("ERROR: No valid signature on " + file + ": " + ex.Message);
            }

            return false;
        }
    }
}
