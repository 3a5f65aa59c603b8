/*
 * A vertical drop-down list: a top strip, then one stacked box per text option, with hover
 * highlighting, tooltips and click selection. Each addOption call appends an option and rebuilds
 * the whole layout in prepareDraw, so boxes, glowBoxes and drawPoses match the options list after
 * every add. hover records which row glows and pushes that row's tooltip into
 * SCREEN_MANAGER.toolTip. processClick records the selected option. draw highlights the hovered
 * row, or the selected row when nothing is hovered. Layout is computed from position only when an
 * option is added, so moving position later has no visible effect until the next add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public class DropDown
    {

        public Vector2 position;
        public Vector2 offset;
        private List<String> options;
        private Vector2[] drawPoses;
        
        private Dictionary<String, ToolTip> tips;
        private int numNodes;
        private String selected;
        static Color selectCol = new Color(107, 65, 19);
        private bool glow;
        private int glowIndex;

        ScaleBox[] boxes;
        ScaleBox[] glowBoxes;
        ScaleBox topLine;

        private Color color;

        /// <summary>
        /// The coordinates are truncated to whole pixels, so every box and text position derived
        /// from them also starts on an integer pixel.
        /// </summary>
        public DropDown(Vector2 pos)
        {
            position = pos;
            position.X = (int)position.X;
            position.Y = (int)position.Y;
            options = new List<string>();
            tips = new Dictionary<string, ToolTip>();
            color = new Color(100, 143, 187, 255);
        }

        /// <summary>
        /// Adding the same text twice appends a second row, but both rows share one dictionary
        /// entry, so both show the later tooltip. Every add rebuilds all rows.
        /// </summary>
        public void addOption(String opt, ToolTip tip = null)
        {
            numNodes++;
            options.Add(opt);
            tips[opt] = tip;		    

            prepareDraw();

        }

        /// <summary>
        /// Text that is not among the options is ignored, and the previous selection stays.
        /// </summary>
        public void select(String selection)
        {
            if (options.Contains(selection))
            {
                selected = selection;
            }
        }

        private void prepareDraw()
        {

            // The widest option sets one common width for every row, with 100 as the minimum;
            // options measuring 80 and 130 give 130. If measuring throws, the width is reset to
            // 10, and later options can still raise it.
            int stringlen = 100;

            foreach (String s in options)
            {
                try
                {
                    if (SCREEN_MANAGER.FFSmall.MeasureString(s).X > stringlen)
                    {
                        stringlen = (int)SCREEN_MANAGER.FFSmall.MeasureString(s).X;
                    }
                }
                catch
                {
                    stringlen = 10;
                }
            }

            drawPoses = new Vector2[options.Count];
            boxes = new ScaleBox[options.Count];
            glowBoxes = new ScaleBox[options.Count];

             // The top strip sits at position, and the first row begins directly below its height.
             topLine = new ScaleBox(SCREEN_MANAGER.MenuArt[81],
                SCREEN_MANAGER.MenuArt[82], SCREEN_MANAGER.MenuArt[83], true);
             topLine.position = position;
             topLine.width = stringlen;

             Vector2 pos = position;
             pos.Y += topLine.region.Height;

            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i] = new ScaleBox(SCREEN_MANAGER.MenuArt[78],
                    SCREEN_MANAGER.MenuArt[79], SCREEN_MANAGER.MenuArt[80], true);
                boxes[i].position = pos;
                boxes[i].width = stringlen;

                glowBoxes[i] = new ScaleBox(SCREEN_MANAGER.MenuArt[84],
                    SCREEN_MANAGER.MenuArt[85], SCREEN_MANAGER.MenuArt[86], true);
                glowBoxes[i].position = pos;
                glowBoxes[i].width = stringlen;

                try
                {
                    // X skips the scaled left cap, moves to the middle of the row width, then back
                    // by half the scaled text width. With cap 4, uiScale 1, row width 130 and text
                    // 80: pos.X + 4 + 65 - 40 = pos.X + 29. Y is raised by 5 scaled pixels.
                    // stringlen / 2 is an integer division done before scaling. If measuring
                    // throws, this entry stays at (0,0).
                    drawPoses[i] = new Vector2( 
                        pos.X + (int)(SCREEN_MANAGER.MenuArt[78].Width*CONFIG.uiScale) +
                        stringlen / 2 * CONFIG.uiScale - (int)(SCREEN_MANAGER.FFSmall.MeasureString(options[i]).X / 2f*CONFIG.uiScale),
                        pos.Y-(int)(5*CONFIG.uiScale));
                    drawPoses[i].X = (int)drawPoses[i].X;
                    drawPoses[i].Y = (int)drawPoses[i].Y;
                }
                catch { }


                // Advancing by each row's own height stacks the rows without gaps.
                pos.Y += boxes[i].region.Height;

                
            }
        }



        #region hover and click

        /// <summary>
        /// Rows are hit-tested in order, and the first hit wins. The tooltip is placed 5 pixels
        /// right of the row, at the cursor's Y. Its position is set only when it replaces a
        /// different tip, so it stays put while the cursor moves within one row. A miss, or a hit
        /// on a row whose tooltip is null, clears the global tooltip. Before any option exists, the
        /// method returns with glow false.
        /// </summary>
        public void hover(Rectangle clickPos)
        {
            glow = false;
            ToolTip drawTip = null;
            Vector2 drawTipPosition = Vector2.Zero;
            if (boxes == null)
            {
                return;
            }

            for (int i = 0; i < boxes.Length; i++)
            {
                if (clickPos.Intersects(boxes[i].region))
                {
                    drawTip = tips[options[i]];
                    drawTipPosition = new Vector2(boxes[i].region.X + boxes[i].region.Width + 5, clickPos.Y);
                    glowIndex = i;
                    glow = true;
                    break;
                }
            }

            if (drawTip != null)
            {
                if (SCREEN_MANAGER.toolTip != drawTip)
                {
                    drawTip.position = drawTipPosition;
                    SCREEN_MANAGER.toolTip = drawTip;
                }
            }
            else
            {
                SCREEN_MANAGER.toolTip = null;
            }
            return;
        }

        /// <summary>
        /// Same hit test as the other overload, but the tooltip goes 5 pixels right of the given
        /// point. The Z component is not used.
        /// </summary>
        public void hover(Rectangle clickPos, Vector3 tooltipPos)
        {
            glow = false;
            ToolTip drawTip = null;
            Vector2 drawTipPosition = Vector2.Zero;
            if (boxes == null)
            {
                return;
            }

            for (int i = 0; i < boxes.Length; i++)
            {
                if (clickPos.Intersects(boxes[i].region))
                {
                    drawTip = tips[options[i]];
                    drawTipPosition = new Vector2(tooltipPos.X + 5, tooltipPos.Y);
                    glowIndex = i;
                    glow = true;
                    break;
                }
            }

            if (drawTip != null)
            {
                if (SCREEN_MANAGER.toolTip != drawTip)
                {
                    drawTip.position = drawTipPosition;
                    SCREEN_MANAGER.toolTip = drawTip;
                }
            }
            else
            {
                SCREEN_MANAGER.toolTip = null;
            }
            return;
        }

        /// <summary>
        /// Returns "" if no option was ever added. Returns null when the click misses every row.
        /// Otherwise returns the first row hit, which also becomes the selection.
        /// </summary>
        public String processClick(Rectangle clickPos)
        {
            if (boxes == null)
            {
                return "";
            }
            String result = null;

            for (int i = 0; i < boxes.Length; i++)
            {
                if (clickPos.Intersects(boxes[i].region))
                {
                    result = options[i];
                    selected = options[i];
                    return result;
                }
            }
            return result;
        }

        #endregion


        /// <summary>
        /// Nothing is drawn before the first option is added. While a row is hovered, only that row
        /// glows. Otherwise the selected row glows. Text is drawn in a second pass so it lies above
        /// all boxes.
        /// </summary>
        public void draw(SpriteBatch batch)
        {
            if (topLine != null)
            {
                topLine.draw(batch, Color.White);
                for (int i = 0; i < boxes.Length; i++)
                {
                    if ((!glow && options[i] == selected) || (glow && i == glowIndex))
                    {
                        glowBoxes[i].draw(batch, Color.White);
                    }
                    else
                    {
                        boxes[i].draw(batch, Color.White);
                    }
                }

                for (int i = 0; i < boxes.Length; i++)
                {
                    batch.DrawString(SCREEN_MANAGER.FFSmall, options[i], drawPoses[i], color,0f,Vector2.Zero,CONFIG.uiScale,SpriteEffects.None,0f);
                }
            }

        }

    }
}
