/*
 * Draws one NPC agent's card for a bar screen: portrait, frame, name and three side nubs for talk,
 * trade and invite, with labels that slide out leftward while the pointer is on the card. Setting
 * position computes the hit rectangles used by hover and getClick, so it must be set before either
 * runs. hover must run every frame with elapsed seconds, because it animates the shared reveal
 * fraction and places the labels that draw shows. getClick turns a click into an action code, and
 * the constructor and unload load and release the agent.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Management;

namespace CoOpSpRpG
{
    public class BarAgentDrawer
    {
        public NPCAgent agent;

        private Vector2 talkBoxSpot;
        private Vector2 tradeBoxSpot;
        private Vector2 inviteBoxSpot;

        /// <summary>
        /// Source rectangles start at zero width with the full label height; hover widens them to
        /// reveal the left part of each label texture.
        /// </summary>
        private Rectangle talkBoxSource;
        private Rectangle tradeBoxSource;
        private Rectangle inviteBoxSource;

        /// <summary>
        /// Label reveal fraction from 0 to 1, shared by all three labels.
        /// </summary>
        private float expandPercent;

        private Rectangle talkCollide;
        private Rectangle tradeCollide;

        private Rectangle recruitCollide;
        private Rectangle inspectCollide;

        private Rectangle entireCollide;

        public Vector2 position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                positionThings();
            }
        }

        private Vector2 _position;

        //positioning constants
        const int texYgap = 20;

        const int spaceAboveText = 12;

        static Vector2 nameOffset = new Vector2(32, 218);
        static Color nameColor = new Color(230, 245, 255, 255);

        static Vector2 talkNubOffset = new Vector2(203, 38);
        static Vector2 tradeNubOffset = new Vector2(203, 64);
        static Vector2 inviteNubOffset = new Vector2(203, 115);

        /// <summary>
        /// Seconds for the labels to open fully: at 0.016 seconds per frame, expandPercent grows by
        /// 0.1, so it takes about ten frames.
        /// </summary>
        const float expandDuration = .16f;

        public BarAgentDrawer(NPCAgent a)
        {
            agent = a;
            agent.load();
            talkBoxSource = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[162].Height);
            tradeBoxSource = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[163].Height);
            inviteBoxSource = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[161].Height);
        }

        private void positionThings()
        {
            // Hit areas are fixed pixel offsets from the card's top-left corner; recruit and
            // inspect split the invite row side by side.
            talkCollide = new Rectangle((int)_position.X + 154, (int)_position.Y + 41, 56, 22);
            tradeCollide = new Rectangle((int)_position.X + 154, (int)_position.Y + 65, 56, 22);

            recruitCollide = new Rectangle((int)_position.X + 136, (int)_position.Y + 117, 51, 22);
            inspectCollide = new Rectangle((int)_position.X + 187, (int)_position.Y + 117, 20, 22);

            // The whole card area matches the frame texture, so hovering anywhere on the card
            // opens the labels.
            entireCollide = new Rectangle((int)_position.X, (int)_position.Y, SCREEN_MANAGER.MenuArt[151].Width, SCREEN_MANAGER.MenuArt[151].Height);
        }

        public void unload()
        {
            agent.unload();
        }

        public bool hover(Rectangle hoverSpot, float elapsed)
        {
            bool isHovering = false;
            if (hoverSpot.Intersects(entireCollide))
            {
                isHovering = true;
                expandPercent += elapsed / expandDuration;
                if (expandPercent > 1)
                    expandPercent = 1;
            }
            else
            {
                expandPercent -= elapsed / expandDuration;
                if (expandPercent < 0)
                    expandPercent = 0;
            }

            // Each label keeps its right edge at its nub and grows leftward: a label 100 wide at
            // expandPercent 0.5 is drawn 50 pixels left of the nub, showing its first 50 pixels.
            int curX = (int)(SCREEN_MANAGER.MenuArt[162].Width * expandPercent);
            talkBoxSpot = _position + talkNubOffset;
            talkBoxSpot.X -= curX;
            talkBoxSpot.Y += 4;
            talkBoxSource.Width = curX;

            if (agent.hasShop)
            {
                curX = (int)(SCREEN_MANAGER.MenuArt[163].Width * expandPercent);
                tradeBoxSpot = _position + tradeNubOffset;
                tradeBoxSpot.X -= curX;
                tradeBoxSpot.Y += 4;
                tradeBoxSource.Width = curX;
            }

            if (agent.canJoin)
            {
                // Agents already in the team use a different invite label, and that label's width
                // sets the reveal instead.
                if (PLAYER.currentGame.team.names.Contains(agent.name))
                {
                    curX = (int)(SCREEN_MANAGER.MenuArt[160].Width * expandPercent);
                    inviteBoxSpot = _position + inviteNubOffset;
                    inviteBoxSpot.X -= curX;
                    inviteBoxSpot.Y += 2;
                    inviteBoxSource.Width = curX;
                }
                else
                {
                    curX = (int)(SCREEN_MANAGER.MenuArt[161].Width * expandPercent);
                    inviteBoxSpot = _position + inviteNubOffset;
                    inviteBoxSpot.X -= curX;
                    inviteBoxSpot.Y += 2;
                    inviteBoxSource.Width = curX;

                    // Shows the tooltip over the recruit area only when the team has no open slots
                    // and no other tooltip is already set.
                    if (hoverSpot.Intersects(recruitCollide) && PLAYER.currentGame.team.openSlots <= 0 && SCREEN_MANAGER.toolTip == null)
                    {
                        SCREEN_MANAGER.toolTip = new ToolTip();
                        SCREEN_MANAGER.toolTip.position = new Vector2(hoverSpot.X, hoverSpot.Y);
                        SCREEN_MANAGER.toolTip.tip = "Recruit";
                        SCREEN_MANAGER.toolTip.description = "You can't recruit any more crew until you unlock another cloning vat or dismiss an existing crew member. After you leave the station this agent will be waiting for you at the bar in your home base.";
                    }
                }
            }

            return isHovering;
        }

        /// <summary>
        /// Returns 0 for nothing, 1 for talk, 2 for trade, 3 for the recruit area on an agent
        /// already in the team, 4 for recruit with an open slot, and 5 for inspect when the agent
        /// has a crew template. The tests run in that order and the first hit wins.
        /// </summary>
        public int getClick(Rectangle hoverSpot)
        {
            if (hoverSpot.Intersects(talkCollide))
                return 1;
            if (agent.hasShop && hoverSpot.Intersects(tradeCollide))
                return 2;
            if (agent.canJoin)
            {
                // The else binds to the inner team check: a recruit hit with no open slots returns
                // nothing here and falls through to the inspect test.
                if (hoverSpot.Intersects(recruitCollide))
                    if (PLAYER.currentGame.team.names.Contains(agent.name))
                        return 3;
                    else if (PLAYER.currentGame.team.openSlots > 0)
                        return 4;
                if (hoverSpot.Intersects(inspectCollide) && agent.crewTemplate != null)
                    return 5;
            }

            return 0;
        }

        public void draw(SpriteBatch batch)
        {
            // The portrait is drawn before the frame, so the frame lies over it.
            if (agent.pLarge != null)
                batch.Draw(agent.pLarge, position, Color.White);

            batch.Draw(SCREEN_MANAGER.MenuArt[151], position, Color.White);

            batch.DrawString(SCREEN_MANAGER.FFMed, agent.name, position + nameOffset, nameColor);
            // Nub art changes with state: talk with a quest, trade with a shop, invite with join
            // and team membership.
            if (agent.hasQuest())
                batch.Draw(SCREEN_MANAGER.MenuArt[156], position + talkNubOffset, Color.White);
            else
                batch.Draw(SCREEN_MANAGER.MenuArt[155], position + talkNubOffset, Color.White);

            if (agent.hasShop)
                batch.Draw(SCREEN_MANAGER.MenuArt[157], position + tradeNubOffset, Color.White);
            else
                batch.Draw(SCREEN_MANAGER.MenuArt[158], position + tradeNubOffset, Color.White);

            if (agent.canJoin)
            {
                if (PLAYER.currentGame.team.names.Contains(agent.name))
                    batch.Draw(SCREEN_MANAGER.MenuArt[152], position + inviteNubOffset, Color.White);
                else
                    batch.Draw(SCREEN_MANAGER.MenuArt[153], position + inviteNubOffset, Color.White);
            }
            else
                batch.Draw(SCREEN_MANAGER.MenuArt[154], position + inviteNubOffset, Color.White);

            // Labels draw only while partly open, using the rectangles hover last computed; the
            // recruit label is tinted dark gray when the team is full.
            if (expandPercent > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[162], talkBoxSpot, talkBoxSource, Color.White);
                if (agent.hasShop)
                    batch.Draw(SCREEN_MANAGER.MenuArt[163], tradeBoxSpot, tradeBoxSource, Color.White);
                if (agent.canJoin)
                {
                    if (PLAYER.currentGame.team.names.Contains(agent.name))
                        batch.Draw(SCREEN_MANAGER.MenuArt[160], inviteBoxSpot, inviteBoxSource, Color.White);
                    else if (PLAYER.currentGame.team.openSlots > 0)
                        batch.Draw(SCREEN_MANAGER.MenuArt[161], inviteBoxSpot, inviteBoxSource, Color.White);
                    else
                        batch.Draw(SCREEN_MANAGER.MenuArt[161], inviteBoxSpot, inviteBoxSource, Color.DarkGray);
                }
            }
        }
    }
}
