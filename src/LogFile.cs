using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Mimera.Common.Installation
{
    /// <summary>
    /// The library's own log file. Every line is appended with a time stamp, and writes from
    /// several threads are serialised. The file is the process name plus .log in LogDirectory
    /// until SetLogFileName names another.
    /// </summary>
    public static class LogFile
    {
        private static readonly object mLock = new object();
        private static readonly List<string> mIgnoreMethodNames = new List<string>();
        /// <summary>
        /// The value that follows a name holding "password", after '=', ':' or a space, up to the
        /// next separator.
        /// </summary>
        private static readonly Regex mPasswordFilter =
            new Regex(@"(\w*password\w*[""']?\s*[=:\s]\s*[""']?)([^\s;,""']+)", RegexOptions.IgnoreCase);
        private static string mLogDirectory = Path.GetTempPath();
        private static string mLogFileName = Process.GetCurrentProcess().ProcessName + ".log";

        public static string LogDirectory
        {
            get { return mLogDirectory; }
            set { mLogDirectory = value; }
        }

        public static bool UseFilter { get; set; } = true;

        /// <summary>
        /// Takes a full path, or a file name that is then kept inside LogDirectory.
        /// </summary>
        public static void SetLogFileName(string logFileName)
        {
            mLogFileName = logFileName;
        }

        public static void AddIgnoreMethodName(string methodName)
        {
            lock (mLock)
            {
                if (!mIgnoreMethodNames.Contains(methodName))
                {
                    mIgnoreMethodNames.Add(methodName);
                }
            }
        }

        /// <summary>
        /// Hides the values of passwords, e.g. "Password=secret" becomes "Password=******".
        /// </summary>
        public static string ApplyLogFilter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return mPasswordFilter.Replace(text, m => m.Groups[1].Value + new string('*', 6));
        }

        /// <summary>
        /// Names the method that many frames above the caller, skipping the frames of LogFile and
        /// the names given to AddIgnoreMethodName. Returns "" when the stack is not that deep.
        /// </summary>
        public static string GetTheMethodName(int level)
        {
            var frames = new StackTrace().GetFrames() ?? new StackFrame[0];
            int found = 0;
            foreach (var frame in frames)
            {
                var method = frame.GetMethod();
                if (method == null || method.DeclaringType == typeof(LogFile))
                {
                    continue;
                }

                lock (mLock)
                {
                    if (mIgnoreMethodNames.Contains(method.Name))
                    {
                        continue;
                    }
                }

                if (++found == level)
                {
                    return method.Name;
                }
            }

            return string.Empty;
        }

        public static void Out(string message)
        {
            Write(message);
        }

        public static void Out(string message, int stackLevel, bool addMethodName)
        {
            if (addMethodName)
            {
                message = GetTheMethodName(stackLevel) + ": " + message;
            }

            Write(message);
        }

        private static void Write(string message)
        {
            lock (mLock)
            {
                try
                {
                    string file = Path.Combine(mLogDirectory ?? string.Empty, mLogFileName);
                    string folder = Path.GetDirectoryName(file);
                    if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("ERROR: Could not write to the log file: " + ex.Message + Environment.NewLine + message);
                }
            }
        }
    }
}
