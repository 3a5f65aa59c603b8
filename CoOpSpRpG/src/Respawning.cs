using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace CoOpSpRpG
{
    public class Respawning : Screen
    {
        private KeyboardState oldState;
        private MouseState oldMouse;
        private Vector2 screenCenter;
        private Vector2 youDiedSpot;
        private Vector2 counterSpot;
        private Vector2 explainSpot;
        private string explainString = "You may resurrect everyone at your home station,\nor transfer into the body of a living crew member";
        private Rectangle mouseSource;
        private Vector2 mouseOrigin;

        private Vector2 mousePos;
        private List<Clickable> buttons;
        private Dictionary<byte, Crew> replaceOptions;
        private Dictionary<byte, bool> replaceFree;
        private float wasteTimer;
        private const float waitDuration = 10f;
        public Respawning(GraphicsDevice device, string name) : base(device, name) 
        {
            buttons = new List<Clickable>();
            replaceOptions = new Dictionary<byte, Crew>();
            replaceFree = new Dictionary<byte, bool>();
            mouseOrigin = new Vector2(4, 4);
            mouseSource = new Rectangle(0, 0, 24, 27);
        }

        public override bool Init()
        {
            if (!CONFIG.hardwareCursor) SCREEN_MANAGER.game.IsMouseVisible = false;

            buttons.Clear();
            replaceOptions.Clear();
            replaceFree = new Dictionary<byte, bool>();
            replaceFree.Clear();

            positionThings();
            wasteTimer = 0;

            SCREEN_MANAGER.bulletTime = 0.5f;

            return base.Init();
        }

        private void doButtonSetup()
        {
            Vector2 start = screenCenter;
            start.X -= 50;

            AnimatedButton b = new AnimatedButton("Return home", start, 0, false);
            start.Y += 50;

            buttons.Add(b);

            //create buttons for replace options
            if (PLAYER.currentGame.team.crew != null && PLAYER.currentGame.team.crew.Length > 0)
            {
                byte buttonID = 1;
                foreach (Crew crew in PLAYER.currentGame.team.crew)
                {
                    if (crew != null && crew.state != CrewState.dead && crew.currentCosm != null && crew.currentCosm.ship != null
                        && crew.currentCosm.ship.grid == PLAYER.currentSession.grid)
                    {
                        string barStr = "Replace ";

                        replaceFree[buttonID] = false;
                        if (crew.currentCosm.ship.id == PLAYER.currentTeam.ownedShip)
                        {
                            //find revive pad
                            foreach (Module mod in crew.currentCosm.modules)
                            {
                                if (mod.type == ModuleType.med_bay && mod.functioning)
                                {
                                    //found it
                                    replaceFree[buttonID] = true;
                                    barStr = "Medbay revive: ";
                                    break;
                                }
                            }
                        }

                        b = new AnimatedButton(barStr + crew.name, start, buttonID, false);
                        start.Y += 50;

                        buttons.Add(b);
                        replaceOptions[buttonID] = crew;
                        buttonID++;
                    }
                }
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void resize()
        {
            positionThings();
            base.resize();
        }

        private void positionThings()
        {
            int width = SCREEN_MANAGER.Device.Viewport.Width;
            int height = SCREEN_MANAGER.Device.Viewport.Height;

            screenCenter = new Vector2(width / 2, height / 2);
            counterSpot = screenCenter;
            counterSpot.X -= 60;
            counterSpot.Y -= 120;

            explainSpot = screenCenter;
            explainSpot.X -= 180;
            explainSpot.Y -= 120;

            youDiedSpot = screenCenter;
            youDiedSpot.X -= 120;
            youDiedSpot.Y -= 220;

            if (buttons.Count > 0)
            {
                Vector2 buttonStart = screenCenter;
                buttonStart.X -= 80;
                buttonStart.Y += 100;
            }
        }

        public override void Update(float elapsed)
        {
            if (wasteTimer < waitDuration)
            {
                wasteTimer += elapsed;
                if (wasteTimer >= waitDuration)
                {
                    PLAYER.currentSession.pause();
                    doButtonSetup();
                }
            }

            //handle input
            updateInput(elapsed);

            foreach (Clickable c in buttons)
            {
                c.update(elapsed);
            }

            //process stuff
            if (PLAYER.currentSession != null)
            {
                PLAYER.currentWorld.update(elapsed);
                PLAYER.currentSession.update(elapsed);
            }
        }

        private void updateInput(float elapsed)
        {
            KeyboardState state = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            Rectangle mouseRect = new Rectangle(mouse.X, mouse.Y, 1, 1);

            mousePos.X = mouse.X;
            mousePos.Y = mouse.Y;

            if (wasteTimer >= waitDuration)
            {
                //mouse stuff
                foreach (Clickable c in buttons)
                {
                    c.hover(mouseRect);
                }

                if (mouse.LeftButton == ButtonState.Released
                    && oldMouse.LeftButton == ButtonState.Pressed)
                {
                    foreach (Clickable b in buttons)
                    {
                        if (mouseRect.Intersects(b.region))
                        {
                            if (b.action == 0)
                            {
                                PLAYER.currentSession.corpses.Remove(PLAYER.avatar);
                                PLAYER.currentSession.unpause();
                                EVENTS.reportPlayerDeath(PLAYER.avatar);

                                SCREEN_MANAGER.bulletTime = 1;
                                PLAYER.currentWorld.triggerPlayerSpawn();
                            }
                            else if (replaceOptions.ContainsKey((byte)b.action))
                            {
                                Crew crew = replaceOptions[(byte)b.action];
                                if (crew.currentCosm == PROCESS_REGISTER.currentCosm)
                                {
                                    //replace avatar on this very stage
                                    PLAYER.avatar.health = 1;
                                    PLAYER.avatar.state = CrewState.idle;
                                    PLAYER.avatar.position = crew.position;
                                    PLAYER.avatar.rotation = crew.rotation;

                                    //kill the NPC (to make room for the player)
                                    if (!replaceFree.ContainsKey((byte)b.action) || !replaceFree[(byte)b.action]) crew.kill();
                                    else
                                    {
                                        foreach (Module mod in PROCESS_REGISTER.currentCosm.modules)
                                        {
                                            if (mod.type == ModuleType.med_bay && mod.functioning)
                                            {
                                                //found it
                                                MedBay medBay = mod as MedBay;
                                                PLAYER.avatar.position = medBay.centerPoint;
                                            }
                                        }
                                    }
                                }
                                else if (crew.currentCosm != null && crew.currentCosm.ship != null)
                                {
                                    PLAYER.avatar.health = crew.health;
                                    PLAYER.avatar.state = CrewState.idle;
                                    PLAYER.jumpToShip(crew.currentCosm.ship, crew.position / 16);

                                    //kill the NPC and possess the new body
                                    if (!replaceFree.ContainsKey((byte)b.action) || !replaceFree[(byte)b.action]) crew.kill();
                                }

                                SCREEN_MANAGER.bulletTime = 1;
                                SCREEN_MANAGER.goto_screen("Ship Navigation");

                                PLAYER.currentSession.unpause();
                            }
                        }
                    }
                }
            }

            //--full screen
            if (!state.IsKeyDown(Keys.Enter)
                || !state.IsKeyDown(Keys.LeftAlt) && !state.IsKeyDown(Keys.RightAlt))
            {
                //switch on release, don't rapid fire fullscreen switch
                if (oldState.IsKeyDown(Keys.Enter)
                    && (oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                {
                    CONFIG.toggleFullScreen();
                }
            }

            if (!state.IsKeyDown(Keys.Escape)
                && oldState.IsKeyDown(Keys.Escape))
            {
                SCREEN_MANAGER.push_screen("pause");
            }

            oldState = state;
            oldMouse = mouse;
        }
        
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            //clear
            SCREEN_MANAGER.Device.Clear(Color.Black);

            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);

            batch.DrawString(SCREEN_MANAGER.FF14, "You have died", youDiedSpot, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            try
            {
                if (wasteTimer < waitDuration)
                {
                    batch.DrawString(SCREEN_MANAGER.FF14, Math.Round(5f - wasteTimer / 2f).ToString(), counterSpot, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                }
                else
                {
                    batch.DrawString(SCREEN_MANAGER.FF14, explainString, explainSpot, CONFIG.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
                }
            }
            catch
            {
                SCREEN_MANAGER.debug1 = "";
            }
            if (wasteTimer >= waitDuration)
            {
                
                foreach (Clickable c in buttons)
                {
                    c.Draw(batch);
                }
            }

            if (!CONFIG.hardwareCursor)
                batch.Draw(SCREEN_MANAGER.AnimSheets[14], mousePos - mouseOrigin, mouseSource, Color.White);

            batch.End();
        }
    }
}
