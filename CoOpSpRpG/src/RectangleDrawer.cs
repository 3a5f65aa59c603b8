/*
 * Debug view of a rectangle tree that draws a one-pixel white outline around every node, walking
 * from the root through all of its children.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class RectangleDrawer<T> : RectangleTree<T>
    {
        Texture2D pixel;

        public RectangleDrawer(GraphicsDevice graphicsDevice, Func<T, Rectangle> positionDelegate, Rectangle dimensions) : base(positionDelegate, dimensions)
        {
            // A 1x1 white texture, stretched to form each outline line.
            pixel = new Texture2D(graphicsDevice, 1, 1);
            pixel.SetData<Color>(new Color[] { Color.White });
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Draw(this.Root, spriteBatch);
        }

        private void Draw(RectangleTreeNode Root, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(pixel, new Rectangle(Root.Position.X, Root.Position.Y, 1, Root.Position.Height), Color.White);
            spriteBatch.Draw(pixel, new Rectangle(Root.Position.X, Root.Position.Y, Root.Position.Width, 1), Color.White);
            // Bottom and Right are one past the last row and column, so these two lines sit just
            // outside the node's area.
            spriteBatch.Draw(pixel, new Rectangle(Root.Position.X, Root.Position.Bottom, Root.Position.Width, 1), Color.White);
            spriteBatch.Draw(pixel, new Rectangle(Root.Position.Right, Root.Position.Y, 1, Root.Position.Height), Color.White);

            // Children are drawn after their parent, depth first; a node with null Children ends
            // that branch.
            if (Root.Children != null)
                foreach (var c in Root.Children)
                {
                    Draw(c, spriteBatch);
                }
        }
    }

}
