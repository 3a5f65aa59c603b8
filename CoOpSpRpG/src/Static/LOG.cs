/*
 * Works out the crash-log folder under the user's profile directory when init is called; if that
 * lookup throws, canlog is set to false instead.
 */
using System;
using System.Collections.Concurrent;

namespace CoOpSpRpG.Static
{
    public static class LOG
    {
        public static bool canlog = true;
        static string logPath;
        public static void init()
        {
            try
            {
                logPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/ZeroFallsCrashlog/";
            }
            catch
            {
                canlog = false;
            }
        }
    }
}
