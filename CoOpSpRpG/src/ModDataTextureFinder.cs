/*
 * Finds effects, models and textures for the game. Names ending in ".png" are read straight from
 * disk, or from the data folders if the path is missing. All other names go through a content
 * manager rooted at "Content", created on first use. Textures read from png files are tracked so
 * that Unload or Dispose can release them along with the content manager's assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG
{
    public class ModDataTextureFinder : TextureFinder, IDisposable
    {
        /// <summary>
        /// Holds every texture read from a png file here. These bypass the content manager, so only
        /// this list lets them be disposed.
        /// </summary>
        private List<Texture2D> allocatedMemory = new List<Texture2D>();
        private ContentManager content;

        public Effect findEffect(string search)
        {
            if (content == null)
            {
                // Each find method repeats this lazy creation, so any of them may be called first.
                content = new ContentManager(SCREEN_MANAGER.game.Services);
                content.RootDirectory = "Content";
            }
            return content.Load<Effect>(search);
        }

        public Model findModel(string search)
        {
            if (content == null)
            {
                content = new ContentManager(SCREEN_MANAGER.game.Services);
                content.RootDirectory = "Content";
            }
            return content.Load<Model>(search);
        }

        public Texture2D findTexture(string search)
        {
            if (search.EndsWith(".png")) //will search if path doens't exist...
            {
                if (File.Exists(search))
                {
                    Texture2D result = SCREEN_MANAGER.readTexFromPng(search);
                    allocatedMemory.Add(result);
                    return result;
                }
                else//extra folders
                {
                    // Only the file name is kept and searched recursively in each data folder in
                    // order, and the first match in the first folder wins. For example,
                    // "a/b/ship.png" matches any "ship.png" below a folder.
                    string child = Path.GetFileName(search);
                    foreach (string folder in DATA_FOLDER.folders)
                    {
                        string[] found = Directory.GetFiles(folder, child, SearchOption.AllDirectories);
                        if (found.Length > 0)
                        {
                            Texture2D result = SCREEN_MANAGER.readTexFromPng(found[0]);
                            allocatedMemory.Add(result);
                            return result;
                        }
                    }
                }
            }
            else
            {
                if (content == null)
                {
                    content = new ContentManager(SCREEN_MANAGER.game.Services);
                    content.RootDirectory = "Content";
                }
                return content.Load<Texture2D>(search);
            }
            // Reached only for a png found nowhere, so the caller gets null rather than an
            // exception.
            return null;
        }

        public void Unload()
        {
            if (content != null)
            {
                // Unload keeps the manager for reuse, while Dispose sets it to null so a later
                // find builds a new one.
                content.Unload();
            }
            foreach (Texture2D tex in allocatedMemory)
            {
                tex.Dispose();
            }
            allocatedMemory.Clear();
        }

        ~ModDataTextureFinder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <param name="disposing">True for manual dealocation, false for auto on destruction</param>
        public void Dispose(Boolean disposing)
        {
            if (content != null)
            {
                content.Unload();
                content = null;
            }
            foreach (Texture2D tex in allocatedMemory)
            {
                tex.Dispose();
            }
            allocatedMemory.Clear();
        }
    }
}
