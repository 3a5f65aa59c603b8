using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
    /// <summary>
    /// Texture finding class, allows us to load content from the @scavcontent/ folder without having access to the macro loads of the base game.
    /// </summary>
    public interface TextureFinder
    {
        /// <summary>
        /// Attempts to fetch a texture from the @scavcontent folder, correctly ignoring any extension.
        /// </summary>
        /// <param name="search">File path of image (relative to @scavcontent/, without extension).</param>
        /// <returns>A Texture2D object.</returns>
        Texture2D findTexture(string search);

        /// <summary>
        /// Attempts to fetch an effect from the @scavcontent folder, correctly ignoring any extension.
        /// </summary>
        /// <param name="search">File path of effect (relative to @scavcontent/, without extension).</param>
        /// <returns>A Effect object.</returns>
        Effect findEffect(string search);

        /// <summary>
        /// Attempts to fetch a model from the @scavcontent folder, correctly ignoring any extension.
        /// </summary>
        /// <param name="search">File path of model (relative to @scavcontent/, without extension).</param>
        /// <returns>A Model object.</returns>
        Model findModel(string search);

        /// <summary>
        /// Unloads the content in the content target.
        /// </summary>
        void Unload();
    }
}
