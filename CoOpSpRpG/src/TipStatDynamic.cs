/*
 * Shows a named stat with a value/maximum label and a progress bar, optionally marked at a
 * threshold. The constructor picks the bar art by stat kind. One of the updateStat overloads must
 * run to set the fill width, label text and label offset; until then draw shows an empty bar and
 * the label "0". The fill width and the source width come from the same fraction, so the bar
 * reveals the left part of its art rather than squeezing it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TipStatDynamic : TipElement
    {
        Vector2 nameOffset;
        Vector2 valueOffset;

        Color color;
        public string name;
        public string value;
        public float fvalue;
        SpriteFont font;

        Rectangle progressDest;

        /// <summary>
        /// 254 is the full bar width in art pixels and matches progressSource's width.
        /// </summary>
        int progressMax = 254;
        int progressCurrent;
        Rectangle progressSource = new Rectangle(11, 456, 254, 17);
        Rectangle tresholdSource = new Rectangle(11, 542, 15, 19);
        float maxValue;
        int tresholdPos;

        bool hasTreshold;

        StatProgressType barType;

        public TipStatDynamic(string statName, StatProgressType barType)
        {
            source = new Rectangle(0, 307, 272, 48);
            order = 100;
            this.color = new Color(215, 252, 255, 174);
            name = statName;
            // fvalue is still 0 here, so the label reads "0" until updateStat runs.
            value = fvalue.ToString();
            nameOffset = new Vector2(12, 2);
            font = SCREEN_MANAGER.FF12reg;
            valueOffset = new Vector2(source.Width, 0);

            // Any other bar type keeps the heat art from the field initializer.
            switch (barType)
            {
                case StatProgressType.heat:
                    {
                        progressSource = new Rectangle(11, 456, 254, 17);
                        break;
                    }
                case StatProgressType.structure:
                    {
                        progressSource = new Rectangle(11, 485, 254, 17);
                        break;
                    }
                case StatProgressType.energy:
                    {
                        progressSource = new Rectangle(11, 514, 254, 17);
                        break;
                    }
            }
            this.barType = barType;
        }

        public void updateStat(float newValue, float newMaximum)
        {
            // This overload clears the threshold, so switching to it from the three-argument
            // overload hides the marker.
            hasTreshold = false;

            fvalue = newValue;
            maxValue = newMaximum;

            float per;

            // A maximum of 0 or less gives an empty bar instead of dividing by it.
            if (maxValue > 0)
            {
                per = newValue / maxValue;
            }
            else
            {
                per = 0;
            }

            value = newValue.ToString() + "/" + maxValue.ToString();
            // With 30 of 120, per is 0.25 and the fill is 63 pixels: 254 × 0.25 is 63.5,
            // truncated.
            progressCurrent = (int)(progressMax * per);
            progressSource.Width = (int)(progressMax * per);

            try
            {
                // Right-aligns the label 10 pixels from the edge. If measuring the string throws,
                // the label is placed at the right edge instead.
                valueOffset = new Vector2(source.Width - (font.MeasureString(value).X) - 10, 2);

            }
            catch
            {
                valueOffset = new Vector2(source.Width, 0);
            }
        }

        public void updateStat(float newValue, float newMaximum, float treshold)
        {
            hasTreshold = true;

            fvalue = newValue;
            maxValue = newMaximum;

            float per;

            if (maxValue > 0)
            {
                per = newValue / maxValue;
            }
            else
            {
                per = 0;
            }

            value = newValue.ToString() + "/" + maxValue.ToString();
            progressCurrent = (int)(progressMax * per);
            progressSource.Width = (int)(progressMax * per);
            // treshold is a fraction of the bar: 0.8 places the marker 203 pixels in.
            tresholdPos = (int)((float)progressMax * treshold);
            try
            {
                valueOffset = new Vector2(source.Width - (font.MeasureString(value).X) - 10, 2);

            }
            catch
            {
                valueOffset = new Vector2(source.Width, 0);
            }
        }


        public override void draw(Vector2 position, SpriteBatch batch)
        {
            batch.Draw(SCREEN_MANAGER.MenuArt[294], position, source, Color.White, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);

            // The fill begins 11 scaled pixels in and 25 down, matching the art's x of 11.
            batch.Draw(SCREEN_MANAGER.MenuArt[294], new Rectangle((int)(position.X) + (int)(11f * CONFIG.uiScale), (int)(position.Y) + (int)(25f * CONFIG.uiScale), (int)(progressCurrent * CONFIG.uiScale), 17), progressSource, Color.White);

            if (hasTreshold)
            {
                // The marker sits one pixel higher than the fill and is shifted right by the
                // scaled threshold position.
                batch.Draw(SCREEN_MANAGER.MenuArt[294], new Rectangle((int)(position.X) + (int)(11f * CONFIG.uiScale) + (int)(tresholdPos * CONFIG.uiScale), (int)(position.Y) + (int)(24f * CONFIG.uiScale), (int)(tresholdSource.Width * CONFIG.uiScale), (int)((float)tresholdSource.Height * CONFIG.uiScale)), tresholdSource, Color.White);
            }

            batch.DrawString(font, name, position + nameOffset, color, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
            batch.DrawString(font, value, position + valueOffset, CONFIG.textBrightColor, 0, new Vector2(0f, 0f), CONFIG.uiScale, SpriteEffects.None, 0);
        }
    }
}
