using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;


namespace Mimera.Common.Installation
{
    /// <summary>
    /// Microsoft tool with multiple options used for network administration
    /// </summary>
    public class NetSh
    {

        #region Private methods

        /// <summary>
        /// Gets netsh command.
        /// By default the command is located in the system32 directory. This directory can be different based on the Windows version and system configuration.
        /// To get the full path of the command, we will get the operating system folder from an environment variable.
        /// </summary>
        /// <param name="aCommand">The command.</param>
        /// <returns></returns>
        private string GetCommandFullPath(string aCommand)
        {
            // DoNotVerify returns the system folder path without checking that it exists, so the
            // File.Exists check below is the only guard. The full path means the system copy runs
            // rather than one found by a search.
            string systemCommandFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System, Environment.SpecialFolderOption.DoNotVerify), aCommand);

            if (!File.Exists(systemCommandFullPath))
            {
                // Callers catch this, log it and report failure.
                throw new FileNotFoundException($"File not found: {systemCommandFullPath}");
            }

            return systemCommandFullPath;
        }


        /// <summary>
        /// Checks whether a value would break out of its place in the netsh argument line.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="allowSpaces">Whether whitespace is allowed (the value is quoted).</param>
        /// <returns>True if the value holds quotes, or whitespace where not allowed.</returns>
        private static bool HasUnsafeArgumentCharacters(string value, bool allowSpaces)
        {
            // Null or empty counts as safe, so an empty value still reaches the argument line.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            foreach (char character in value)
            {
                // A quote would end or open a quoted token. Whitespace would split an unquoted
                // value into extra netsh arguments.
                if (character == '"' || (!allowSpaces && char.IsWhiteSpace(character)))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Runs the process command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="argument">The argument.</param>
        /// <param name="message">The message in the case of successful process execution or a runtime exception (eg. dependence is missing).</param>
        /// <returns>Application exit code. Entry point return value. If the process terminated or has already exited, return -1, otherwise, return the entry point return value provided by the application.</returns>
        private int RunProcessCommand(string command, string argument, ref string message)
        {
            // Reset first so a failed run never hands back the caller's earlier text.
            message = string.Empty;

            Process process = null;

            try
            {
                process = new Process();
                process.StartInfo.FileName = command;
                process.StartInfo.Arguments = argument;

                if (!SetWorkingDirectory(process.StartInfo))
                {
                    // A command with no directory part is never started and reports -1, the same
                    // as a failed run.
                    return -1;
                }

                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;

                process.Start();

                // Standard output is read to the end before WaitForExit, because the child can
                // block on a full pipe and never exit if we wait first. Only standard output goes
                // into message; standard error is not read.
                string result = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                int exitCode = process.ExitCode;

                if (result.Length > 0) //eg. executable is missing
                {
                    message = result.Trim();
                }

                // -1 also comes from a working directory that cannot be set or from any exception
                // while starting or reading. Callers therefore treat -1 as "did not run".
                return exitCode;
            }
            catch (Exception)
            {
                //An exception occurs on process execution, exit application with -1
                return -1;
            }
            finally
            {
                // Runs on the early return as well, so the process handle is released on every
                // path.
                process?.Close();
            }
        }


        /// <summary>
        /// Sets the working directory - otherwise, dlls in executable directory are not referenced.
        /// Related to process.StartInfo.UseShellExecute = false;
        /// </summary>
        /// <param name="startInfo">Process StartInfo.</param>
        public bool SetWorkingDirectory(ProcessStartInfo startInfo)
        {
            string exeFileName = "";

            bool isUpdated = false;

            try
            {
                if (startInfo != null)
                {
                    exeFileName = startInfo.FileName;

                    if (!string.IsNullOrEmpty(exeFileName))
                    {
                        // Throws ArgumentException for invalid path characters, which is caught
                        // below and reported as false.
                        string path = Path.GetDirectoryName(exeFileName);

                        // A bare file name has no directory, and the working directory is left
                        // unchanged.
                        if(!string.IsNullOrEmpty(path))
                        {
                            startInfo.WorkingDirectory = path;
                            isUpdated = true;
                        }                    
                    }
                }
            }
            catch (ArgumentException ex)
            {
                LogFile.Out($"ERROR: Could not set WorkingDirectory from {exeFileName}{Environment.NewLine}{ex.Message}{Environment.NewLine}{Environment.NewLine}{ex}");
                return false;
            }
            catch (PathTooLongException ex)
            {
                LogFile.Out($"ERROR: Could not set WorkingDirectory from {exeFileName}{Environment.NewLine}{ex.Message}{Environment.NewLine}{Environment.NewLine}{ex}");
                return false;
            }
            catch (Exception ex)
            {
                LogFile.Out($"ERROR: Could not set WorkingDirectory from {exeFileName}{Environment.NewLine}{ex.Message}{Environment.NewLine}{Environment.NewLine}{ex}");
                return false;
            }

            return isUpdated;
        }


        #endregion


        #region Public methods


        public List<string> FindUrlReservations(string findString)
        {
            var reservations = new List<string>();

            try
            {
                string command = GetCommandFullPath("netsh.exe");
                string argument = "http show urlacl";

                LogFile.Out($"Find URL binding: {command} {argument}");

                string message = string.Empty;

                int exitCode = RunProcessCommand(command, argument, ref message);

                // Output is parsed for every exit code except -1. An empty or failed run gives an
                // empty list.
                if (exitCode != -1)  // -1: process terminated or has already exited
                {
                    using (StringReader reader = new StringReader(message))
                    {
                        string entry = reader.ReadLine();

                        while (entry != null)
                        {
                            if (entry.Contains(findString))
                            {
                                int index = entry.IndexOf(": http", StringComparison.Ordinal);
                                reservations.Add(entry.Substring(index + 2).Trim());
                            }

                            entry = reader.ReadLine();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogFile.Out("Find URL binding exception: " + exception.Message + Environment.NewLine + Environment.NewLine + exception);
                return new List<string>();
            }

            return reservations;
        }


        public bool RemoveUrlBinding(string aBinding)
        {
            bool isUnbindSuccessful = false;

            try
            {
                if (HasUnsafeArgumentCharacters(aBinding, false))
                {
                    LogFile.Out("ERROR: Invalid URL binding: " + aBinding);
                    return false;
                }

                string argument = "http del urlacl url=" + aBinding;
                string command = GetCommandFullPath("netsh.exe");

                LogFile.Out($"Delete HTTPs binding: {command} {argument}");

                string message = string.Empty;

                int exitCode = RunProcessCommand(command, argument, ref message);

                LogFile.Out(message);

                // Only exit code 0 without the "Error: 183" text counts as success.
                if ((!message.Contains("Error: 183")) && (exitCode == 0)) // any other code is a failure; -1: process terminated or has already exited
                {
                    isUnbindSuccessful = true;
                }
            }
            catch (Exception exception)
            {
                LogFile.Out("ERROR: " + exception.Message + Environment.NewLine + Environment.NewLine + exception);
            }

            return isUnbindSuccessful;
        }


        public bool AddUrlBinding(string aBinding, string user)
        {
            bool isBindSuccessful = false;

            try
            {
                // The user is wrapped in quotes below, so spaces are allowed there. The binding is
                // unquoted, so it must be a single token.
                if (HasUnsafeArgumentCharacters(aBinding, false) || HasUnsafeArgumentCharacters(user, true))
                {
                    LogFile.Out("ERROR: Invalid URL binding or user: " + aBinding + " " + user);
                    return false;
                }

                string argument = "http add urlacl url=" + aBinding + " user=\"" + user + "\"";
                string command = GetCommandFullPath("netsh.exe");

                LogFile.Out($"Add HTTPs binding: {command} {argument}");

                string message = string.Empty;

                int exitCode = RunProcessCommand(command, argument, ref message);

                LogFile.Out(message);

                if ((!message.Contains("Error: 183")) && (exitCode == 0)) // any other code is a failure; -1: process terminated or has already exited
                {
                    isBindSuccessful = true;
                }
            }
            catch (Exception exception)
            {
                LogFile.Out("ERROR: " + exception.Message + Environment.NewLine + Environment.NewLine + exception);
            }

            return isBindSuccessful;
        }


        public string FindCertificateBinding(int aPort)
        {
            string reservation = string.Empty;

            try
            {
                string command = GetCommandFullPath("netsh.exe");
                string argument = "http show sslcert";

                LogFile.Out($"Find SSLCert binding: {command} {argument}");

                string message = string.Empty;


                int exitCode = RunProcessCommand(command, argument, ref message);

                // Matching is done only when the listing header text is present. Otherwise, or
                // when the run fails, the result stays empty.
                if ((message.Contains("SSL Certificate bindings")) && (exitCode != -1)) // -1: process terminated or has already exited
                {
                    var result = new Regex(@"(\b(([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}:" + aPort.ToString() + @")\b))");
                    reservation = result.Match(message).Value;
                }
            }
            catch (Exception exception)
            {
                LogFile.Out("Find URL binding exception :" + exception);
                reservation = "";
            }

            return reservation;
        }


        public bool AddCertificateBinding(int port, string certHash, string appid)
        {
            bool isBindSuccessful = false;

            try
            {
                if (HasUnsafeArgumentCharacters(certHash, false) || HasUnsafeArgumentCharacters(appid, false))
                {
                    LogFile.Out("ERROR: Invalid certificate hash or application id: " + certHash + " " + appid);
                    return false;
                }

                string ipaddress = "0.0.0.0";
                // MY is the personal certificate store. The hash must name a certificate held
                // there.
                string certstorename = "MY";

                string argument = "http add sslcert ipport=" +
                                                      ipaddress + ":" + port.ToString() +
                                                      " certhash=" + certHash +
                                                      " appid=" + appid +
                                                      " clientcertnegotiation=enable" +
                                                      " certstorename=" + certstorename;

                string command = GetCommandFullPath("netsh.exe");

                LogFile.Out($"Add Certificate Binding: {command} {argument}");

                string message = string.Empty;


                int exitCode = RunProcessCommand(command, argument, ref message);

                LogFile.Out(message);

                if ((!message.Contains("Error: 183")) && (exitCode == 0)) // any other code is a failure; -1: process terminated or has already exited
                {
                    isBindSuccessful = true;
                }
            }
            catch (Exception exception)
            {
                LogFile.Out("ERROR: " + exception.Message + Environment.NewLine + Environment.NewLine + exception);
            }

            return isBindSuccessful;
        }


        public bool RemoveCertificateBinding(int port)
        {
            bool isUnbindSuccessful = false;

            try
            {
                // Takes only the port, because the binding is always added with 0.0.0.0. An int
                // cannot break the argument line, so no character check is needed.
                string argument = "http del sslcert ipport=0.0.0.0:" + port.ToString();
                string command = GetCommandFullPath("netsh.exe");

                LogFile.Out($"Remove certificated binding: {command} {argument}");

                string message = string.Empty;

                int exitCode = RunProcessCommand(command, argument, ref message);

                LogFile.Out(message);

                if ((!message.Contains("Error: 183")) && (exitCode == 0)) // any other code is a failure; -1: process terminated or has already exited
                {
                    isUnbindSuccessful = true;
                }
            }
            catch (Exception exception)
            {
                LogFile.Out("ERROR: " + exception.Message + Environment.NewLine + Environment.NewLine + exception);
            }

            return isUnbindSuccessful;
        }


        /// <summary>
        /// Gets current assembly (Common.Installation).
        /// </summary>
        /// <returns>The assembly.</returns>
        public static Assembly GetCurrentAssemblyInfo()
        {
            try
            {
                // Any failure gives null, so callers must handle a null assembly.
                return Assembly.GetExecutingAssembly();
            }
            catch { }

            return null;
        }


        #endregion


    }
}
