/*
 * Draws the missile lying in a launch tube from animation sheet 15 while loaded is true. A
 * constructor chooses a rotation angle and a homeOffset that moves the rotated sprite back into
 * the module's footprint, with separate offset tables for siege tubes and for self-loading or
 * plain tubes. setType then picks the sheet strip for the missile type.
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
    public class MissileTubeAnim: ModuleAnimation
    {
        /// <summary>
        /// Position correction added to offset when drawing; it is needed because the sprite
        /// rotates about its top-left corner.
        /// </summary>
        Vector2 homeOffset;
        float rotationAngle;

        Rectangle artSource;

        public bool loaded;

        /// <summary>
        /// In this siege constructor, when siege is false no case runs, and the tube draws
        /// unrotated at offset with no correction.
        /// </summary>
        public MissileTubeAnim(byte r,bool selfLoad,bool siege)
        {
            artSource = new Rectangle(0, 0, 32, 128);
            if (siege)
            {
                switch (r)
                {
                    case 0:
                        rotationAngle = 0;
                        homeOffset = new Vector2(16, 0);
                        break;
                    case 1:
                        // Example, once setType has picked a 48 by 208 siege strip: a quarter turn
                        // about the top-left spans x -208 to 0 and y 0 to 48. Adding (176, 32)
                        // moves it to x -32 to 176 and y 32 to 80.
                        rotationAngle = (float)(Math.PI / 2);
                        homeOffset = new Vector2(176, 32);
                        break;
                    case 6:
                        rotationAngle =(float)(-Math.PI / 2);
                        homeOffset = new Vector2(-112, 80);
                        break;
                    case 2:
                        rotationAngle = (float)(Math.PI);
                        homeOffset = new Vector2(64, 240);
                        break;
                }
    
            }
        }

        public MissileTubeAnim(byte r,bool selfLoad)
        {
            artSource = new Rectangle(0, 0, 32, 128);
            // Rotation values 0, 1, 2 and 6 are mapped as in the magazine; any other value leaves
            // the angle at 0 and homeOffset at zero.
            switch (r)
            {
                case 0:
                    rotationAngle = 0;
                    // For rotations 0 and 6 both branches give the same offset; only rotations 1
                    // and 2 differ between self-loading and plain tubes.
                    if (selfLoad)
                    {
                        homeOffset = new Vector2(0, 0);
                    }
                    else
                    {
                        homeOffset = new Vector2(0, 0);
                    }
                    break;
                case 1:
                    // A quarter turn of the 32 by 128 strip about its top-left covers x -128 to 0
                    // and y 0 to 32. Adding (128, 16) shifts it to x 0 to 128 and y 16 to 48,
                    // while (160, 16) puts it 32 further right.
                    rotationAngle = (float)(Math.PI / 2);
                    if (selfLoad)
                    {
                            homeOffset = new Vector2(160, 16);
                    }
                    else
                    {
                        homeOffset = new Vector2(128,16);

                    }
                    break;
                case 6:
                    // A -π/2 turn covers x 0 to 128 and y -32 to 0, so (-16, 48) places it at x
                    // -16 to 112 and y 16 to 48.
                    rotationAngle =(float)(-Math.PI / 2);
                    if (selfLoad)
                    {

                        homeOffset = new Vector2(-16, 48);
                    }
                    else
                    {
                        homeOffset = new Vector2(-16,48);

                    }
                    break;
                case 2:
                    // A half turn covers x -32 to 0 and y -128 to 0. Adding (48, 128) places it at
                    // x 16 to 48 and y 0 to 128; adding (32, 176) places it at x 0 to 32 and y 48
                    // to 176.
                    rotationAngle = (float)(Math.PI);
                    if (selfLoad)
                    {
                        homeOffset = new Vector2(32, 176);
                    }
                    else
                    {
                        homeOffset = new Vector2(48,128);
                    }
                    break;
            }
        }

        public void setType(MissileType type)
        {
            switch (type)
            {
                // Regular types are 32 by 128 strips at Y 0, with X stepping by 32 per type.
                case MissileType.standard:
                    artSource.X = 0;
                    artSource.Y = 0;
                    artSource.Width = 32;
                    artSource.Height = 128;
                    break;
                case MissileType.interdict:
                    artSource.X = 32;
                    artSource.Y = 0;
                    artSource.Width = 32;
                    artSource.Height = 128;
                    break;
                case MissileType.armorpiercing:
                    artSource.X = 64;
                    artSource.Y = 0;
                    artSource.Width = 32;
                    artSource.Height = 128;
                    break;

                // Siege types are wider and longer, 48 by 208, starting at Y 160.
                case MissileType.seeker_siege:
                    artSource.X = 0;
                    artSource.Y = 160;
                    artSource.Width = 48;
                    artSource.Height = 208;
                    break;
                case MissileType.antimatter_siege:
                    artSource.X = 48;
                    artSource.Y = 160;
                    artSource.Width = 48;
                    artSource.Height = 208;
                    break;

                // The default resets X and Y but keeps the previous width and height.
                default:
                    artSource.X = 0;
                    artSource.Y = 0;
                    break;
            }
        }
        public override void drawUnder(SpriteBatch batch)
        {
            if (loaded)
            {
                // Drawn at offset + homeOffset with a zero origin, so the rotation turns the strip
                // about that corner.
                batch.Draw(SCREEN_MANAGER.AnimSheets[15],offset+homeOffset, artSource, Color.White, rotationAngle, Vector2.Zero, 1f, SpriteEffects.None, 0);
             }
        }


    }
}
