/*
 * Runs a bar overlay screen that lists the NPC agents at the player's current location alongside
 * the player's hired crew, and lets the player talk to, hire, dismiss or inspect them. Init pauses
 * the current session, loads an optional backdrop, builds the agent and crew lists and lays
 * everything out; Shutdown unloads the backdrop and makes the matching unpause call. Each frame,
 * Update sends input either to the agent cards or to an open inventory overlay, and advances any
 * running conversation. Draw then renders the backdrop, panels, cards, overlay and cursor. Hiring
 * and dismissing move a card between the agents and crew lists and then re-run the whole layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;
using Lidgren.Network;

namespace CoOpSpRpG
{
    public class BarScreen : Screen
    {
        /// <summary>
        /// Input state from the previous updateInput call. Clicks and key actions fire when
        /// something was down then and is up now, so they trigger on release, not on press.
        /// </summary>
        private KeyboardState oldState;
        private MouseState oldMouse;
        private Keys[] oldKeys;

        private int screenWidth;
        private int screenHeight;
        private Rectangle screenRect;
        private Vector2 screenCenter;

        /// <summary>
        /// Software cursor: a 24x27 region of the cursor sheet, shifted up and left by 4 pixels so
        /// that its hotspot sits on the real mouse position.
        /// </summary>
        private Vector2 mouseOrigin = new Vector2(4, 4);
        private Vector2 mousePos = new Vector2();
        private Rectangle mouseSource = new Rectangle(0, 0, 24, 27);

        /// <summary>
        /// Each panel is a left cap, a stretched middle strip and a right cap. Box 1 holds bar
        /// agents; box 2 holds crew and is only laid out and drawn when it has cards.
        /// </summary>
        private Rectangle box1UnderLeft;
        private Rectangle box1UnderMid;
        private Rectangle box1UnderRight;

        private Rectangle box2UnderLeft;
        private Rectangle box2UnderMid;
        private Rectangle box2UnderRight;

        private Rectangle box1ButtonLeft;
        private Rectangle box1ButtonRight;

        private Rectangle box2ButtonLeft;
        private Rectangle box2ButtonRight;

        /// <summary>
        /// The cards actually shown: at most five from agents (box1) or crew (box2), starting at
        /// the matching scroll index.
        /// </summary>
        private List<BarAgentDrawer> box1Contents;
        private List<BarAgentDrawer> box2Contents;
        private int box1ScrollSpot = 0;
        private int box2ScrollSpot = 0;

        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);
        private static Color dim = new Color(0, 0, 0, 192);

        private Vector2 underlayOrigin;

        private ScreenOverlay inventoryOverlay;
        private Clickable close;

        private StationInfoRollout stationInfo;
        /// <summary>
        /// Full card lists. Hiring and dismissing move a card from one list to the other rather
        /// than creating a new one.
        /// </summary>
        private List<BarAgentDrawer> agents;
        private List<BarAgentDrawer> crew;

        /// <summary>
        /// Card under the mouse this frame. If several report a hover, the last one tested wins,
        /// and crew are tested after agents.
        /// </summary>
        private BarAgentDrawer hoverAgent;
        private int hoverSpot;

        /// <summary>
        /// Card whose conversation is running. While it is set, card input is skipped and no cards
        /// are drawn.
        /// </summary>
        private BarAgentDrawer activeConvo;

        /// <summary>
        /// A separate ContentManager is used so that Shutdown can unload just the backdrop.
        /// </summary>
        private ContentManager backdropLoader;
        private Texture2D backdrop;
        private Vector2 backDropOrigin;

        public BarScreen(GraphicsDevice device, string name) : base(device, name)
        {
            isOverlay = true;
        }

        public override bool Init()
        {
            // With the hardware cursor off, the OS cursor is hidden and Draw paints its own cursor
            // instead.
            if (!CONFIG.hardwareCursor)
            {
                SCREEN_MANAGER.game.IsMouseVisible = false;
            }
            else
            {
                SCREEN_MANAGER.game.IsMouseVisible = true;
            }
            hoverAgent = null;
            hoverSpot = 0;
            activeConvo = null;
            // The backdrop asset name comes from ScreenAccess.stringData. Any load failure leaves
            // backdrop null, which Draw treats as having no background.
            try
            {
                backdropLoader = new ContentManager(Game1.instance.Services);
                backdropLoader.RootDirectory = "Content";
                backdrop = backdropLoader.Load<Texture2D>(ScreenAccess.stringData);
                backDropOrigin = new Vector2(backdrop.Width / 2, backdrop.Height / 2);
            }
            catch
            {
                backdrop = null;
                backdropLoader = null;
            }
            // The session stays paused for as long as the screen is up; Shutdown calls unpause.
            PLAYER.currentSession.pause();
            try
            {
                // If building the lists throws, empty lists are used instead, so that layout,
                // input and drawing still work.
                getAgents();
            }
            catch
            {
                agents = new List<BarAgentDrawer>();
                crew = new List<BarAgentDrawer>();
            }
            // Layout has to run after the lists exist, because placeAgents and the close button
            // position both read agents and crew.
            positionThings();
            return base.Init();
        }

        public override void resize()
        {
            // Recomputes every position from the new viewport size.
            positionThings();
        }

        private void getAgents()
        {

            // This is an exact type check, so a subclass of BattleSessionSC would take the other
            // branch.
            if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                BattleSessionSC sesh = PLAYER.currentSession as BattleSessionSC;
                // If sesh.agents is null, agents and crew are both left empty.
                agents = new List<BarAgentDrawer>();
                crew = new List<BarAgentDrawer>();
                if (sesh.agents != null)
                {
                    foreach (NPCAgent a in sesh.agents)
                    {
                        BarAgentDrawer agent = new BarAgentDrawer(a);
                        agents.Add(agent);
                    }
                }
            }
            else
            {
                // Bar agents come from the tracker for this ship and grid. Any agent whose name
                // matches a team member's name is moved into crew.
                agents = PLAYER.currentGame.agentTracker.getBarAgents(PLAYER.currentShip.id, PLAYER.currentSession.grid);
                crew = new List<BarAgentDrawer>();
                foreach (string s in PLAYER.currentGame.team.names)
                {
                    if (s != null && s != "")
                    {
                        // The break ends the foreach right after the list is changed; without it,
                        // the next step of the enumeration would throw. It also means only the
                        // first card with a given name moves.
                        foreach (BarAgentDrawer bad in agents)
                        {
                            if (bad.agent.name == s)
                            {
                                agents.Remove(bad);
                                crew.Add(bad);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the visible slices from the scroll indices, then builds the panel rectangles and
        /// card positions. There are two stacked panels when any crew card is visible and one
        /// centred panel otherwise.
        /// </summary>
        private void placeAgents()
        {
            if (box1Contents == null)
            {
                box1Contents = new List<BarAgentDrawer>();
            }
            if (box2Contents == null)
            {
                box2Contents = new List<BarAgentDrawer>();
            }
            box1Contents.Clear();
            box2Contents.Clear();
            // Example: with scroll 0 and 7 agents, the cards at indices 0 to 4 are shown; with
            // scroll 5, only 5 and 6 are shown.
            for (int i = box1ScrollSpot; i < box1ScrollSpot + 5; i ++)
            {
                if (i < agents.Count)
                {
                    box1Contents.Add(agents[i]);
                }
            }

            for (int i = box2ScrollSpot; i < box2ScrollSpot + 5; i++)
            {
                if (i < crew.Count)
                {
                    box2Contents.Add(crew[i]);
                }
            }
            
            if (box2Contents.Count > 0)
            {
                // With crew present, the agents panel sits 180 pixels above the screen centre and
                // the crew panel 180 below it.
                Vector2 pos = screenCenter;
            
                pos.Y -= 180; 
            
                // The 1130-wide middle strip is centred horizontally. On a 1920-wide screen the
                // centre is 960, so X is 395; the caps are placed flush on either side using their
                // own widths.
                box1UnderMid = new Rectangle(
                    (int)pos.X - 565,
                    (int)pos.Y - SCREEN_MANAGER.MenuArt[146].Height / 2,
                    1130,
                    SCREEN_MANAGER.MenuArt[146].Height);

                box1UnderLeft = new Rectangle(
                    box1UnderMid.X - SCREEN_MANAGER.MenuArt[145].Width,
                    box1UnderMid.Y,
                    SCREEN_MANAGER.MenuArt[145].Width,
                    SCREEN_MANAGER.MenuArt[145].Height);

                box1UnderRight = new Rectangle(
                    box1UnderMid.X + 1130,
                    box1UnderMid.Y,
                    SCREEN_MANAGER.MenuArt[147].Width,
                    SCREEN_MANAGER.MenuArt[147].Height);
                
                // Centres a 250-tall card vertically in the strip. Cards then step right by 222
                // from X+16, so with X 395 they land at 411, 633, 855, 1077 and 1299.
                int y = box1UnderMid.Y + (SCREEN_MANAGER.MenuArt[146].Height - 250) / 2;
                int leftX = box1UnderMid.X + 16;
            
                for (int i = 0; i < box1Contents.Count; i ++)
                {
                    box1Contents[i].position = new Vector2(leftX, y);
                    leftX += 222;
                }

                
                pos = screenCenter;
            
                pos.Y += 180; 
            
                box2UnderMid = new Rectangle(
                    (int)pos.X - 565,
                    (int)pos.Y - SCREEN_MANAGER.MenuArt[146].Height / 2,
                    1130,
                    SCREEN_MANAGER.MenuArt[146].Height);

                box2UnderLeft = new Rectangle(
                    box2UnderMid.X - SCREEN_MANAGER.MenuArt[145].Width,
                    box2UnderMid.Y,
                    SCREEN_MANAGER.MenuArt[145].Width,
                    SCREEN_MANAGER.MenuArt[145].Height);

                box2UnderRight = new Rectangle(
                    box2UnderMid.X + 1130,
                    box2UnderMid.Y,
                    SCREEN_MANAGER.MenuArt[147].Width,
                    SCREEN_MANAGER.MenuArt[147].Height);
                
                y = box2UnderMid.Y + (SCREEN_MANAGER.MenuArt[146].Height - 250) / 2;
                leftX = box2UnderMid.X + 16;
            
                for (int i = 0; i < box2Contents.Count; i++)
                {
                    box2Contents[i].position = new Vector2(leftX, y);
                    leftX += 222;
                }
            }
            else
            {
                // Without visible crew, only box 1 is laid out, centred on the screen. The box 2
                // rectangles keep whatever values they held before, and Draw skips them.
                Vector2 pos = screenCenter;

                box1UnderMid = new Rectangle(
                    (int)pos.X - 565,
                    (int)pos.Y - SCREEN_MANAGER.MenuArt[146].Height / 2,
                    1130,
                    SCREEN_MANAGER.MenuArt[146].Height);

                box1UnderLeft = new Rectangle(
                    box1UnderMid.X - SCREEN_MANAGER.MenuArt[145].Width,
                    box1UnderMid.Y,
                    SCREEN_MANAGER.MenuArt[145].Width,
                    SCREEN_MANAGER.MenuArt[145].Height);

                box1UnderRight = new Rectangle(
                    box1UnderMid.X + 1130,
                    box1UnderMid.Y,
                    SCREEN_MANAGER.MenuArt[147].Width,
                    SCREEN_MANAGER.MenuArt[147].Height);
                
                int y = box1UnderMid.Y + (SCREEN_MANAGER.MenuArt[146].Height - 250) / 2;
                int leftX = box1UnderMid.X + 16;
            
                for (int i = 0; i < box1Contents.Count; i ++)
                {
                    box1Contents[i].position = new Vector2(leftX, y);
                    leftX += 222;
                }
            }
        }

        /// <summary>
        /// Recreates stationInfo and the close button on every call, so both a resize and a hire or
        /// dismissal rebuild them from scratch.
        /// </summary>
        private void positionThings()
        {
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

            underlayOrigin =
                new Vector2(
                    SCREEN_MANAGER.MenuArt[144].Width / 2,
                    SCREEN_MANAGER.MenuArt[144].Height / 2);

            stationInfo = new StationInfoRollout();
            // Pins the station info to the top-right corner with a 5-pixel margin, using the width
            // of MenuArt[116].
            Vector2 realPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - SCREEN_MANAGER.MenuArt[116].Width - 5, 5);
            stationInfo.position = realPos;
            if (PLAYER.currentGame != null)
            {
                // Puts the team panel's x at the right edge of the screen.
                PLAYER.currentGame.team.position = new Vector2(screenWidth, 300);
            }

            placeAgents();

            // The close button sits lower when the crew panel is shown. On a 1080-high screen it
            // is at y 780 without crew and 890 with crew, in both cases 435 pixels in from the
            // right edge.
            if (crew.Count == 0)
            {
                close = new AnimatedButton("LEAVE", new Vector2(screenWidth - 435, screenHeight - 300), 3, false);
            }
            else
            {
                close = new AnimatedButton("LEAVE", new Vector2(screenWidth - 435, screenHeight - 190), 3, false);
            }
        }

        public override void Update(float elapsed)
        {
            stationInfo.update();

            // Input is handled only when no dialogue is open. The stored previous input state is
            // therefore not refreshed while a dialogue is up.
            if (SCREEN_MANAGER.dialogue == null)
            {
                updateInput(elapsed);
            }
            close.update(elapsed);

            if (PLAYER.currentGame != null)
            {
                PLAYER.currentGame.updateCrew();
            }
            // finishConvo is polled every frame with the elapsed time. Once it returns true, the
            // conversation ends, and the cards draw and respond again.
            if (activeConvo != null)
            {
                if (activeConvo.agent.finishConvo(elapsed))
                {
                    activeConvo = null;
                }
            }

            // A BattleSessionSC keeps getting update calls from this screen; other session types
            // get none here.
            if (PLAYER.currentSession != null &&
                PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
            {
                PLAYER.currentSession.update(elapsed);
            }
        }

        /// <summary>
        /// Runs hover tests, click handling and hotkeys while no conversation or overlay is active.
        /// When an overlay is open, it hands input to the overlay instead.
        /// </summary>
        private void updateInput(float elapsed)
        {
            KeyboardState keyState = Keyboard.GetState();
            MouseState mouseState = Mouse.GetState();
            Keys[] keys = keyState.GetPressedKeys();

            mousePos.X = mouseState.X;
            mousePos.Y = mouseState.Y;

            Rectangle mousePoint = new Rectangle(mouseState.X, mouseState.Y, 1, 1);
            // The tooltip is cleared every frame; the hover calls below may set it again.
            SCREEN_MANAGER.toolTip = null;

            if (activeConvo == null && inventoryOverlay == null)
            {
                hoverAgent = null;
                hoverSpot = 0;

                // Every agent and crew card is hover-tested, not only the up to five cards in the
                // visible boxes.
                for (int i = 0; i < agents.Count; i++)
                {
                    if (agents[i].hover(mousePoint, elapsed))
                    {
                        hoverAgent = agents[i];
                    }
                }

                for (int i = 0; i < crew.Count; i++)
                {
                    if (crew[i].hover(mousePoint, elapsed))
                    {
                        hoverAgent = crew[i];
                    }
                }
                close.hover(mousePoint);

                if (mouseState.LeftButton == ButtonState.Released &&
                    oldMouse.LeftButton == ButtonState.Pressed)
                {
                    if (hoverAgent != null)
                    {
                        // getClick reports which part of the card was clicked. The switch acts on
                        // 1, 3, 4 and 5 and ignores any other value.
                        hoverSpot = hoverAgent.getClick(mousePoint);

                        switch (hoverSpot)
                        {
                            case 1:
                                // In a BattleSessionSC, the conversation is requested by agent
                                // name and no local conversation starts. Otherwise the card
                                // becomes activeConvo and its conversation begins.
                                if (PLAYER.currentSession.GetType() == typeof(BattleSessionSC))
                                {
                                    (PLAYER.currentSession as BattleSessionSC).requestConversation(hoverAgent.agent.name);
                                }
                                else
                                {
                                    activeConvo = hoverAgent;
                                    hoverAgent.agent.startConvo();
                                }
                                break;
                            case 3:
                                // Dismiss: each team member whose name matches the card is removed
                                // from its cosm by id, killed, and its card is moved back into
                                // agents.
                                foreach (Crew c in PLAYER.currentGame.team.crew)
                                {
                                    if (c != null &&
                                        c.name == hoverAgent.agent.name)
                                    {
                                        if (c.currentCosm != null)
                                        {
                                            Crew dummy;
                                            c.currentCosm.crew.TryRemove(c.id, out dummy);
                                        }
                                        c._kill();
                                        foreach (BarAgentDrawer bad in crew)
                                        {
                                            if (bad.agent.name == c.name)
                                            {
                                                agents.Add(bad);
                                                crew.Remove(bad);
                                                break;
                                            }
                                        }

                                        // The team is refreshed and the layout rebuilt, because
                                        // the crew count decides whether the second panel appears
                                        // and where the close button sits.
                                        PLAYER.currentGame.updateCrew();
                                        positionThings();
                                    }
                                }
                                break;
                            case 4:
                                // Hire: builds a Crew from the agent and gives it the card's name,
                                // the player's team and faction, and the avatar's position. It is
                                // added to the current cosm, reported to the team, and then the
                                // card moves from agents to crew.
                                Crew newCrew = hoverAgent.agent.getCrew();
                                newCrew.name = hoverAgent.agent.name;
                                newCrew.team = PLAYER.currentTeam;
                                newCrew.faction = PLAYER.avatar.faction;
                                newCrew.factionless = false;
                                newCrew.pendingPosition = PLAYER.avatar.position;
                                PROCESS_REGISTER.currentCosm.addCrew(newCrew);
                                PLAYER.currentGame.team.reportStatus(newCrew);
                                foreach (BarAgentDrawer bad in agents)
                                {
                                    if (bad.agent.name == newCrew.name)
                                    {
                                        agents.Remove(bad);
                                        crew.Add(bad);
                                        break;
                                    }
                                }

                                PLAYER.currentGame.updateCrew();
                                positionThings();
                                break;
                            case 5:
                                // Opens a read-only inventory view of the agent's crew template;
                                // if there is no template, the click does nothing.
                                if (hoverAgent.agent.crewTemplate != null)
                                {
                                    inventoryOverlay = new CharacterInventory(hoverAgent.agent.crewTemplate, StorageAuthority.readOnly);
                                }
                                break;
                        }
                    }
                    else if (mousePoint.Intersects(close.region))
                    {
                        // A click outside every card leaves for Ship Navigation when it is on the
                        // close button. It pushes the research screen when it is on the station
                        // info research hotspot and a game exists.
                        SCREEN_MANAGER.goto_screen("Ship Navigation");
                    }
                    else if (mousePoint.Intersects(stationInfo.researchHotspot) && PLAYER.currentGame != null)
                    {
                        SCREEN_MANAGER.push_screen("research");
                    }
                }
                // Escape and the UI_BAR binding both leave the bar on release. The UI_RESEARCH
                // binding opens research only when a game exists.
                if (!keyState.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape))
                {
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
                if (CONFIG.keyBindings[CONTROL_BINDS.UI_BAR].wasJustReleased(oldKeys, keys, oldMouse, mouseState))
                {
                    SCREEN_MANAGER.goto_screen("Ship Navigation");
                }
                if (CONFIG.keyBindings[CONTROL_BINDS.UI_RESEARCH].wasJustReleased(oldKeys, keys, oldMouse, mouseState))
                {
                    if (PLAYER.currentGame != null)
                    {
                        SCREEN_MANAGER.push_screen("research");
                    }
                } 
            }
            else if (inventoryOverlay != null)
            {
                // While open, the overlay takes all input. It is closed when update returns true
                // or when it throws.
                try
                {
                    if (inventoryOverlay.update(elapsed))
                    {
                        inventoryOverlay = null;
                    }
                }
                catch
                {
                    inventoryOverlay = null;
                }
            }
            // Saved at the end of every call, so that the next frame's release checks compare
            // against this frame's state.
            oldKeys = keys;
            oldState = keyState;
            oldMouse = mouseState;
        }

        public override void Shutdown()
        {
            backdrop = null;
            if (backdropLoader != null)
            {
                backdropLoader.Unload();
                backdropLoader = null;
            }
            // Matches the pause call made in Init.
            PLAYER.currentSession.unpause();
            base.Shutdown();
        }

        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Drawing order sets the layering: backdrop, station info and team, the underlay,
            // panels, cards, overlay, close button, and last the software cursor, so that it lies
            // on top.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);

            //Draw background here
            if (backdrop != null)
            {
                batch.Draw(backdrop, screenCenter - backDropOrigin, Color.White);
            }
            
            stationInfo.draw(batch, Color.White);
            if (PLAYER.currentGame != null)
            {
                PLAYER.currentGame.team.draw(batch, Color.White);
            }

            // The underlay MenuArt[144] is centred on the screen using the origin computed in
            // positionThings.
            batch.Draw(SCREEN_MANAGER.MenuArt[144], screenCenter - underlayOrigin, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[145], box1UnderLeft, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[146], box1UnderMid, Color.White);
            batch.Draw(SCREEN_MANAGER.MenuArt[147], box1UnderRight, Color.White);

            // Mirrors the layout rule: the crew panel is drawn only when box 2 has cards.
            if (box2Contents != null && box2Contents.Count > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[145], box2UnderLeft, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[146], box2UnderMid, Color.White);
                batch.Draw(SCREEN_MANAGER.MenuArt[147], box2UnderRight, Color.White);
            }

            // Cards are hidden during a conversation, and only the visible slices are drawn, not
            // the full lists.
            if (activeConvo == null)
            {
                foreach (BarAgentDrawer bad in box1Contents)
                {
                    bad.draw(batch);
                }
                foreach (BarAgentDrawer bad in box2Contents)
                {
                    bad.draw(batch);
                }
            }
            if (inventoryOverlay != null)
            {
                inventoryOverlay.draw(batch);
            }

            close.Draw(batch);

            if (!CONFIG.hardwareCursor)
            {
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos - mouseOrigin, mouseSource, Color.White);
            }

            batch.End();
        } 
    }
}
