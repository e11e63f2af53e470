/*
 * Declares bindings to a native library that reports processes for a file path or for files
 * registered under a named monitoring session, and checks an executable's signature. Results are
 * copied into caller-allocated ProcessResult arrays.
 */
using System.Runtime.InteropServices;

namespace Drarivel.Updates.Client.Internals.Adapter
{
    public class InternalsAdapter
    {
        private const int CCH_RM_MAX_APP_NAME = 255;

        public static class NativeMethods
        {
            /// <summary>
            /// BestFitMapping is off, so characters with no ANSI equivalent are not swapped for
            /// look-alike characters.
            /// </summary>
            [DllImport("DrarivelUpdatesClientInternals.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern int ProcessesUsingFile([MarshalAs(UnmanagedType.LPStr)] string filePath, [In, Out] ProcessResult[] buffer, int bufferSize);

            [DllImport("DrarivelUpdatesClientInternals.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern bool DestroyMonitoringSession([MarshalAs(UnmanagedType.LPStr)] string sessionName);

            [DllImport("DrarivelUpdatesClientInternals.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern bool CreateMonitoringSession([MarshalAs(UnmanagedType.LPStr)] string sessionName);

            [DllImport("DrarivelUpdatesClientInternals.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern bool RegisterMonitoringFiles([MarshalAs(UnmanagedType.LPStr)] string sessionName, string[] fileNames, int namesCounter);

            [DllImport("DrarivelUpdatesClientInternals.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern int RetrieveBlockers([MarshalAs(UnmanagedType.LPStr)] string sessionName, [In, Out] ProcessResult[] buffer, int bufferSize);

            [DllImport("DrarivelUpdatesClientInternals.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern bool ValidateSignature([MarshalAs(UnmanagedType.LPStr)] string executablePath);
        }

        /// <summary>
        /// Fields marshal sequentially, so their order must match the native struct.
        /// </summary>
        public struct ProcessResult
        {
            public int processId;
            /// <summary>
            /// Each string is an inline 256-char ANSI buffer, so it holds at most 255 characters
            /// before the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string appName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string serviceShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string applicationType; 
        }
    }
}
