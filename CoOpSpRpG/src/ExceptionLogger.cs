/*
 * Writes an exception's message, source, stack trace and target method, under a caller-given
 * label, to a new numbered text file in a logs folder under the working directory. It creates the
 * folder if needed, then reports the file path as an alert and a chat event.
 */
using System;

using System.IO;

namespace CoOpSpRpG
{
    class ExceptionLogger
    {

        Exception e;
        string source;

        public ExceptionLogger(Exception ex, string type)
        {
            this.e = ex;
            this.source = type;
        }

        public void DoLog()
        {
			string folder = System.IO.Directory.GetCurrentDirectory() + "/logs/";
			if (!System.IO.Directory.Exists(folder))
			{
				System.IO.Directory.CreateDirectory(folder);
			}

			int i = 1;
			string path = folder + "crashlog" + i + ".bin";

			// Takes the first unused index, so each call leaves earlier crash logs in place.
			while (System.IO.File.Exists(path))
			{
				i++;
				path = folder + "crashlog" + i + ".bin";
			}

			using (FileStream fs = new FileStream(path, FileMode.Create))
			{
				using (StreamWriter sw = new StreamWriter(fs))
				{
					sw.WriteLine("Crash caused by: " + source);
					sw.WriteLine(e.Message);
					sw.WriteLine(e.Source);
					sw.WriteLine(e.StackTrace);
					sw.WriteLine(e.TargetSite);
				}
			}

			SCREEN_MANAGER.alerts.Enqueue("Crash report logged to " + path);
			SCREEN_MANAGER.widgetChat.AddMessage("Crash report logged to " + path, MessageTarget.Event);
        }
    }
}
