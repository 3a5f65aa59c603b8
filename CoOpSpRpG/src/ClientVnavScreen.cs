using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CoOpSpRpG
{
#if CLIENT
    internal class ClientVnavScreen : Screen
    {
        private static Color dim = new Color(0, 0, 0, 128);
        private static Rectangle quitBackSource = new Rectangle(5, 5, 1, 1);

        //base variables
        private KeyboardState oldState;
        private MouseState oldMouse;
        private Keys[] oldKeys;
        private static Color colorzero = new Color(0, 0, 0, 0);
        Vector2 mousePos = new Vector2(0, 0);
        Vector2 screenCenter;

        // HUD and UI elements
        private Vector2 debugPos;
        private Vector2 latencyPos;

        // sensor radius animation
        private const float sensorFreq = 0.000813f;
        private float sensorRangeVisual;
        private float sensorPer;
        private float sensorTimer;
        private bool sensorAnim;

        //rendertargets! D:
        private RenderTarget2D backdrop, occlusion;
        public Rectangle viewableArea;
        public Rectangle screenRect;                               // entire screen

        Color backgroundClear = new Color(0f, 0f, 0f, 0f);
        
        public Rectangle sensorReach;

        private bool returnToMenu = false;
        private int screenHeight, screenWidth;

        // what my HECK? Background, obviously...
        public Vector3[] junk = new Vector3[800];

        public uint junkCounter = 0;

        private AnimatedButton quit, save;
        private Rectangle quitBackground, quitBackground2;
        private Vector2 quitOffset = new Vector2(-55, -15);

        Vector2 mouse;
        Point grid;

        // camera and controls
        private bool cineCamMod;
        private bool cineCamFreeze;
        private int zoomDir;
        private Vector2 magicSpot;
        private Ship spawned;
        private Ship spawned2;
        private Actor tracked;
        private Vector2 mouseOrigin;
        private Rectangle mouseSource;
        private List<SpaceTerrain> rocks;

        // spawn selection
        private bool selectingSpawn;
        private bool selectingSpawnClicked;
        private int spawnSelectIndex;
        private bool spawnAsStation;
        private Vector2 spawnSelectOrigin;

        // turret aiming
        private List<Vector2> leads;
        private Vector2 leadOrigin;
        private float avgBulletSpeed;
        private float maxShotRange;
        private FireType selectedMode;
        private Rectangle turretAimArc;
        private Vector2 turretAimArcOrig;
        private Color turretAimColor;
        private Vector2 turretStatusOrigin;
        private Vector2 turretBarOrigin;
        private Rectangle turretBarSource;
        private Color turretBarColor;
        private float constantScale;
        private const int turretBarWidth = 12;

        // gages
        private ScaleBox distanceBox;
        private Vector2 distBoxTextOffset;
        private ScaleBox budgetBox;
        private ScaleBox speedBox;
        private Vector2 budgetPos;
        private Vector2 speedPos;

        // debug tooltip
        private ToolTip debugTip;
        private TipStatSmall factionTip;
        private TipStatSmall cosmTip;
        private TipStatSmall crewTip;
        private TipStatSmall crewCountTip;
        private TipStatSmall aliveTip;
        private TipStatSmall watchedTip;

        // boost
        private bool boostCharging;
        private Vector2 boostGagePos;
        private Vector2 boostBarPos;
        private Rectangle boostBarScaler;

        // zoom
        private float scrollSpot;
        private float scrollRate;
        private bool isNavConsole;
        private float minScale;
        private float maxScale;
        private float scrollFactor;
        private Vector3 cameraPos;
        private Vector3 cameraTarget;
        private Plane shipPlane;
        private Vector3 lightDirection;

        // rendering passes
        private RenderTarget2D diffuseRT, normalRT, emissionRT, depthRT, lightRT, shieldsRT, arcsRT;
        private float damageGlowPulse;
        private ArcBatch arcBatch;
        private QuadBatch quadBatch;

        // nav console
        private Vector2 speedUnderPos;
        private Vector2 scoopGlowPos;
        private Vector2 travelGlowPos;
        private Vector2 dockingGlowPos;
        private Vector2 speedTextPos;
        private Vector2 speedLabelPos;
        private Vector2 buffsStart;
        private Vector2 debuffsStart;
        private BendySpeedBar speedo;
        private BendyEngineBar engineBar;
        private EngineEnergyReader engineReader;
        private Clickable dockNow;
        private Clickable undock;
        private Clickable docking;
        private Clickable travel;
        private Clickable scoopClicker;
        private ShipSpellWidget[] hotBar;
        private List<Rectangle> status;
        private Vector2 systemBracket1;
        private Vector2 systemBracket2;
        private MiniMap minimap;
        private StationInfoRollout stationInfo;
        private bool testGlow;
        private int debuffCount;
        private int buffCount;
        private Vector2 travelReadSpot = new Vector2(160, 10);
        private Color coneActiveColor = new Color(0.737f, 0.976f, 0f, 1f);
        private string travelRead = "";
        private string travelLabel = "";
        private Vector2 debuffBracket = Vector2.Zero;
        private Vector2 buffBracket = Vector2.Zero;

        public ClientVnavScreen(GraphicsDevice device, string name) : base(device, name)
        {
            budgetBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);
            budgetBox.width = 224;
            speedBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[3], SCREEN_MANAGER.ScaleBoxes[4], SCREEN_MANAGER.ScaleBoxes[5]);  //120
            speedBox.width = 120;

            distBoxTextOffset = new Vector2(7, 0);
            distanceBox = new ScaleBox(SCREEN_MANAGER.ScaleBoxes[0], SCREEN_MANAGER.ScaleBoxes[1], SCREEN_MANAGER.ScaleBoxes[2]);
            turretBarColor = new Color(206, 253, 255, 255);
            turretStatusOrigin = new Vector2(23, 15);

            turretBarSource = new Rectangle(0, 0, turretBarWidth, 3);
            turretBarOrigin = new Vector2(20, 12);

            turretAimArc = new Rectangle(0,0,2,1600);
            turretAimArcOrig = new Vector2(1, 1600);
            turretAimColor = new Color(255, 255, 255, 45);

            mouseOrigin = new Vector2(34, 17);
            mouseSource = new Rectangle(0, 0, 68, 34);
            leadOrigin = new Vector2(11.5f, 11.5f);
            cameraPos = new Vector3(0, 0, 250);
            mousePos = new Vector2(0, 0); debugPos = new Vector2(300, 0);
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            junk = new Vector3[800];

            maxScale = 120000; minScale = 500f; scrollFactor = 0.00065f;
            junkCounter = 0;
            viewableArea = new Rectangle();
            rocks = new List<SpaceTerrain>();

            debugTip = new ToolTip();
            factionTip = debugTip.addStat("Faction", "null", false) as TipStatSmall;
            cosmTip = debugTip.addStat("Cosm", "null", false) as TipStatSmall;
            crewTip = debugTip.addStat("Crew", "null", false) as TipStatSmall;
            crewCountTip = debugTip.addStat("Living Crew", "null", false) as TipStatSmall;
            aliveTip = debugTip.addStat("Alive", "null", false) as TipStatSmall;
            watchedTip = debugTip.addStat("Watched", "null", false) as TipStatSmall;

            //player local code
            arcBatch = new ArcBatch(device); quadBatch = new QuadBatch(device);
            speedo = new BendySpeedBar(); engineBar = new BendyEngineBar();
            hotBar = new ShipSpellWidget[5]; for (int v = 0; v < 5; v++) { hotBar[v] = new ShipSpellWidget(); }
            status = new List<Rectangle>();
        }

        // reset and repose all the thingies
        public override bool Init()
        {
            distanceBox.width = (int)SCREEN_MANAGER.LCDFont.MeasureString("20000 M").X; 
            leads = new List<Vector2>();
            selectedMode = FireType.none;
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;

            boostBarScaler = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[88].Height);

            shipPlane = new Plane(new Vector3(0,0,0), new Vector3(1,0,0), new Vector3(0,1,0));
            cameraPos.Z = 1500; scrollSpot = cameraPos.Z;
            positionThings();

            damageGlowPulse = 0;

            undock.visible = false;

            returnToMenu = false;
            if (PLAYER.currentShip != null)
            {
                for (int i = 0; i < junk.Count(); i++)
                {
                    junk[i] = new Vector3(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000), RANDOM.Next(-400, 400));
                    while (Vector2.Distance(new Vector2(junk[i].X, junk[i].Y), PLAYER.currentShip.position) > 9000)
                    {
                        junk[i] = new Vector3(PLAYER.currentShip.position.X + RANDOM.Next(-9000, 9000), PLAYER.currentShip.position.Y + RANDOM.Next(-9000, 9000), RANDOM.Next(-400, 400));
                    }
                }   
            }

            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);

            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);
            KeyboardState a = Keyboard.GetState(); MouseState b = Mouse.GetState();
            oldState = a; oldMouse = b;

            return base.Init();
        }

        private void positionThings()
        {
            if (screenWidth > 0 && screenHeight > 0)
            {

                screenCenter = new Vector2(screenWidth / 2, screenHeight / 2);

                // position gages
                budgetPos = new Vector2(screenCenter.X - 280, SCREEN_MANAGER.Device.Viewport.Height - 35);
                budgetBox.position = new Vector2(screenCenter.X - 285, SCREEN_MANAGER.Device.Viewport.Height -38);
                speedPos = new Vector2(screenCenter.X + 61, SCREEN_MANAGER.Device.Viewport.Height - 35);
                speedBox.position = new Vector2(screenCenter.X + 56, SCREEN_MANAGER.Device.Viewport.Height - 38);

                boostGagePos = screenCenter; boostGagePos.Y += (3 * (screenHeight / 8));
                boostGagePos.X -= (SCREEN_MANAGER.MenuArt[87].Width / 2);
                boostBarPos = boostGagePos;

                // construct uh... things
                minimap = new MiniMap(); stationInfo = new StationInfoRollout(); stationInfo.position = minimap.dropDownSpot;
                speedUnderPos = new Vector2(screenWidth - SCREEN_MANAGER.MenuArt[99].Width, screenHeight - SCREEN_MANAGER.MenuArt[99].Height);
                scoopGlowPos = speedUnderPos; scoopGlowPos.X += 79; scoopGlowPos.Y += 3;
                travelGlowPos = speedUnderPos; travelGlowPos.X -= 5; travelGlowPos.Y += 14;
                dockingGlowPos = speedUnderPos; dockingGlowPos.X -= 5; dockingGlowPos.Y += 36;

                //position UI components
                speedLabelPos = speedUnderPos; speedLabelPos.X += 120; speedLabelPos.Y += 28; speedTextPos = speedUnderPos; speedTextPos.X += 100; speedTextPos.Y += 32;
                speedo.position = new Vector2(screenWidth - SCREEN_MANAGER.MenuArt[100].Width - 5, screenHeight - SCREEN_MANAGER.MenuArt[100].Height - 17);
                engineBar.position = speedUnderPos;
                engineBar.position.X += 10; engineBar.position.Y += 9;

                docking = new Clickable(); docking.region = new Rectangle((int)dockingGlowPos.X + 5, (int)dockingGlowPos.Y + 4, 80, 21);
                travel = new Clickable(); travel.region = new Rectangle((int)travelGlowPos.X + 5, (int)travelGlowPos.Y + 4, 80, 21);
                scoopClicker = new Clickable(); scoopClicker.region = new Rectangle((int)scoopGlowPos.X, (int)scoopGlowPos.Y, 58, 22);

                // position invisible team member guy
                if (PLAYER.currentGame != null) { PLAYER.currentGame.team.position = new Vector2(screenWidth, 300); }

                // position things
                save = new AnimatedButton("Save game", Vector2.Zero, 0, false); save.width = 80;
                save.position = new Vector2(screenCenter.X - (save.region.Width / 2), screenCenter.Y - 18 - 25);
                quit = new AnimatedButton("Save + exit", Vector2.Zero, 0, true); quit.width = 80;
                quit.position = new Vector2(screenCenter.X - (quit.region.Width / 2), screenCenter.Y - 18 + 25);

                dockNow = new ButtonRev2("DOCK" + CONFIG.keyBindings[18].tip, new Vector2(screenCenter.X - 53, screenHeight - 72), 1, 61);
                undock = new ButtonRev2("UNDOCK" + CONFIG.keyBindings[17].tip, new Vector2(screenCenter.X - 53, screenHeight - 72), 2, 61);

                int temp = -1;
                Vector2 hotBarCenter = screenCenter; hotBarCenter.X -= (int)(SCREEN_MANAGER.MenuArt[108].Width * 2.5f);
                hotBarCenter.Y = screenHeight - 24;
                systemBracket1 = hotBarCenter; systemBracket1.X -= (SCREEN_MANAGER.MenuArt[108].Width / 2); systemBracket1.X -= 3; systemBracket1.Y -= (SCREEN_MANAGER.MenuArt[108].Height / 2); systemBracket1.Y -= 10;
                if (temp != -1)
                {
                    debuffsStart = hotBar[0].position; buffsStart = hotBar[temp].position;
                    debuffsStart.X -= SCREEN_MANAGER.MenuArt[108].Width / 2; debuffsStart.X -= 5; debuffsStart.Y += 4;
                    buffsStart.X += SCREEN_MANAGER.MenuArt[108].Width / 2; buffsStart.X += 7; buffsStart.Y += 4;
                    systemBracket2 = hotBar[temp].position; systemBracket2.X += SCREEN_MANAGER.MenuArt[108].Width / 2; systemBracket2.X -= SCREEN_MANAGER.MenuArt[106].Width; systemBracket2.X += 3; systemBracket2.Y -= (SCREEN_MANAGER.MenuArt[108].Height / 2); systemBracket2.Y -= 10;
                }
                else
                {
                    debuffsStart = hotBarCenter; buffsStart = hotBarCenter;
                    debuffsStart.X -= SCREEN_MANAGER.MenuArt[108].Width / 2; debuffsStart.X -= 5; debuffsStart.Y += 4;
                    buffsStart.X += SCREEN_MANAGER.MenuArt[108].Width / 2; buffsStart.X += 7; buffsStart.Y += 4;
                }


                aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;

                Vector2 viewport = new Vector2((float)screenWidth, (float)screenHeight);
                SCREEN_MANAGER.lights.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.depthTest.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.shields.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.arcShader.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.reflections.Parameters["viewport"].SetValue(viewport);
                SCREEN_MANAGER.spriteBasicViewport.SetValue(viewport);

                PresentationParameters pp = SCREEN_MANAGER.Device.PresentationParameters;
                SurfaceFormat format = pp.BackBufferFormat;
                format = SurfaceFormat.HalfVector4;

                disposeTargets();

                diffuseRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.PreserveContents); //diffuse color
                normalRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); //surface normals
                emissionRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); //all object emission
                depthRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Vector4, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); //all object depth NOTE MULTISAMPLING
                lightRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); //total light color on objects
                shieldsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); //shields that are being hit
                arcsRT = new RenderTarget2D(SCREEN_MANAGER.Device, screenWidth, screenHeight, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents); //high playing arcs
            }
        }

        private void placeStatusIcons()
        {
            status.Clear(); debuffCount = 0; buffCount = 0;
            foreach (StatusEffect MaMaMaMaMaMNEZZZZ in PLAYER.currentShip.status)
            {
                if (MaMaMaMaMaMNEZZZZ.isDebuff)
                {
                    debuffCount++; Vector2 spot = debuffsStart; spot.X -= (15 * debuffCount); Rectangle rect = new Rectangle((int)spot.X, (int)spot.Y, 13, 13); status.Add(rect);
                    debuffBracket = spot; debuffBracket.X -= 3; debuffBracket.Y -= 3;
                }
                else
                {
                    Vector2 spot = buffsStart; spot.X += (15 * buffCount); Rectangle rect = new Rectangle((int)spot.X, (int)spot.Y, 13, 13); status.Add(rect);
                    buffCount++;
                    buffBracket = spot; buffBracket.X += 11; buffBracket.Y -= 3;
                }
            }
        }
        private void disposeTargets()
        {
            if (diffuseRT != null)
            {
                diffuseRT.Dispose();
                normalRT.Dispose();
                emissionRT.Dispose();
                depthRT.Dispose();
                lightRT.Dispose();
                shieldsRT.Dispose();
                arcsRT.Dispose();
            }
        }

        public override void Shutdown()
        {
            SCREEN_MANAGER.debug1 = ""; SCREEN_MANAGER.game.IsMouseVisible = true;
            leads = null; 
            disposeTargets();
        }

        #region INPUT AND UPDATES

        // process client game processing and input
        public override void Update(float elapsed)
        {
            if (PLAYER.currentSession == null || returnToMenu || PLAYER.sessionEnding) 
            {
                SCREEN_MANAGER.goto_screen("menu"); return;
            }

            PLAYER.currentWorld.update(elapsed);

            PLAYER.currentSession.update(elapsed);

            if (Game1.instance.IsActive)
            {
                if (SCREEN_MANAGER.dialogue == null)
                {
                   updateInput(elapsed);
                }

                PARTICLE.setCamera(view);

                // glow pulse for lighting stuff continually
                damageGlowPulse += (elapsed * 200);
                if (damageGlowPulse > 90000)
                {
                    damageGlowPulse = 0;
                }

            }

            if (scrollSpot != cameraPos.Z)
            {
                float scrolling = scrollRate * elapsed;
                if (Math.Abs(scrollSpot - cameraPos.Z) > Math.Abs(scrolling))
                {
                    cameraPos.Z += scrolling;
                }
                else
                {
                    cameraPos.Z = scrollSpot;
                }
            }

            SOUND.placeEar(cameraPos);

            quit.update(elapsed);
            save.update(elapsed);

            lightDirection = Vector3.Normalize(new Vector3((float)((PLAYER.currentSession.nearStarX - PLAYER.currentSession.grid.X) * 200000), (float)((PLAYER.currentSession.nearStarY - PLAYER.currentSession.grid.Y) * 200000), 100000.0f));

            updateJunk();

            BACKDROP.reportPosition(cameraPos, PLAYER.currentSession.grid);

            base.Update(elapsed);
        }

        private float mapScale = 0.003f;
        float spawnTimer = 60f;
        float nextSpawn = 60f;
        int[] spawnPool = new int[]{ 33, 34, 38, 39, 52, 44, 64, 60, 63, 62, 61, 35, 36, 37, 54, 55, 53, 65, 45, 46, 47, 48, 66 };

        private void simulateCombat(float elapsed)
        {
            spawnTimer += elapsed;
            if (spawnTimer > nextSpawn)
            {
                spawnTimer = 0;
                spawnSelectRandom();
            }
        }

        private void spawnSelectRandom()
        {
            int temp = spawnPool[RANDOM.Next(spawnPool.Length)];
            spawned = PLAYER.currentSession.netAiSpawn(temp, (ulong)RANDOM.Next(60000));
            spawned.position = mousePos;
            spawned.position.X += (float)(RANDOM.NextDouble() * 3000) - 1500;
            spawned.position.Y += (float)(RANDOM.NextDouble() * 3000) - 1500;
            PLAYER.currentShip = spawned;
            spawned = null;
        }

        public void updateJunk()
        {
            if (PLAYER.currentShip == null) { return; }
            for (int i = 0; i < junk.Length; i++)
            {
                if (Vector2.Distance(new Vector2(junk[i].X, junk[i].Y), PLAYER.currentShip.position) > 9000)
                {
                    double angle = RANDOM.NextDouble() * MathHelper.TwoPi;
                    junk[i].X = PLAYER.currentShip.position.X + ((float)Math.Cos(angle) * 9000);
                    junk[i].Y = PLAYER.currentShip.position.Y + ((float)Math.Sin(angle) * 9000); 
                }
            }

        }

        public void updateInput(float elapsed)
        {
            #region voodoo
            KeyboardState keyboardState = Keyboard.GetState();
            MouseState currMouse = Mouse.GetState();
            Rectangle mouseRect = new Rectangle(currMouse.X, currMouse.Y, 1, 1);
            #endregion

            #region voodooo
            if (!keyboardState.IsKeyDown(Keys.Enter) || (!keyboardState.IsKeyDown(Keys.LeftAlt) && !keyboardState.IsKeyDown(Keys.RightAlt)))
            {
                if (oldState.IsKeyDown(Keys.Enter))
                {
                    if ((oldState.IsKeyDown(Keys.LeftAlt) || oldState.IsKeyDown(Keys.RightAlt)))
                    {
                        CONFIG.toggleFullScreen();
                    }
                }
            }
            #endregion

            if ((!keyboardState.IsKeyDown(Keys.Escape) && oldState.IsKeyDown(Keys.Escape)))
            {
                SCREEN_MANAGER.push_screen("pause");
            }

            if (CONFIG.keyBindings[29].wasJustReleased(oldKeys, keyboardState.GetPressedKeys(), oldMouse, currMouse))
            {
                ((BattleSessionSC)PLAYER.currentSession).goInside();
            }

            if (PLAYER.currentShip != null) { magicSpot = PLAYER.currentShip.position; } else { magicSpot = Vector2.Zero; }
            cameraPos.X = magicSpot.X; cameraPos.Y = magicSpot.Y;
            cameraPos.X = magicSpot.X; cameraPos.Y = magicSpot.Y;
            cameraTarget = cameraPos;
            cameraTarget.Z = 0;

            view = Matrix.CreateLookAt(cameraPos, cameraTarget, Vector3.Up);
            project = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1, 1000000);


            float mouseY = -(currMouse.Y - screenHeight); 
            Vector3 nearPoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(currMouse.X, mouseY, 0.0f), project, view, Matrix.Identity);
            Vector3 farPoint = SCREEN_MANAGER.Device.Viewport.Unproject(new Vector3(currMouse.X, mouseY, 1.0f), project, view, Matrix.Identity);

            Ray ray = new Ray(nearPoint, Vector3.Normalize(farPoint - nearPoint));
            float? intersection = ray.Intersects(shipPlane);

            Vector3 result = intersection.HasValue ? ray.Position + (ray.Direction * intersection.Value) : Vector3.Zero;
            mousePos = new Vector2(result.X, result.Y);

            viewableArea.Height = (int)(2 * cameraPos.Z * Math.Tan(MathHelper.PiOver4));
            viewableArea.Width = (int)((viewableArea.Height * aspectRatio));
            viewableArea.X = (int)(cameraPos.X - (viewableArea.Width / 2));
            viewableArea.Y = (int)(cameraPos.Y - (viewableArea.Height / 2));

            if (float.IsNaN(mousePos.X) || float.IsNaN(mousePos.Y)) { mousePos.X = 0; mousePos.Y = 0; }

            Rectangle goodSpot = new Rectangle((int)mousePos.X, (int)mousePos.Y, 1, 1);
            if (currMouse.Position.Y < SCREEN_MANAGER.Device.Viewport.Height - 50 && currMouse.Position != oldMouse.Position)
            {
                foreach (Ship shippy in PLAYER.currentSession.allShips.Values)
                {
                    if (goodSpot.Intersects(shippy.bBox)) { tracked = shippy; break; }
                }
            }

            oldKeys = keyboardState.GetPressedKeys();
            oldState = keyboardState;
            oldMouse = currMouse;
        }

      
       // I GOT A NEW LOOK!
        public override void resize()
        {
            latencyPos = new Vector2(SCREEN_MANAGER.Device.Viewport.Width - 300, 0);
            screenWidth = SCREEN_MANAGER.Device.Viewport.Width;
            screenHeight = SCREEN_MANAGER.Device.Viewport.Height;
            minimap = new MiniMap();
            positionThings();
            quitBackground = new Rectangle(screenWidth / 2 - 100, screenHeight / 2 - 34, 200, 60);
            quitBackground2 = new Rectangle(screenWidth / 2 - 98, screenHeight / 2 - 32, 196, 56);
            screenRect = new Rectangle(0, 0, screenWidth, screenHeight);

            base.resize();
        }

        #endregion

        #region DRAWING

        Matrix view; Matrix project;
        float aspectRatio;

       // entry point for the new weeeeird rendering system
        public override void Draw(GameTime gameTime, SpriteBatch batch)
        {
            SCREEN_MANAGER.spriteBasic.Parameters["View"].SetValue(view); SCREEN_MANAGER.spriteBasic.Parameters["Projection"].SetValue(project);
            Vector4 bgOffset = Vector4.Zero;
            BACKDROP.draw(out backdrop, diffuseRT, depthRT, lightRT, shieldsRT, batch, PLAYER.currentSession.lightColor, PLAYER.currentSession.ambLightColor, PLAYER.currentSession.lightIntensity, lightDirection, ref bgOffset);
            
            grid = PLAYER.currentSession.grid;
            foreach (Animation anim in PLAYER.currentSession.animations) { anim.bid(); } // do animations

            // debug light thingy. currently unused (LOL)
            if (testGlow) { LIGHTBAG.bid(new Vector3(mousePos, 25), new Color(255, 106, 25), new Vector2(2, 200)); }

            // create fuggin lightmaaap and other effectss
            drawPasses(batch); 
        
            // back up! support a lotta hands...
            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.LinearClamp; SCREEN_MANAGER.spriteBasicIntensity.SetValue(1);
            quadBatch.Begin(SCREEN_MANAGER.spriteBasic);
            foreach (Vector3 junki in junk)
            {
                quadBatch.Draw(SCREEN_MANAGER.GameArt[9], junki, Color.White, 0, 0.4f);
            }
            quadBatch.End();

            // move out of the way for the... underlays :)
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            Color colorfill = Color.White; // spin that shard pop that cap, till the color population drop :/
            foreach (Shard shard in PLAYER.currentSession.shards)
            {
                if (shard.grid == grid)
                {
                    if (shard.bBox.Intersects(viewableArea))
                    {
                        colorfill.A = shard.fadeOut;
                        batch.Draw(shard.top, shard.position, null, colorfill, shard.rotationAngle, shard.artOrigin, 1f, SpriteEffects.None, 0.4f);
                    }
                }
            }
            foreach (Missile miss in PLAYER.currentSession.allMissiles)
            {
                if (miss.grid == grid && miss.controller == null)
                {
                    // draw missile top portion
                    batch.Draw(miss.art, miss.position, null, Color.White, miss.rotationAngle, miss.artOrigin, 0.25f, SpriteEffects.None, 0f);
                }
            }

            // draw animation stuff appropriately ^_^
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.drawUnder(batch);
            }

            // spawn select animations
            if (selectingSpawn && spawned2 == null)
            {
                batch.Draw(PROGRESS.ShipProfiles[spawnSelectIndex].top, mousePos, null, Color.White, 0, spawnSelectOrigin, 1f, SpriteEffects.None, 0);
            }

            // draw bullets
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(2.6f);
            foreach (Bullet bullet in PLAYER.currentSession.myBullets)
            {
                if (bullet.anim == null && bullet.grid == PLAYER.currentSession.grid) { batch.Draw(bullet.art, bullet.position, null, Color.White, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0f); }
                else if ((bullet.anim != null) && bullet.anim.showBullet)
                {
                    batch.Draw(bullet.art, bullet.position, null, Color.White, bullet.rotationAngle, bullet.artOrigin, bullet.scale, SpriteEffects.None, 0f);
                }
            }
            batch.End();

            // draw all emissive/highlight style animations such as explosions and stuff OVER the bullets
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1.4f);
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.drawAdd(batch);
            }
            batch.End();

            // draw anything over everything else
            SCREEN_MANAGER.spriteBasicIntensity.SetValue(1f);
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            foreach (Animation anim in PLAYER.currentSession.animations)
            {
                anim.draw(batch);
            }
            foreach (Crew crewMan in PLAYER.currentSession.corpses)
            {
                crewMan.drawExternal(batch, constantScale);
            }
            batch.End();

            if (sensorPer != 0)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.LinearClamp, null, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                batch.DrawString(SCREEN_MANAGER.FFMed, (sensorRangeVisual / 2000f).ToString() + "km", new Vector2(PLAYER.currentShip.position.X + sensorRangeVisual, PLAYER.currentShip.position.Y), new Color(110, 125, 130) * sensorPer, 0f, Vector2.Zero, constantScale, SpriteEffects.None, 0.5f);
                batch.End();
                batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, RasterizerState.CullNone, SCREEN_MANAGER.spriteBasic);
                SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicSensor;
                sensorReach = new Rectangle((int)(PLAYER.currentShip.position.X - sensorRangeVisual), (int)(PLAYER.currentShip.position.Y - sensorRangeVisual), (int)sensorRangeVisual * 2, (int)sensorRangeVisual * 2);
                batch.Draw(depthRT, sensorReach, null, (Color.White * sensorPer) * 4, 0, Vector2.Zero, SpriteEffects.None, 0);
                sensorReach = new Rectangle((int)(PLAYER.currentShip.position.X - PLAYER.currentShip.scanRange), (int)(PLAYER.currentShip.position.Y - PLAYER.currentShip.scanRange), (int)PLAYER.currentShip.scanRange * 2, (int)PLAYER.currentShip.scanRange * 2);
                batch.Draw(depthRT, sensorReach, null, (Color.White * sensorPer) * 0.4f, 0, Vector2.Zero, SpriteEffects.None, 0);
                batch.End();
            }

            SCREEN_MANAGER.spriteBasic.CurrentTechnique = SCREEN_MANAGER.spriteBasicPixel;

            PARTICLE.drawSet(1); // niiice. Draw non-normalmapped animations now (and nothing else, it seems)

            SCREEN_MANAGER.postProcessing.Draw(lightRT, null); LIGHTBAG.reset();

            // draw UI separate because this is what causes it to blend correctly
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, RasterizerState.CullCounterClockwise, SCREEN_MANAGER.spriteBasic);
            if (SCREEN_MANAGER.showUI)
            {
                foreach (Vector2 lead in leads)
                {
                    batch.Draw(SCREEN_MANAGER.GameArt[43], lead, null, Color.White, 0f, leadOrigin, 1f, SpriteEffects.None, 0f);
                }
            }
            foreach (CargoPod pod in PLAYER.currentSession.cargo)
            {
                batch.Draw(SCREEN_MANAGER.GameArt[106], pod.position, null, Color.White, 0, UNavigation.cargoOffset, constantScale / 2, SpriteEffects.None, 0.3f);
            }

            // draw the icon representing other ships and stations on the globalmap
            if (cameraPos.Z > 4000)
            {
                foreach (Ship shippy in PLAYER.currentSession.allShips.Values)
                {
                    if (shippy.grid == grid) // draw things in sector
                    {
                        if (shippy.bBox.Intersects(viewableArea) && Vector2.Distance(shippy.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                        {
                            if (shippy.faction != CONFIG.deadShipFaction)
                            {
                                int choice = 0;
                                if (shippy.checkMassFast() > 700) { choice = 1; }
                                if (shippy.checkMassFast() > 2400) { choice = 2; }
                                if (shippy.checkMassFast() > 10000) { choice = 2; }
                                if (shippy.checkMassFast() > 40000) { choice = 3; }
                                if (shippy == PLAYER.currentShip) { batch.Draw(SCREEN_MANAGER.ShipIcons[8], shippy.position, null, Color.White, shippy.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[8], constantScale, SpriteEffects.None, 0.3f); }
                                else
                                {
                                    batch.Draw(SCREEN_MANAGER.ShipIcons[choice], shippy.position, null, Color.White, shippy.rotationAngle, SCREEN_MANAGER.ShipIconOrigins[choice], constantScale, SpriteEffects.None, 0.3f);
                                }
                            }
                            else
                            {
                                batch.Draw(SCREEN_MANAGER.GameArt[96], shippy.position, null, Color.White, shippy.rotationAngle, MiniMap.neutralIconOffset, constantScale, SpriteEffects.None, 0.3f);
                            }
                        }
                    }
                }
                // think about this more...
                foreach (Station station in PLAYER.currentSession.stations)
                {
                    if (station.bBox.Intersects(viewableArea))
                    {
                        if (PLAYER.currentGame != null && station.id == PLAYER.currentGame.homeBaseId)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[32], station.position, null, Color.White, 0, UNavigation.iconHomeffset, constantScale, SpriteEffects.None, 0.3f);
                        }
                        else if (station.grid == grid && station.bBox.Intersects(viewableArea) && Vector2.Distance(station.position, PLAYER.currentShip.position) <= PLAYER.currentShip.scanRange)
                        {
                            batch.Draw(SCREEN_MANAGER.GameArt[7], station.position, null, Color.White, 0, UNavigation.icon2Offset, constantScale / 2, SpriteEffects.None, 0.3f);
                        }
                    }
                }
            }
            batch.End();

            // draw non-affected by gamma background
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullCounterClockwise, null);
            batch.Draw(SCREEN_MANAGER.white, screenRect, PLAYER.currentSession.fogColor); 
            try { batch.DrawString(SCREEN_MANAGER.Font1, SCREEN_MANAGER.debug1, Vector2.Zero, CONFIG.textColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f); }
            catch { SCREEN_MANAGER.debug1 = ""; }
            batch.End();

            base.Draw(gameTime, batch);
        }

        private void drawUI(SpriteBatch batch)
        {
            minimap.draw(batch, Color.White);
            int numHotbars = 0;
            foreach (ShipSpellWidget mabar in hotBar) { mabar.draw(batch, Color.White); if (mabar.visible) { numHotbars++; } }
            if (numHotbars > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[105], systemBracket1, Color.White);
            }
            if (numHotbars > 1)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[106], systemBracket2, Color.White);
            }
            for (int i = 0; i < PLAYER.currentShip.status.Count; i++)
            {
                StatusEffect statuhoe = PLAYER.currentShip.status[i];

                if (statuhoe.isDebuff) { batch.Draw(SCREEN_MANAGER.effectDebuffArt, status[i], statuhoe.icon, Color.White); }
                else { batch.Draw(SCREEN_MANAGER.effectBuffArt, status[i], statuhoe.icon, Color.White); }
            }
            if (debuffCount > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[103], debuffBracket, Color.White);
            }
            if (buffCount > 0)
            {
                batch.Draw(SCREEN_MANAGER.MenuArt[104], buffBracket, Color.White);
            }

            if (PLAYER.currentGame != null) { PLAYER.currentGame.team.draw(batch, Color.White); }
            stationInfo.draw(batch, Color.White);

           // draw nav console if in that console
            if (isNavConsole)
            {
                // draw stuffs
                batch.Draw(SCREEN_MANAGER.MenuArt[99], speedUnderPos, Color.White);
                engineBar.draw(batch, Color.White);
                if (PLAYER.currentShip.dockingActive) { batch.Draw(SCREEN_MANAGER.MenuArt[94], dockingGlowPos, Color.White); }
                if (travel.glow) { batch.Draw(SCREEN_MANAGER.MenuArt[94], travelGlowPos, Color.White); }
                if (PLAYER.currentShip.scoopMode) { batch.Draw(SCREEN_MANAGER.MenuArt[100], scoopGlowPos, Color.White); }

                // word from above do NOT, I REPEAT.... do NOT squeeze the trigger!
                batch.DrawString(SCREEN_MANAGER.FFMed, travelRead, speedTextPos, turretBarColor, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                batch.DrawString(SCREEN_MANAGER.FFTiny, travelLabel, speedLabelPos, turretBarColor, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

                dockNow.Draw(batch); undock.Draw(batch);
                if (boostCharging)
                {
                    batch.Draw(SCREEN_MANAGER.MenuArt[87], boostGagePos, Color.White);
                    batch.Draw(SCREEN_MANAGER.MenuArt[88], boostBarPos, boostBarScaler, Color.White);
                }
                // end drawing with regular blendstate mode, guys
                batch.End();
                // draw speedo elements (also constructs their own spritebatch)
                speedo.draw(batch, Color.White);
                batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, RasterizerState.CullCounterClockwise, null);
            }

        }

        private void drawPasses(SpriteBatch batch)
        {
            SCREEN_MANAGER.baseView.SetValue(view); SCREEN_MANAGER.baseProject.SetValue(project); SCREEN_MANAGER.baseTime.SetValue(damageGlowPulse);
            SCREEN_MANAGER.lightView.SetValue(view); SCREEN_MANAGER.lightProject.SetValue(project);
            SCREEN_MANAGER.depthView.SetValue(view); SCREEN_MANAGER.depthProject.SetValue(project);
            SCREEN_MANAGER.arcView.SetValue(view); SCREEN_MANAGER.arcProject.SetValue(project);

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp; SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp; SCREEN_MANAGER.Device.SamplerStates[3] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[4] = SamplerState.PointClamp; SCREEN_MANAGER.Device.SamplerStates[5] = SamplerState.PointClamp;

            // 1 - create base layers (diffuse, depth, normal, emission) and clean up textures
            drawBumpyStuff(batch);
            
            // 2 - create lightmap from diffuse + normal
            drawLightMap(batch);

            // 2.5 - create arcs if necessary
            drawArcs();
            
            // 3 - combine diffuse, depth, emission lightmap, and arcs into one layer. Plus.. background!
            combinePasses(batch);

            // 4 - apply specular and post process textures (additively)
            applyToScreen(batch);

            SCREEN_MANAGER.Device.Textures[1] = null; SCREEN_MANAGER.Device.Textures[2] = null;
            SCREEN_MANAGER.Device.Textures[3] = null; SCREEN_MANAGER.Device.Textures[4] = null;
            SCREEN_MANAGER.Device.Textures[5] = null;

        }

        private void drawBumpyStuff(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTargets(null);
            SCREEN_MANAGER.Device.SetRenderTargets(depthRT, diffuseRT, normalRT, emissionRT);
            SCREEN_MANAGER.Device.Clear(backgroundClear);

            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Solid"];
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            SCREEN_MANAGER.baseMat.Parameters["DamageTexture"].SetValue(SCREEN_MANAGER.damageTexture);
            SCREEN_MANAGER.baseOrder.SetValue(1);

            // draw rocks with batching because yolo-lo
            PLAYER.currentSession.terrain.GetItems(viewableArea, ref rocks);
            int draws = 0;
            for (int i = 0; i < PLAYER.currentSession.terrainBatches; i++)
            {
                bool first = true;
                foreach (SpaceTerrain terrain in rocks)
                {
                    if (first)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(terrain.top);
                        SCREEN_MANAGER.baseNorm.SetValue(terrain.bump); SCREEN_MANAGER.baseSpec.SetValue(terrain.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(terrain.emit);
                        first = false;
                    }
                    SCREEN_MANAGER.baseRotation.SetValue(terrain.rotationAngle);
                    batch.Draw(terrain.top, terrain.position, null, Color.White, terrain.rotationAngle, terrain.artOrigin, 1f, SpriteEffects.None, 1f);
                    draws++;
                }
            }
            if (draws < rocks.Count)
            {
                foreach (SpaceTerrain terrain in rocks)
                {
                    SCREEN_MANAGER.baseBot.SetValue(terrain.top); SCREEN_MANAGER.baseNorm.SetValue(terrain.bump); SCREEN_MANAGER.baseSpec.SetValue(terrain.spec);
                    SCREEN_MANAGER.baseEmit.SetValue(terrain.emit);
                    SCREEN_MANAGER.baseRotation.SetValue(terrain.rotationAngle);
                    batch.Draw(terrain.top, terrain.position, null, Color.White, terrain.rotationAngle, terrain.artOrigin, 1f, SpriteEffects.None, 1f);
                }
            }

            // draw stations
            foreach (Station i in PLAYER.currentSession.stations)
            {
                if (i.grid == grid)
                {
                    if (i.bump != null)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(i.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(i.bump); SCREEN_MANAGER.baseSpec.SetValue(i.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(i.emit);
                        SCREEN_MANAGER.baseRotation.SetValue(i.rotationAngle);
                        batch.Draw(i.top, i.position, null, Color.White, i.rotationAngle, i.artOrigin, 1f, SpriteEffects.None, 1f);

                        if (i.turrets != null)
                        {
                            foreach (Turret turret in i.turrets)
                            {
                                if (turret != null)
                                {
                                    if (turret.visible)
                                    {
                                        if (turret.art != null)
                                        {
                                            SCREEN_MANAGER.baseBot.SetValue(turret.art);
                                            SCREEN_MANAGER.baseNorm.SetValue(turret.bump); SCREEN_MANAGER.baseSpec.SetValue(turret.spec);
                                            SCREEN_MANAGER.baseEmit.SetValue(turret.emit);
                                            SCREEN_MANAGER.baseRotation.SetValue(turret.rotationAngle);
                                            batch.Draw(turret.art, turret.position, null, Color.White, turret.rotationAngle, turret.origin, 1f, SpriteEffects.None, 1f);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }

            // draw cargo pods
            SCREEN_MANAGER.baseBot.SetValue(SCREEN_MANAGER.GameArt[101]);
            SCREEN_MANAGER.baseNorm.SetValue(SCREEN_MANAGER.GameArt[103]); SCREEN_MANAGER.baseSpec.SetValue(SCREEN_MANAGER.GameArt[104]);
            SCREEN_MANAGER.baseEmit.SetValue(SCREEN_MANAGER.GameArt[102]);

            foreach (CargoPod i in PLAYER.currentSession.cargo)
            {
                SCREEN_MANAGER.baseRotation.SetValue(i.rotationAngle);
                batch.Draw(SCREEN_MANAGER.GameArt[101], i.position, null, Color.White, i.rotationAngle, CargoPod.origin, 1f, SpriteEffects.None, 0.6f);
            }

            // draw ships
            foreach (Ship i in PLAYER.currentSession.allShips.Values)
            {
                if (i.grid == grid)
                {
                    if (i.bump != null)
                    {
                        SCREEN_MANAGER.baseBot.SetValue(i.bot);
                        SCREEN_MANAGER.baseNorm.SetValue(i.bump); SCREEN_MANAGER.baseSpec.SetValue(i.spec);
                        SCREEN_MANAGER.baseEmit.SetValue(i.emit);
                        SCREEN_MANAGER.baseRotation.SetValue(i.rotationAngle);
                        SCREEN_MANAGER.baseOrder.SetValue((int)i.id);
                        SCREEN_MANAGER.baseSize.SetValue(new Vector2(i.bot.Width, i.bot.Height));
                        batch.Draw(i.top, i.position, null, Color.White, i.rotationAngle, i.artOrigin, 1f, SpriteEffects.None, 1f);
                        if (i.turrets != null)
                        {
                            foreach (Turret turret in i.turrets)
                            {
                                if (turret != null)
                                {
                                    if (turret.visible)
                                    {
                                        if (turret.art != null)
                                        {
                                            SCREEN_MANAGER.baseBot.SetValue(turret.art);
                                            SCREEN_MANAGER.baseNorm.SetValue(turret.bump); SCREEN_MANAGER.baseSpec.SetValue(turret.spec);
                                            SCREEN_MANAGER.baseEmit.SetValue(turret.emit);
                                            SCREEN_MANAGER.baseRotation.SetValue(turret.rotationAngle);
                                            batch.Draw(turret.art, turret.position, null, Color.White, turret.rotationAngle, turret.origin, 1f, SpriteEffects.None, 1f);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }

            batch.End();

            // draw shields
            SCREEN_MANAGER.Device.SetRenderTargets(shieldsRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.baseMat.CurrentTechnique = SCREEN_MANAGER.baseMat.Techniques["Shield"];
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, SCREEN_MANAGER.baseMat);
            foreach (Ship shippy in PLAYER.currentSession.allShips.Values)
            {
                if (shippy.grid == grid && shippy.bump != null)
                {
                    if ((shippy.bBox.X + shippy.bBox.Width > viewableArea.X)
                        && (shippy.bBox.X < viewableArea.X + viewableArea.Width)
                        && (shippy.bBox.Y + shippy.bBox.Height > viewableArea.Y)
                        && (shippy.bBox.Y < viewableArea.Y + viewableArea.Height))
                    {
                        batch.Draw(shippy.bot, shippy.position, null, Color.White, shippy.rotationAngle, shippy.artOrigin, 1f, SpriteEffects.None, 1f);
                    }
                }
            }

            batch.End();
        }

        private void drawLightMap(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTargets(null); SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.lights.Parameters["DepthTexture"].SetValue(depthRT);
            SCREEN_MANAGER.lights.Parameters["DiffuseTexture"].SetValue(diffuseRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, SCREEN_MANAGER.lights);

            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["DominantLight"];
            SCREEN_MANAGER.lightDomIntense.SetValue(PLAYER.currentSession.lightIntensity);
            SCREEN_MANAGER.lightDomColor.SetValue(PLAYER.currentSession.lightColor.ToVector4());
            SCREEN_MANAGER.lightDomDir.SetValue(lightDirection);
            SCREEN_MANAGER.lightAmbColor.SetValue(PLAYER.currentSession.ambLightColor.ToVector3());
            batch.Draw(normalRT, Vector2.Zero, Color.White);

            SCREEN_MANAGER.lights.CurrentTechnique = SCREEN_MANAGER.lights.Techniques["PointLight"];
            Vector3[] mLightColor = new Vector3[4]; float[] mLightIntense = new float[4];
            float[] mLightDecay = new float[4]; Vector3[] mLightPos = new Vector3[4];

            int sets = 0; int progIndex = 0;
            while (sets < LIGHTBAG.lights.Count)
            {
                mLightColor[progIndex] = LIGHTBAG.lights[sets].color; mLightIntense[progIndex] = LIGHTBAG.lights[sets].intensity;
                mLightDecay[progIndex] = LIGHTBAG.lights[sets].attenuation; mLightPos[progIndex] = LIGHTBAG.lights[sets].position;
                sets++; progIndex++;
                if (progIndex == 4)
                {
                    SCREEN_MANAGER.lightColor.SetValue(mLightColor);
                    SCREEN_MANAGER.lightIntense.SetValue(mLightIntense);
                    SCREEN_MANAGER.lightDecay.SetValue(mLightDecay);
                    SCREEN_MANAGER.lightPos.SetValue(mLightPos);
                    batch.Draw(normalRT, Vector2.Zero, Color.White); progIndex = 0;
                }
            }
            if (progIndex > 0)
            {
                for(; progIndex < 4; progIndex++) { mLightColor[progIndex] = Vector3.Zero; mLightIntense[progIndex] = 0; mLightDecay[progIndex] = 0; mLightPos[progIndex] = Vector3.Zero; }
                SCREEN_MANAGER.lightColor.SetValue(mLightColor);
                SCREEN_MANAGER.lightIntense.SetValue(mLightIntense);
                SCREEN_MANAGER.lightDecay.SetValue(mLightDecay);
                SCREEN_MANAGER.lightPos.SetValue(mLightPos);
                batch.Draw(normalRT, Vector2.Zero, Color.White);
            }

            batch.End();
        }

        private void combinePasses(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.SetRenderTarget(diffuseRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.combine.Parameters["DepthTexture"].SetValue(depthRT); SCREEN_MANAGER.combine.Parameters["EmissTexture"].SetValue(emissionRT);
            SCREEN_MANAGER.combine.Parameters["ArcsTexture"].SetValue(arcsRT); SCREEN_MANAGER.combine.Parameters["ShieldTexture"].SetValue(shieldsRT);
            SCREEN_MANAGER.combine.Parameters["BackgroundTexture"].SetValue(backdrop);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.combine);

            batch.Draw(lightRT, Vector2.Zero, Color.White);

            batch.End();
        }

        private void applyToScreen(SpriteBatch batch)
        {
            SCREEN_MANAGER.Device.Textures[1] = null; SCREEN_MANAGER.Device.Textures[2] = null;

            SCREEN_MANAGER.Device.SetRenderTarget(lightRT);
            SCREEN_MANAGER.Device.Clear(Color.Black);

            SCREEN_MANAGER.reflections.Parameters["NormalTexture"].SetValue(normalRT); SCREEN_MANAGER.reflections.Parameters["ReflectivityTexture"].SetValue(emissionRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, SCREEN_MANAGER.reflections);
            batch.Draw(diffuseRT, Vector2.Zero, new Rectangle(0, 0, screenWidth, screenHeight), Color.White);
            batch.End();

            SCREEN_MANAGER.Device.SamplerStates[0] = SamplerState.PointClamp; SCREEN_MANAGER.Device.SamplerStates[1] = SamplerState.PointClamp;
            SCREEN_MANAGER.Device.SamplerStates[2] = SamplerState.PointClamp;
            SCREEN_MANAGER.depthTest.Parameters["DepthTexture"].SetValue(depthRT);
            batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, SCREEN_MANAGER.depthTest); SCREEN_MANAGER.depthOrder.SetValue(1);
            foreach (Ship shippy in PLAYER.currentSession.allShips.Values)
            {
                if (shippy.grid == grid)
                {
                    if (shippy.bBox.Intersects(viewableArea))
                    {
                        SCREEN_MANAGER.depthOrder.SetValue((int)shippy.id);
                        // draw engine burns and thruster jets from here (since they will need to have different txs/nm/dm in the near to middle future)
                        foreach (EngineBurn burn in shippy.engineAnims)
                        {
                            burn.drawAdd(batch);
                        }
                        foreach (ThrusterJet ween in shippy.allJets)
                        {
                            ween.drawAdd(batch);
                        }
                    }
                }
            }
            batch.End();
        }



        // set up rendertargets, etc.
        private void drawArcs()
        {
            if (SCREEN_MANAGER.showUI && PLAYER.currentConsole != null)
            {
                SCREEN_MANAGER.Device.SetRenderTarget(arcsRT);
                SCREEN_MANAGER.Device.Clear(backgroundClear);

                SCREEN_MANAGER.Device.Textures[1] = depthRT;
                SCREEN_MANAGER.Device.BlendState = SCREEN_MANAGER.lightenBlend;

                arcBatch.Begin(SCREEN_MANAGER.arcShader);

                arcBatch.End();
            }
        }
        #endregion

    }
#endif
}
