using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// The extension methods that reach the game's own tables.
    /// </summary>
    public static partial class GenericExtensions
    {
        /// <summary>
        /// The module whose tile colour this is, or null.
        /// </summary>
        public static Module getModule(this Color color)
        {
            return TILEBAG.getModule(color);
        }
    }
}
