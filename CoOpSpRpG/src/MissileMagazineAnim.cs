/*
 * Draws the loaded-missile sprite for a magazine module from animation sheet 15. The constructor
 * fixes the rotation angle, setType picks the sheet cell for the missile type, and drawUnder draws
 * that cell only while loaded is true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Runtime.Serialization.Formatters.Binary;

namespace CoOpSpRpG
{
    [Serializable()]
    public class MissileMagazineAnim: ModuleAnimation
    {
        /// <summary>
        /// Sheet cell for the current missile type; it starts at the 32 by 32 cell at (0, 128), the
        /// same cell as the standard type.
        /// </summary>
        Rectangle artSource;
        float rotationAngle;

        public bool loaded;

        public MissileMagazineAnim(byte r)
        {
            artSource = new Rectangle(0, 128, 32, 32);
            // Only rotation values 0, 1, 2 and 6 are mapped, with 6 giving -π/2; any other value
            // leaves the angle at 0.
            switch (r)
            {
                case 0:
                    rotationAngle = 0;
                    break;
                case 1:
                    rotationAngle = (float)(Math.PI / 2);
                    break;
                case 6:
                    rotationAngle =(float)(-Math.PI / 2);
                    break;
                case 2:
                    rotationAngle = (float)(Math.PI);
                    break;
            }
        }

        public void setType(MissileType type)
        {
            switch (type)
            {
                // Regular types sit in a row of 32 by 32 cells at Y 128, with X stepping by 32 per
                // type.
                case MissileType.standard:
                    artSource.X = 0;
                    artSource.Y = 128;
                    artSource.Width = 32;
                    artSource.Height = 32;
                    break;
                case MissileType.interdict:
                    artSource.X = 32;
                    artSource.Y = 128;
                    artSource.Width = 32;
                    artSource.Height = 32;
                    break;
                case MissileType.armorpiercing:
                    artSource.X = 64;
                    artSource.Y = 128;
                    artSource.Width = 32;
                    artSource.Height = 32;
                    break;

                // Siege types use larger 48 by 48 cells in a row at Y 368.
                case MissileType.seeker_siege:
                    artSource.X = 0;
                    artSource.Y = 368;
                    artSource.Width = 48;
                    artSource.Height = 48;
                    break;
                case MissileType.antimatter_siege:
                    artSource.X = 48;
                    artSource.Y = 368;
                    artSource.Width = 48;
                    artSource.Height = 48;
                    break;

                // Only X is reset here, so Y, width and height keep whatever the previous type
                // set.
                default:
                    artSource.X = 0;
                    break;
            }
        }
        public override void drawUnder(SpriteBatch batch)
        {
            if (loaded)
            {
                // The origin is Vector2.Zero, so the sprite turns about its top-left corner placed
                // at offset rather than about its centre.
                batch.Draw(SCREEN_MANAGER.AnimSheets[15], offset, artSource, Color.White, rotationAngle, Vector2.Zero, 1f, SpriteEffects.None, 0);
             }
        }


    }
}
