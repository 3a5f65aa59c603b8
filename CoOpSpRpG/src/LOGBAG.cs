/*
 * Holds a small catalog of log entries keyed by numeric id and loads their text from .tdb files.
 * init must run first to set the data folder path and fill the three parallel dictionaries, which
 * share the same keys. getLog reads a file line by line and word-wraps each line to the given
 * width. It keeps the result in a one-entry cache shared by both overloads; purge empties that
 * cache so the next call reads from disk again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public static class LOGBAG
    {
        //key: LogID
        //value: filename
        public static Dictionary<UInt32, string> fnames = new Dictionary<UInt32, string>();
        //key: LogID
        //value: Log title
        public static Dictionary<UInt32, string> names = new Dictionary<UInt32, string>();
        //key: LogID
        //value: Description
        public static Dictionary<UInt32, string> descriptions = new Dictionary<UInt32, string>();

        private static string datPath;

        public static void init()
        {
            datPath = System.IO.Directory.GetCurrentDirectory() + "/Data/";

            fnames[1] = "ZDEF";
            names[1] = "Readme";
            descriptions[1] = "Explains what you are looking at right now.";

            fnames[2] = "Z0002";
            names[2] = "SSC Everett's Coherence";
            descriptions[2] = "Log entry 1 for public documents on terminal 0 crew cabin D SSC Everett's Coherence.";

            fnames[3] = "Z0003";
            names[3] = "SSC Everett's Coherence";
            descriptions[3] = "Log entry 2 for public documents on terminal 0 crew cabin D SSC Everett's Coherence.";
        }

        /// <summary>
        /// Only fnames is checked, so names and descriptions must hold every key that fnames holds,
        /// as init ensures for ids 1 to 3; an unknown id yields null.
        /// </summary>
        public static LogEntryRev2 getNewFormatLogItem(UInt32 logID)
        {
            if (fnames.ContainsKey(logID))
                return new LogEntryRev2(fnames[logID],names[logID],descriptions[logID]);
            return null;
        }
        private static string log = null;
        private static string lastLog = "";
        private static string languageTag = "ENG";
        /// <summary>
        /// logid must be a key in fnames or the lookup throws; for id 2 the path is the data folder
        /// plus LOGENGZ0002.tdb. The first call for a file fills the cache and returns loading...,
        /// and the wrapped text comes back only from the next call with the same file while the
        /// cache is still set. A missing file leaves the cache null, so each call checks the disk
        /// again.
        /// </summary>
        public static string getLog(UInt32 logid, int maxWide)
        {
            string fileName = datPath + "LOG" + languageTag + fnames[logid] + ".tdb";
            if (log != null && fileName == lastLog)
                return log;
            lastLog = fileName;
            log = null;
            
            if (!System.IO.File.Exists(fileName))
                return "loading...";
            else
            {
                try
                {
                    using (System.IO.StreamReader sr = System.IO.File.OpenText(fileName))
                    {
                        log = "";
                        string s;
                        while ((s = sr.ReadLine()) != null)
                        {
                            log += SCREEN_MANAGER.wrapText(SCREEN_MANAGER.FFMed,s,maxWide);
                            log += "\n";
                        }
                    }
                }
                catch (Exception e)
                {
                    return "file read error:\n\n"+e.Message;
                }
            }
            return "loading...";
        }
        /// <summary>
        /// Searches every .tdb file in the data folder whose path contains the name; with several
        /// matches each one is read and the last one read wins. Here lastLog holds the bare name,
        /// not a full path.
        /// </summary>
        public static string getLog(string filename, int maxWide)
        {
            string fileName = "LOG" + languageTag + filename + ".tdb";
            if (log != null && fileName == lastLog)
                return log;
            lastLog = fileName;
            log = null;

            string[] allFiles = DATA_FOLDER.getFiles("*.tdb");
            bool oof = false;
            foreach (string name in allFiles)
            {
                if (name.Contains(fileName))
                {
                    oof = true;
                    try
                    {
                        using (System.IO.StreamReader sr = System.IO.File.OpenText(name))
                        {
                            log = "";
                            string s;
                            while ((s = sr.ReadLine()) != null)
                            {
                                log += SCREEN_MANAGER.wrapText(SCREEN_MANAGER.FFMed, s, maxWide);
                                log += "\n";
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        return "file read error:\n\n" + e.Message;
                    }
                }
            }

            if (!oof)
                return "File not found.";
            return "loading...";
        }
        public static void purge()
        {
            log = null;
        }
    }
}
