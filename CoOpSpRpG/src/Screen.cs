/*
 * Base screen type that keeps a name and an overlay flag; its lifecycle, input, update and draw
 * hooks do nothing here, so subclasses override only the ones they need.
 */
using System;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Color = Microsoft.Xna.Framework.Color;

namespace CoOpSpRpG
{
    public class Screen
    {
        public String Name { get; set; }
        public bool isOverlay = false;

        /// <summary>
        /// The graphics device argument is accepted but not stored; only the name is kept.
        /// </summary>
        public Screen(GraphicsDevice device, String name)
        {
            Name = name;
        }
        ~Screen()
        {
        }

        /// <summary>
        /// Reports success without doing any setup.
        /// </summary>
        public virtual bool Init()
        {
            return true;
        }
        public virtual void resize() { }
        public virtual void Shutdown()
        {

        }

        public virtual void Update(float elapsed) { }
        public virtual void UpdateInput(float elapsed) { }

        public virtual void Draw(GameTime gameTime, SpriteBatch batch) { }
    }
}
