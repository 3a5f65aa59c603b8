/*
 * Builds the tutorial catalogue from disk and hands it to the widget resources. Each directory
 * under Tutorials in the working directory is a category, and each directory inside a category is
 * one tutorial. That tutorial is built from its first XML file and its folder path. Tutorials are
 * grouped into lists keyed by category folder name. A status line goes to the caller's message
 * queue first, and every call replaces the whole dictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml;


namespace CoOpSpRpG.Static
{
    public static class TUTORIAL_BAG
    {
        public static Dictionary<string, List<TutorialTemplate>> categories;
        /// <summary>
        /// Establishess paths for loading - Checks for all avaible Tutorial Instances
        /// </summary>
        public static void Init(ConcurrentQueue<string> messageQueue)
        {
            string FolderPath = Path.Combine(Directory.GetCurrentDirectory(), "Tutorials");

            categories = new Dictionary<string, List<TutorialTemplate>>();
            messageQueue.Enqueue("Loading Tutorials");
            // Loose files directly under Tutorials are ignored; only subdirectories become
            // categories.
            var folders = Directory.GetDirectories(FolderPath);//Get Folder [CLASS NAMES]
            foreach (var folder in folders)
            {
                var FolderName = new DirectoryInfo(folder).Name;
                var instances = Directory.GetDirectories(folder);

                foreach (var instance in instances)
                {
                    var pathname = new DirectoryInfo(instance).Name;

                    // The pattern also matches extensions that merely start with xml; only the
                    // first file returned is read.
                    string[] files = Directory.GetFiles(instance, "*.xml*");

                    XmlDocument parentdocs = new XmlDocument();
                    // A tutorial folder with no matching file still produces a template, built
                    // from an empty, unloaded XmlDocument.
                    if (files != null && files.Length > 0)
                    {
                        parentdocs.Load(files[0]);
                    }
                    TutorialTemplate tutorial = new TutorialTemplate(parentdocs,instance);

                    //---DO DIC IF KEY Missing
                    if (!categories.ContainsKey(FolderName))
                    {
                        // A category key is created only when its first tutorial is added, so a
                        // category folder with no tutorial subfolders never appears in the
                        // dictionary.
                        categories.Add(FolderName, new List<TutorialTemplate>());
                    }
                    //==============================ADD TO DIC
                    List<TutorialTemplate> category;
                    categories.TryGetValue(FolderName, out category);
                    category.Add(tutorial);
                }
            }
            // The finished dictionary is passed on as is, so the widget resources see the same
            // list objects kept here.
            SCREEN_MANAGER.widgetResources.LoadTutorials(categories);
        }
    }
}
