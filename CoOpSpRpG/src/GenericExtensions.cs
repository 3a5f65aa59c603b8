using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Extension methods the game calls on framework types.
    /// </summary>
    public static partial class GenericExtensions
    {
        static readonly FieldInfo sortModeField = typeof(SpriteBatch).GetField("_sortMode", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo effectField = typeof(SpriteBatch).GetField("_effect", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo batcherField = typeof(SpriteBatch).GetField("_batcher", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo setupMethod = typeof(SpriteBatch).GetMethod("Setup", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Draws the sprites queued so far with the current device state and effect technique,
        /// and keeps the batch open, so the caller can change state for the sprites that follow.
        /// </summary>
        public static void ForceFlush(this SpriteBatch batch)
        {
            SpriteSortMode sortMode = (SpriteSortMode)sortModeField.GetValue(batch);
            if (sortMode == SpriteSortMode.Immediate)
            {
                return;
            }
            setupMethod.Invoke(batch, null);
            object batcher = batcherField.GetValue(batch);
            batcher.GetType().GetMethod("DrawBatch").Invoke(batcher, new object[] { sortMode, effectField.GetValue(batch) });
        }

        /// <summary>
        /// XNA's all-optional Draw: a destination rectangle, when given, takes the place of
        /// position and scale; missing values default to no offset, unit scale and white.
        /// </summary>
        public static void Draw(this SpriteBatch batch, Texture2D texture, Vector2? position = null, Rectangle? destinationRectangle = null, Rectangle? sourceRectangle = null,
            Vector2? origin = null, float rotation = 0, Vector2? scale = null, Color? color = null, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0)
        {
            if (destinationRectangle.HasValue)
            {
                batch.Draw(texture, destinationRectangle.Value, sourceRectangle, color ?? Color.White, rotation, origin ?? Vector2.Zero, effects, layerDepth);
            }
            else
            {
                batch.Draw(texture, position ?? Vector2.Zero, sourceRectangle, color ?? Color.White, rotation, origin ?? Vector2.Zero, scale ?? Vector2.One, effects, layerDepth);
            }
        }

        extension(Color)
        {
            /// <summary>
            /// Black with zero alpha, as XNA named it.
            /// </summary>
            public static Color TransparentBlack => Color.Transparent;
        }
    }
}
