/*
 * Lays out a vertical stat panel for a design profile. The panel has a title bar with the profile
 * name centred in it, the added stat items stacked below in sorted order and, when cost is
 * non-empty, a "Total Cost" row with the cost value beneath it. Bar art is placed to the left of
 * position, ending at position.X. positionStats recomputes every layout point and runs whenever
 * position is set or a stat is added; setting cost only re-centres the cost text horizontally.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class DesignStatBar
    {
        string profileName;
        string _cost;
        Vector2 _position;
        Vector2 costBarPos;
        Vector2 nameBarPos;
        Vector2 nameTextPos;
        Vector2 costTextPos1;
        Vector2 costTextPos2;
        Vector2 costTopPos;
        Color nameColor;
        Color costColor1;
        Color costColor2;
        int lastOrder = 0;

        /// <summary>
        /// Vertical nudge applied to header and label text relative to their bars.
        /// </summary>
        const int textVertOffset = -4;
        
        public List<DesignStatItem> stats;

        public DesignStatBar(string name)
        {
            nameColor = new Color(230, 245, 255, 255);
            costColor1 = new Color(100, 143, 187, 255);
            costColor2 = new Color(132, 184, 236, 255);
            profileName = name;
            stats = new List<DesignStatItem>();
            _cost = "";
        }

        public Vector2 position
        {
            get { return _position; }
            set
            {
                _position = value;
                positionStats();
            }
        }

        /// <summary>
        /// Re-centres the value under the right-hand cost bar from the current position, keeping
        /// the Y set by the last positionStats.
        /// </summary>
        public string cost
        {
            get { return _cost; }
            set
            {
                _cost = value;
                costTextPos2.X = _position.X;
                costTextPos2.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarRight].Width / 2;
                try { costTextPos2.X -= SCREEN_MANAGER.FFSmall.MeasureString(_cost).X / 2f; } catch { }
                costTextPos2.X = (int)costTextPos2.X;
            }
        }

        /// <summary>
        /// The item's order is overwritten with a counter that rises on each call, and then the
        /// whole layout is rebuilt.
        /// </summary>
        public void addStat(DesignStatItem item)
        {
            item.order = lastOrder;
            lastOrder++;
            stats.Add(item);
            positionStats();
        }

        private void positionStats()
        {
            nameBarPos = _position;
            nameBarPos.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarTop].Width;
            nameTextPos = _position;
            nameTextPos.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarTop].Width / 2;
            // Centre is position.X minus half the bar width minus half the text width; e.g. X 400,
            // bar 200 and text 80 give 260. If MeasureString throws, for example on a character
            // the font lacks, the text stays at the bar's centre.
            try { nameTextPos.X -= SCREEN_MANAGER.FFMed.MeasureString(profileName).X / 2f; } catch { }
            nameTextPos.Y += textVertOffset;
            //order stats

            stats.Sort();
            Vector2 lastPos = _position;
            lastPos.Y += SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarTop].Height;
            foreach (DesignStatItem item in stats)
            {
                item.position = lastPos;
                lastPos.Y += item.height;
            }

            // The label row starts right after the last stat, and the value row sits below it by
            // the left bar's height.
            costTopPos = lastPos;
            costTextPos1 = lastPos;
            costTopPos.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarLeft].Width;
            lastPos.Y += SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarLeft].Height;
            costTextPos1.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarLeft].Width / 2;
            try { costTextPos1.X -= SCREEN_MANAGER.FFSmall.MeasureString("Total Cost").X / 2f; } catch { }
            costTextPos1.Y += textVertOffset;
            costTextPos1.X = (int)costTextPos1.X;

            costBarPos = lastPos;
            costTextPos2 = lastPos;
            costBarPos.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarRight].Width;
            costTextPos2.X -= SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarRight].Width / 2;
            try { costTextPos2.X -= SCREEN_MANAGER.FFSmall.MeasureString(_cost).X / 2f; } catch { }
            costTextPos2.X = (int)costTextPos2.X;
        }

        public void draw(SpriteBatch batch)
        {
            
            batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarTop], nameBarPos, Color.White);
            batch.DrawString(SCREEN_MANAGER.FFMed, profileName, nameTextPos, nameColor);

            foreach (DesignStatItem item in stats)
            {
                item.draw(batch);
            }

            // An empty cost hides the whole cost section.
            if (_cost != "")
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarLeft], costTopPos, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[(int)MenuArts.designBarRight], costBarPos, Color.White);
                batch.DrawString(SCREEN_MANAGER.FFSmall, "Total Cost", costTextPos1, costColor1);
                batch.DrawString(SCREEN_MANAGER.FFSmall, _cost, costTextPos2, costColor2);
            }
            batch.DrawString(SCREEN_MANAGER.FFMed, profileName, nameTextPos, nameColor);
        }
    }
}
