/*
 * Base for module animations that play when tripped. update holds the sheet at frame 0 until
 * running is set, plays it to endRunningFrame, and holds there while running stays set. It then
 * plays on to frame 89 and wraps to 0. running is cleared at the end of each update, so the owner
 * must set it every frame.
 */
using WaywardExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class TrippedModuleAnim : ModuleAnimation
    {
        protected SheetAnimation sheet;
        public bool running;
        protected int endRunningFrame = 79;

        public TrippedModuleAnim(Rectangle bounding)
        {

        }

        public override void update(float elapsed)
        {
            if (sheet.index == 0)
            {
                if (running)
                {
                    sheet.update(elapsed);
                }
            }
            else
            {
                if (sheet.index < endRunningFrame)
                {
                    sheet.update(elapsed);
                }
                else
                {
                    if (!running)
                    {
                        // With the default endRunningFrame of 79, the frames from 79 up to 89 play
                        // once running stops, and then the sheet wraps to 0.
                        if (sheet.index < 89)
                        {
                            sheet.update(elapsed);
                        }
                        else
                        {
                            sheet.index = 0;
                        }
                    }
                    else
                    {
                        // Pins the sheet at endRunningFrame, pulling it back if an update stepped
                        // past it.
                        sheet.index = endRunningFrame;
                    }
                }
            }
            running = false;
        }

        public override void drawOver(SpriteBatch batch)
        {
        }

        public override void drawUnderAdd(SpriteBatch batch)
        {
        }
    }
}
