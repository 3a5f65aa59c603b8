/*
 * Sets up and drives a MonoGame game: the constructor configures graphics, audio and Steam,
 * Initialize sets timing and calls into LoadContent, and loadStuff fills the static SCREEN_MANAGER
 * with textures, fonts, effects and subsystems before the first screen is shown. Each frame,
 * Update forwards to SCREEN_MANAGER.Update, which can ask the game to exit, and Draw forwards to
 * SCREEN_MANAGER.Draw. Long work can be run through loadingScreenThis, which starts a worker
 * thread and, until it ends, replaces the normal loop with its own one that draws a loading
 * animation, pumps window events and runs GPU jobs queued by other threads. While that runs,
 * suppressDraw keeps Draw from presenting frames, and the two static GridRegion queues exist only
 * for that span.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;

namespace CoOpSpRpG
{
    /// <summary>
    /// Game subclass that owns the SpriteBatch and routes MonoGame's lifecycle calls (Initialize,
    /// LoadContent, BeginRun, Update, Draw, EndRun) into the static SCREEN_MANAGER and the other
    /// subsystems.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Shared batch for all screen drawing. It is created in loadStuff, so it stays null until
        /// LoadContent has run.
        /// </summary>
        public SpriteBatch spriteBatch;

        /// <summary>
        /// Set in the constructor to the last constructed Game1, so static code can reach the
        /// running game.
        /// </summary>
        public static Game1 instance;
        /// <summary>
        /// Input queue for regions that need GPU work done on this thread. It is non-null only
        /// while doLoadScreen runs, and the loop processes at most one region per drawn frame.
        /// </summary>
        public static ConcurrentQueue<GridRegion> threadRenderBypassIn;
        /// <summary>
        /// Output queue that receives each region from the input queue once doGPUMagic has run on
        /// it. Like the input queue, it exists only during a loading screen.
        /// </summary>
        public static ConcurrentQueue<GridRegion> threadRenderBypassOut;
        /// <summary>
        /// Holds the MonoGame window once Initialize has run; it is null before that.
        /// </summary>
        public GameWindow winForm;

        /// <summary>
        /// While true, Draw returns at once, so the loading loop in doLoadScreen is the only code
        /// presenting frames.
        /// </summary>
        bool suppressDraw = false;

        /// <summary>
        /// Wraps the delegate in a new, unstarted thread and shows the loading screen until that
        /// thread finishes. The call blocks the caller for the whole span.
        /// </summary>
        public void loadingScreenThis(ThreadStart action)
        {
            Thread t = new Thread(action);
            doLoadScreen(t);
        }

        /// <summary>
        /// Takes a thread the caller built. It must not be started yet, because doLoadScreen calls
        /// Start on it, and Start on a running or finished thread throws.
        /// </summary>
        public void loadingScreenThis(Thread t)
        {
            doLoadScreen(t);
        }

        /// <summary>
        /// MonoGame's step that does the GPU work other threads queue for this one (their textures).
        /// </summary>
        public static readonly MethodInfo runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Runs the given thread to completion while keeping the window alive on the calling
        /// thread: it draws a loading animation and pumps window events until the thread ends.
        /// The normal Draw is blocked via suppressDraw for the whole span, so only this loop
        /// presents frames. The call does not return until the worker thread is no longer alive.
        /// </summary>
        private void doLoadScreen(Thread t)
        {
            // Set before anything else so that a Draw reached through the event pumping below
            // cannot draw over the loading frames.
            suppressDraw = true;
            // Unbinds any render target left from earlier drawing, so the loading frames go to the
            // back buffer that EndDraw presents.
            SCREEN_MANAGER.Device.SetRenderTarget(null);
            // Both queues are replaced with fresh, empty ones on each call, so items left from an
            // earlier loading screen are never seen.
            threadRenderBypassIn = new ConcurrentQueue<GridRegion>();
            threadRenderBypassOut = new ConcurrentQueue<GridRegion>();


            Thread doThread = t;

            // The animation is advanced by the same scaled delta as the frame timer, so it moves
            // at the game's time scale, not at raw wall-clock speed.
            LoadingAnimation animation = new LoadingAnimation();
            animation.Init();
            float delta = 0;
            Stopwatch animationWatch = new Stopwatch();
            // The worker starts only after the queues and the animation exist, so it can enqueue
            // regions from its first instruction. The stopwatch starts right after, so the first
            // delta covers only the loop.
            doThread.Start();
            animationWatch.Start();
            // A zeroed GameTime is passed to SCREEN_MANAGER.Draw, because this loop keeps no game
            // clock of its own.
            GameTime dummy = new GameTime();
            float timer = 0;
            // Reads MonoGame's non-public Platform field by reflection. The loop needs the
            // platform object to pump window events, which Game does not expose.
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            // Looks up the SDL platform's event-loop method on the actual platform type. Invoking
            // it once per iteration processes the window messages that have queued up.
            MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            // Polls the worker's liveness once per iteration. The loop ends on the first check
            // after the thread's delegate returns or throws.
            while (doThread.IsAlive)
            {
                // Real elapsed seconds are divided by bulletTime, so a bulletTime of 2 halves each
                // delta. The 0.017 threshold then needs about 0.034 real seconds, which halves the
                // frame rate of the loading screen.
                delta = (float)animationWatch.Elapsed.TotalSeconds / SCREEN_MANAGER.bulletTime;
                animationWatch.Restart();
                animation.Update(delta);
                // Example with bulletTime 1 and 0.005 s per iteration: timer reads 0.005, 0.010,
                // 0.015, then 0.020. That passes 0.017, so a frame is drawn on every fourth
                // iteration, or at most about 58 frames per second.
                timer += delta;
                if (timer >= 0.017)
                {
                    // BeginDraw can return false, for example when the device is not ready. In
                    // that case the frame is skipped, but the timer below is still reset.
                    if (BeginDraw())
                    {
                        try
                        {
                            // The active screen is drawn first and the animation after it, so the
                            // animation appears on top.
                            SCREEN_MANAGER.Draw(dummy, spriteBatch);
                            animation.Draw(spriteBatch);
                            GridRegion toRender;
                            // Only one queued region is taken per drawn frame. A backlog of N
                            // regions therefore needs N frames, and each worker waiting on a
                            // region is held for that many frames.
                            if (threadRenderBypassIn.TryDequeue(out toRender))
                            {
                                // Runs the region's GPU step with the game's shared batch. This
                                // happens here because the GPU calls need the thread that owns the
                                // device, which is the thread running this loop.
                                toRender.doGPUMagic(SCREEN_MANAGER.game.spriteBatch);
                                // Hands the same region instance back on the output queue, where
                                // the code that submitted it can pick it up once the GPU step has
                                // finished.
                                threadRenderBypassOut.Enqueue(toRender);
                            }
                        }
                        catch
                        {
                            // If any drawing above threw while a batch was open, End closes it so
                            // the next frame's Begin does not fail. A failure of End itself is
                            // ignored.
                            try
                            {
                                spriteBatch.End();
                            }
                            catch
                            {
                            }
                        }
                        // EndDraw presents the frame. Its exceptions are swallowed, so a failed
                        // present never stops the loop while the worker is still running.
                        try
                        {
                            EndDraw();
                        }
                        catch
                        {

                        }
                    }
                    // Reset to zero, not reduced by the threshold, so any overshoot is dropped.
                    // With 0.020 accumulated, the 0.003 beyond 0.017 does not count toward the
                    // next frame.
                    timer = 0;
                }
                // Sleep(0) gives the rest of this time slice to any other ready thread, such as
                // the worker, without a fixed delay.
                Thread.Sleep(0);

                // Runs every iteration, not just on drawn frames, so window events and queued GPU
                // jobs are handled as often as the loop turns.
                try
                {
                    // The two steps of MonoGame's own loop that Tick leaves out: the window's
                    // events, which keeps the window responsive during long loads, and the GPU work
                    // that other threads queue for this one (a worker loading a texture waits on it).
                    pumpEvents.Invoke(platform, null);
                    // This call comes after pumpEvents in the same try, so if pumping throws in an
                    // iteration, the queued GPU jobs wait for the next iteration. Every exception
                    // from either call is discarded.
                    runQueued.Invoke(null, null);
                }
                catch
                {
                }
            }
            // Cleanup runs only once the worker is no longer alive. From then on, code that
            // touches the bypass queues sees null until the next loading screen.
            animationWatch.Stop();
            threadRenderBypassIn = null;
            threadRenderBypassOut = null;
            // Cleared last so that normal Draw calls resume only after the loading state has been
            // torn down.
            suppressDraw = false;
        }

        /// <summary>
        /// Holds the GameTime from the most recent Update call, so code outside the frame callbacks
        /// can read it. It is null before the first Update.
        /// </summary>
        public GameTime gameTime;


        /// <summary>
        /// Everything set here runs before Initialize. The GraphicsDeviceManager has to be created
        /// in the Game constructor so that MonoGame registers it and builds the device from these
        /// settings.
        /// </summary>
        public Game1()
        {
            // Steam is initialized before any other setup, and its result is not checked.
            Steamworks.SteamAPI.Init();
            // The static references are set before the graphics manager is built, so
            // SCREEN_MANAGER can reach the game from any point in later setup.
            instance = this;
            SCREEN_MANAGER.game = this;
            SCREEN_MANAGER.graphics = new GraphicsDeviceManager(this);
            // Asks for a back buffer with a 24-bit depth buffer and an 8-bit stencil buffer,
            // together with the Reach graphics profile.
            SCREEN_MANAGER.graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            SCREEN_MANAGER.graphics.GraphicsProfile = GraphicsProfile.Reach;

            // Turning vsync off lets the fixed time step set in Initialize, not the monitor
            // refresh, pace Update.
            SCREEN_MANAGER.graphics.SynchronizeWithVerticalRetrace = false;
            Content.RootDirectory = "Content";

            // The audio device is started in the constructor, so it is ready before any content or
            // subsystem loads.
            ProjectFrankenstein.AudioDevice.Initialize();
            // The window starts at 800 by 460 pixels. ApplyChanges below commits these settings
            // together with the borderless flag.
            SCREEN_MANAGER.graphics.PreferredBackBufferWidth = 800;
            SCREEN_MANAGER.graphics.PreferredBackBufferHeight = 460;
            // Removes the border of the game window.
            SCREEN_MANAGER.graphics.IsFullScreen = false;
            Window.IsBorderless = true;
            SCREEN_MANAGER.graphics.ApplyChanges();
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Fixed time step makes MonoGame call Update at its target interval, which defaults to
            // 60 calls per second, while Draw runs as the timing allows.
            IsMouseVisible = true;
            IsFixedTimeStep = true;
            SCREEN_MANAGER.graphics.SynchronizeWithVerticalRetrace = false;

            // The handler is empty, so size changes currently have no effect through this path.
            Window.ClientSizeChanged += new EventHandler<EventArgs>(Window_ClientSizeChanged);
            // Kept so that other code can work on the game window.
            winForm = Window;
            // base.Initialize initializes components and then calls LoadContent, so loadStuff runs
            // inside this call.
            base.Initialize();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // All loading happens in loadStuff, so LoadContent holds no logic of its own.
            loadStuff();
        }

        /// <summary>
        /// Loads every shared asset into SCREEN_MANAGER and starts the subsystems. Its order
        /// matters: configuration comes first, SCREEN_MANAGER.Content and Device are set before the
        /// fonts and 1x1 textures that use them, and the loading screen is made active before the
        /// subsystems start.
        /// </summary>
        private void loadStuff()
        {
            // Configuration is set up and loaded before anything else, so the later init calls can
            // read the loaded settings.
            CONFIG.Init();
            CONFIG.load();
            DATA_FOLDER.init();
            BACKDROP.Load(GraphicsDevice, Services);


            CHARACTER_DATA.init();
            DEPOSITE_BAG.Init();
            // Profiles are kept in a "profiles" folder under the process's current working
            // directory, which is not necessarily the folder that holds the executable. The same
            // path is given to both PROGRESS and Profile.
            PROGRESS.ProfileDirectory = Profile.directory = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "profiles");

            SCREEN_MANAGER.debug1 = "";
            SCREEN_MANAGER.postProcessing = new BloomPostProcess(Content, GraphicsDevice);

            // Subscribes PROCESS_REGISTER to the cosmInit event, so it runs its init step each
            // time that event is raised.
            EVENTS.cosmInit += PROCESS_REGISTER.handleInit;

            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The splash screen texture is loaded ahead of the menu art and assigned on its own.
            SCREEN_MANAGER.SplashScreen = Content.Load<Texture2D>("SplashScreen");

            // The menu art table has 301 slots. Hard-coded indices fill 1 through 237 and 243
            // through 300. Slot 0 and slots 238 through 242 are filled only if a MenuArts value
            // lands on them; otherwise they stay null.
            Texture2D[] a = new Texture2D[301];
            a[1] = Content.Load<Texture2D>("button");
            a[2] = Content.Load<Texture2D>("textentry");
            a[3] = Content.Load<Texture2D>("Logo");
            a[4] = Content.Load<Texture2D>("VerticalScroll");
            a[5] = Content.Load<Texture2D>("menutile");
            a[6] = Content.Load<Texture2D>("menudark");
            a[7] = Content.Load<Texture2D>("LT_Corner");
            a[8] = Content.Load<Texture2D>("Horizontal_Top");
            a[9] = Content.Load<Texture2D>("RT_Corner");
            a[10] = Content.Load<Texture2D>("Vertical_left");
            a[11] = Content.Load<Texture2D>("Vertical_Right");
            a[12] = Content.Load<Texture2D>("LD_corner");
            a[13] = Content.Load<Texture2D>("Horizontal_Down");
            a[14] = Content.Load<Texture2D>("RD_corner");
            a[15] = Content.Load<Texture2D>("Modul_underlay");
            a[16] = Content.Load<Texture2D>("Bar_underlay_repeatable");
            a[17] = Content.Load<Texture2D>("SubCategory");
            a[18] = Content.Load<Texture2D>("Category");
            a[19] = Content.Load<Texture2D>("Modul_underlay_MO");
            a[20] = Content.Load<Texture2D>("Bar_underlay_bottom");
            a[21] = Content.Load<Texture2D>("Paggination_left");
            a[22] = Content.Load<Texture2D>("Paggination_right");
            a[23] = Content.Load<Texture2D>("Paggination_left_MO");
            a[24] = Content.Load<Texture2D>("Paggination_right_MO");
            a[25] = Content.Load<Texture2D>("Paggination_middle");
            a[26] = Content.Load<Texture2D>("Category_underlay");
            a[27] = Content.Load<Texture2D>("Category_underlay_MO");
            a[28] = Content.Load<Texture2D>("AnimbuttonLeft");
            a[29] = Content.Load<Texture2D>("AnimbuttonMiddle");
            a[30] = Content.Load<Texture2D>("AnimbuttonRight");
            a[31] = Content.Load<Texture2D>("AnimbuttonLeft_r");
            a[32] = Content.Load<Texture2D>("AnimbuttonMiddle_r");
            a[33] = Content.Load<Texture2D>("AnimbuttonRight_r");
            a[34] = Content.Load<Texture2D>("AnimbuttonLeft_MO");
            a[35] = Content.Load<Texture2D>("AnimbuttonMiddle_MO");
            a[36] = Content.Load<Texture2D>("AnimbuttonRight_MO");
            a[37] = Content.Load<Texture2D>("AnimbuttonLeft_r_MO");
            a[38] = Content.Load<Texture2D>("AnimbuttonMiddle_r_MO");
            a[39] = Content.Load<Texture2D>("AnimbuttonRight_r_MO");
            a[40] = Content.Load<Texture2D>("AnimbuttonLeft_moving");
            a[41] = Content.Load<Texture2D>("AnimbuttonRight_moving");
            a[42] = Content.Load<Texture2D>("AnimbuttonLeft_r_moving");
            a[43] = Content.Load<Texture2D>("Animbuttonright_r_moving");
            a[44] = Content.Load<Texture2D>("Tooltop_Description_top");
            a[45] = Content.Load<Texture2D>("Tooltop_Description_middle");
            a[46] = Content.Load<Texture2D>("Tooltop_Description_Bottom");
            a[47] = Content.Load<Texture2D>("Tooltop_Top_Name");
            a[48] = Content.Load<Texture2D>("Tooltop_End_Price");
            a[49] = Content.Load<Texture2D>("Tooltip_end_noTag");
            a[50] = Content.Load<Texture2D>("Other_stat");
            a[51] = Content.Load<Texture2D>("Dominant_Stat");
            a[52] = Content.Load<Texture2D>("EnginesM");
            a[53] = Content.Load<Texture2D>("WeaponsM");
            a[54] = Content.Load<Texture2D>("StructureM");
            a[55] = Content.Load<Texture2D>("UtilityM");
            a[56] = Content.Load<Texture2D>("ControlM");
            a[57] = Content.Load<Texture2D>("CrewM");
            a[58] = Content.Load<Texture2D>("DefenseM");
            a[59] = Content.Load<Texture2D>("ReactorsM");
            a[60] = Content.Load<Texture2D>("Ship_stats_stat_Name");
            a[61] = Content.Load<Texture2D>("Ship_stats_stat_Value");
            a[62] = Content.Load<Texture2D>("Ship_stats_name");
            a[63] = Content.Load<Texture2D>("Ship_stats_END_Total");
            a[64] = Content.Load<Texture2D>("plus");
            a[65] = Content.Load<Texture2D>("Minus");
            a[66] = Content.Load<Texture2D>("Object");
            a[67] = Content.Load<Texture2D>("Progress_small");
            a[68] = Content.Load<Texture2D>("Object_overlay_selected");
            a[69] = Content.Load<Texture2D>("Main_button_start");
            a[70] = Content.Load<Texture2D>("Main_button_pause");
            a[71] = Content.Load<Texture2D>("Main_button_start_glow");
            a[72] = Content.Load<Texture2D>("Main_description_stats");
            a[73] = Content.Load<Texture2D>("Main_image");
            a[74] = Content.Load<Texture2D>("Main_top");
            a[75] = Content.Load<Texture2D>("Main_progress");
            a[76] = Content.Load<Texture2D>("Main_bar");
            a[77] = Content.Load<Texture2D>("Main_button_pause_glow");
            a[78] = Content.Load<Texture2D>("DropDownLeft");
            a[79] = Content.Load<Texture2D>("DropDownMidd");
            a[80] = Content.Load<Texture2D>("DropDownRight");
            a[81] = Content.Load<Texture2D>("DropDownTop_close_left");
            a[82] = Content.Load<Texture2D>("DropDownTop_close_Mid");
            a[83] = Content.Load<Texture2D>("DropDownTop_close_Right");
            a[84] = Content.Load<Texture2D>("DropDownGlowLeft");
            a[85] = Content.Load<Texture2D>("DropDownGlowMidd");
            a[86] = Content.Load<Texture2D>("DropDownGlowRight");
            a[87] = Content.Load<Texture2D>("ChargeBar");
            a[88] = Content.Load<Texture2D>("ChargeBar_fill");
            a[89] = Content.Load<Texture2D>("underlayQuick");
            a[90] = Content.Load<Texture2D>("Underlay3Buttons");
            a[91] = Content.Load<Texture2D>("i_tooltip_l");
            a[92] = Content.Load<Texture2D>("i_tooltip_m");
            a[93] = Content.Load<Texture2D>("i_tooltip_r");
            a[94] = Content.Load<Texture2D>("vnavButton_toogle");
            a[95] = Content.Load<Texture2D>("vnavCrew_HP");
            a[96] = Content.Load<Texture2D>("vnavCrew_under");
            a[97] = Content.Load<Texture2D>("vnavCrew_underlay");
            a[98] = Content.Load<Texture2D>("vnavEngine_energy");
            a[99] = Content.Load<Texture2D>("vnavRight_bot_underlay");
            a[100] = Content.Load<Texture2D>("vnavScoop_overlay");
            a[101] = Content.Load<Texture2D>("vnavSpeed_bar");
            a[102] = Content.Load<Texture2D>("vnavSpeed_limit");
            a[103] = Content.Load<Texture2D>("vnavStatus_frame_left");
            a[104] = Content.Load<Texture2D>("vnavStatus_frame_right");
            a[105] = Content.Load<Texture2D>("vnavSystem_frame_left");
            a[106] = Content.Load<Texture2D>("vnavSystem_frame_right");
            a[107] = Content.Load<Texture2D>("vnavSystem_item_chargebar");
            a[108] = Content.Load<Texture2D>("vnavSystem_item_under");
            a[109] = Content.Load<Texture2D>("vnavSpeed_GradientN");
            a[110] = Content.Load<Texture2D>("vnavSpeed_GradientP");
            a[111] = Content.Load<Texture2D>("vnavMap_Underlay");
            a[112] = Content.Load<Texture2D>("vnavMap_-_overlay");
            a[113] = Content.Load<Texture2D>("vnavMap_+_overlay");
            a[114] = Content.Load<Texture2D>("vnavMap_dropout_overlay");
            a[115] = Content.Load<Texture2D>("vnavMenu_menu_overlay");
            a[116] = Content.Load<Texture2D>("vnavS_menu_research");
            a[117] = Content.Load<Texture2D>("vnavS_menu_energy");
            a[118] = Content.Load<Texture2D>("vnavS_menu_mass");
            a[119] = Content.Load<Texture2D>("vnavs_menu_research_progress");
            a[120] = Content.Load<Texture2D>("fancy2CornerTL");
            a[121] = Content.Load<Texture2D>("fancy2VerticalTop");
            a[122] = Content.Load<Texture2D>("fancy2CornerTR");
            a[123] = Content.Load<Texture2D>("fancy2HorizontalLeft");
            a[124] = Content.Load<Texture2D>("fancy2HorizontalRight");
            a[125] = Content.Load<Texture2D>("fancy2CornerBL");
            a[126] = Content.Load<Texture2D>("fancy2VerticalBot");
            a[127] = Content.Load<Texture2D>("fancy2CornerBR");
            a[128] = Content.Load<Texture2D>("fancy2Fill");
            a[129] = Content.Load<Texture2D>("charWindow_under");
            a[130] = Content.Load<Texture2D>("charWindow_top");
            a[131] = Content.Load<Texture2D>("response1_over");
            a[132] = Content.Load<Texture2D>("response1");
            a[133] = Content.Load<Texture2D>("response2_over");
            a[134] = Content.Load<Texture2D>("response2");
            a[135] = Content.Load<Texture2D>("header_primary");
            a[136] = Content.Load<Texture2D>("header_secondary");
            a[137] = Content.Load<Texture2D>("card_turrets");
            a[138] = Content.Load<Texture2D>("card_missiles");
            a[139] = Content.Load<Texture2D>("overlay_barrage");
            a[140] = Content.Load<Texture2D>("overlay_conserve");
            a[141] = Content.Load<Texture2D>("overlay_salvo");
            a[142] = Content.Load<Texture2D>("card_siege_missiles");
            a[143] = Content.Load<Texture2D>("card_emitters");
            a[144] = Content.Load<Texture2D>("Bar_Underlay");
            a[145] = Content.Load<Texture2D>("Bar_Top_under_left");
            a[146] = Content.Load<Texture2D>("Bar_Top_under_mid");
            a[147] = Content.Load<Texture2D>("Bar_Top_under_right");
            a[148] = Content.Load<Texture2D>("Bar_LeftArrow");
            a[149] = Content.Load<Texture2D>("Bar_RightArrow");
            a[150] = Content.Load<Texture2D>("Bar_name_plate");
            a[151] = Content.Load<Texture2D>("AgentFrame_Over");
            a[152] = Content.Load<Texture2D>("NPC_Crew_led");
            a[153] = Content.Load<Texture2D>("NPC_Crew_led_active");
            a[154] = Content.Load<Texture2D>("NPC_Crew_led_cover");
            a[155] = Content.Load<Texture2D>("NPC_Talk_led");
            a[156] = Content.Load<Texture2D>("NPC_Talk_led_quest");
            a[157] = Content.Load<Texture2D>("NPC_Trade_led");
            a[158] = Content.Load<Texture2D>("NPC_Trade_led_cover");
            a[159] = Content.Load<Texture2D>("NPC_Crew_button_Inspect_mouseOver");
            a[160] = Content.Load<Texture2D>("NPC_Crew_button_leave");
            a[161] = Content.Load<Texture2D>("NPC_Crew_button_recruit");
            a[162] = Content.Load<Texture2D>("NPC_Talk_button");
            a[163] = Content.Load<Texture2D>("NPC_Trade_button");
            a[164] = Content.Load<Texture2D>("CrewSlotClosed");
            a[165] = Content.Load<Texture2D>("inv2_Underlay_crew");
            a[166] = Content.Load<Texture2D>("inv2_slot_quickbar");
            a[167] = Content.Load<Texture2D>("inv2_slot_normal");
            a[168] = Content.Load<Texture2D>("inv2_slot_delete");
            a[169] = Content.Load<Texture2D>("inv2_button_take_all");
            a[170] = Content.Load<Texture2D>("inv2_button_deposite_all");
            a[171] = Content.Load<Texture2D>("inv2_button_close");
            a[172] = Content.Load<Texture2D>("inv2_slot_stack");
            a[173] = Content.Load<Texture2D>("inv2_slot_utility_double");
            a[174] = Content.Load<Texture2D>("Crew_toggle_follow");
            a[175] = Content.Load<Texture2D>("Crew_toggle_hold");
            a[176] = Content.Load<Texture2D>("ok_weapon_widget");
            a[177] = Content.Load<Texture2D>("ok_propulsion_widget");
            a[178] = Content.Load<Texture2D>("ok_modules_widget");
            a[179] = Content.Load<Texture2D>("ok_crew_widget");
            a[180] = Content.Load<Texture2D>("minimap_over");
            a[181] = Content.Load<Texture2D>("minimap_under");
            a[182] = Content.Load<Texture2D>("minimap_icons");
            a[183] = Content.Load<Texture2D>("minimap_line");
            a[184] = Content.Load<Texture2D>("heat_capacity_under");
            a[185] = Content.Load<Texture2D>("heat_graph_point_c");
            a[186] = Content.Load<Texture2D>("heat_graph_point_r");
            a[187] = Content.Load<Texture2D>("lineArt");
            a[188] = Content.Load<Texture2D>("lineArtR");
            a[189] = Content.Load<Texture2D>("capacitorBar1");
            a[190] = Content.Load<Texture2D>("capacitorBar2");
            a[191] = Content.Load<Texture2D>("capacitorBar3");
            a[192] = Content.Load<Texture2D>("capacity_total_under");
            a[193] = Content.Load<Texture2D>("capacity_graph_point_c");
            a[194] = Content.Load<Texture2D>("capacity_head");
            a[195] = Content.Load<Texture2D>("heat_current_count");
            a[196] = Content.Load<Texture2D>("eva_underlay");
            a[197] = Content.Load<Texture2D>("eva_bars");
            a[198] = Content.Load<Texture2D>("eva_bars_mask");
            a[199] = Content.Load<Texture2D>("eva_vector");
            a[200] = Content.Load<Texture2D>("eva_bars_under");
            a[201] = Content.Load<Texture2D>("eva_crew_circle");
            a[202] = Content.Load<Texture2D>("eva_crew_circle_m");
            a[203] = Content.Load<Texture2D>("ok_main_widget");
            a[204] = Content.Load<Texture2D>("ok_capacitor_widget");
            a[205] = Content.Load<Texture2D>("ok_reactors_widget");
            a[206] = Content.Load<Texture2D>("trd_shop_background");
            a[207] = Content.Load<Texture2D>("trd_personal_background");
            a[208] = Content.Load<Texture2D>("trd_ship_background");
            a[209] = Content.Load<Texture2D>("trd_shop_item_background");
            a[210] = Content.Load<Texture2D>("trd_shop_item_stack_overlay");
            a[211] = Content.Load<Texture2D>("trd_personal_item_stack_overlay");
            a[212] = Content.Load<Texture2D>("trd_ship_tab");
            a[213] = Content.Load<Texture2D>("trd_ship_tab_arrow_OV");
            a[214] = Content.Load<Texture2D>("trd_ship_tab_MO");
            a[215] = Content.Load<Texture2D>("trd_shop_buyback_button_OV");
            a[216] = Content.Load<Texture2D>("trd_shop_shop_button_OV");
            a[217] = Content.Load<Texture2D>("mouseover_bar");
            a[218] = Content.Load<Texture2D>("mouseover_bar_fill");
            a[219] = Content.Load<Texture2D>("mouseover_fill");
            a[220] = Content.Load<Texture2D>("Mouseover_top");
            a[221] = Content.Load<Texture2D>("selected_background");
            a[222] = Content.Load<Texture2D>("selected_bar");
            a[223] = Content.Load<Texture2D>("selected_bar_fill");
            a[224] = Content.Load<Texture2D>("minimap_sector_border");
            a[225] = Content.Load<Texture2D>("IconMap");
            a[226] = Content.Load<Texture2D>("IconmapSelection");
            a[227] = Content.Load<Texture2D>("hacking_abort");
            a[228] = Content.Load<Texture2D>("hacking_start");
            a[229] = Content.Load<Texture2D>("hacking_under");
            a[230] = Content.Load<Texture2D>("hacking_bar");
            a[231] = Content.Load<Texture2D>("hacking_bar_head");
            a[232] = Content.Load<Texture2D>("lineArtN");
            a[233] = Content.Load<Texture2D>("cross_hair_int");
            a[234] = Content.Load<Texture2D>("mastery_point");
            a[235] = Content.Load<Texture2D>("mastery_point_selected");
            a[236] = Content.Load<Texture2D>("mastery_point_large_selected");
            a[237] = Content.Load<Texture2D>("mastery_phase_unlocked_large");

            // Numbering resumes at 243. Code that uses the table must not expect textures at 238
            // through 242 unless the MenuArts loop below supplies them.
            a[243] = Content.Load<Texture2D>("Minimap_mask");
            a[244] = Content.Load<Texture2D>("vnavS_menu_mastery");
            a[245] = Content.Load<Texture2D>("vnavS_menu_mastery_act");
            a[246] = Content.Load<Texture2D>("checkbox_off");
            a[247] = Content.Load<Texture2D>("checkbox_on");
            a[248] = Content.Load<Texture2D>("Mouseover_gate");
            a[249] = Content.Load<Texture2D>("combat_tar_by_crew");
            a[250] = Content.Load<Texture2D>("combat_tar_corner");
            a[251] = Content.Load<Texture2D>("combat_tar_vertical");
            a[252] = Content.Load<Texture2D>("combat_tar_debuf");
            a[253] = Content.Load<Texture2D>("combat_tar_crew");
            a[254] = Content.Load<Texture2D>("combat_tar_stat");
            a[255] = Content.Load<Texture2D>("combat_tar_weight");
            a[256] = Content.Load<Texture2D>("PopUP_background");
            a[257] = Content.Load<Texture2D>("PopUP_glow");
            a[258] = Content.Load<Texture2D>("vnav_routesSigns");
            a[259] = Content.Load<Texture2D>("vnav_routesHeader");
            a[260] = Content.Load<Texture2D>("tb_bar");
            a[261] = Content.Load<Texture2D>("tb_thrust");
            a[262] = Content.Load<Texture2D>("tb_info");
            a[263] = Content.Load<Texture2D>("pattern01");
            a[264] = Content.Load<Texture2D>("pattern02");
            a[265] = Content.Load<Texture2D>("dialog_slices");
            a[266] = Content.Load<Texture2D>("iconSocialFacebook");
            a[267] = Content.Load<Texture2D>("iconSocialTwitter");
            a[268] = Content.Load<Texture2D>("iconSocialReddit");
            a[269] = Content.Load<Texture2D>("guiDecoPack");
            a[270] = Content.Load<Texture2D>("journal_sheet");
            a[271] = Content.Load<Texture2D>("inv2_slot_selected");
            a[272] = Content.Load<Texture2D>("processingAnim");
            a[273] = Content.Load<Texture2D>("processingAnimUnder");
            a[274] = Content.Load<Texture2D>("logo_Nvidia");
            a[275] = Content.Load<Texture2D>("logo_Amd");
            a[276] = Content.Load<Texture2D>("design_stats_sheetC");
            a[277] = Content.Load<Texture2D>("design_stats_sheetD");
            a[278] = Content.Load<Texture2D>("design_stats_sheetE");
            a[279] = Content.Load<Texture2D>("des_ic_uti");
            a[280] = Content.Load<Texture2D>("des_ic_def");
            a[281] = Content.Load<Texture2D>("des_ic_off");
            a[282] = Content.Load<Texture2D>("des_ic_mov");
            a[283] = Content.Load<Texture2D>("des_ic_pow");
            // Loads one texture for each MenuArts value, using the value's name as the asset name
            // and its number as the slot. Every value must lie between 0 and 300 or the store
            // throws. Because the loop runs between slots 283 and 284, it overwrites any of slots
            // 1 through 283 that share a value, while the later lines for 284 through 300
            // overwrite it in turn.
            foreach (MenuArts id in Enum.GetValues(typeof(MenuArts)))
                a[(int)id] = Content.Load<Texture2D>(id.ToString());
            a[284] = Content.Load<Texture2D>("des_ic_hal");
            a[285] = Content.Load<Texture2D>("des_ic_str");
            a[286] = Content.Load<Texture2D>("small_mod_under");
            a[287] = Content.Load<Texture2D>("small_mod_over");
            a[288] = Content.Load<Texture2D>("CursorSheetA");
            a[289] = Content.Load<Texture2D>("ProfilButton");
            a[290] = Content.Load<Texture2D>("ShipEntrySheet");
            a[291] = Content.Load<Texture2D>("tb_crew");
            a[292] = Content.Load<Texture2D>("tb_crew_redOver");
            a[293] = Content.Load<Texture2D>("menuMask");
            a[294] = Content.Load<Texture2D>("tooltipV2");
            a[295] = Content.Load<Texture2D>("m_station_access");
            a[296] = Content.Load<Texture2D>("m_close");
            a[297] = Content.Load<Texture2D>("menu_prev_1");
            a[298] = Content.Load<Texture2D>("menu_prev_2");
            a[299] = Content.Load<Texture2D>("menu_prev_3");
            a[300] = Content.Load<Texture2D>("menu_prev_4");

            // Six tier icons, indexed 0 through 5: four tiers, then a "none" icon and a resource
            // icon.
            SCREEN_MANAGER.TierIcons = new Texture2D[6];
            SCREEN_MANAGER.TierIcons[0] = Content.Load<Texture2D>("toolTip_tier1");
            SCREEN_MANAGER.TierIcons[1] = Content.Load<Texture2D>("toolTip_tier2");
            SCREEN_MANAGER.TierIcons[2] = Content.Load<Texture2D>("toolTip_tier3");
            SCREEN_MANAGER.TierIcons[3] = Content.Load<Texture2D>("toolTip_tier4");
            SCREEN_MANAGER.TierIcons[4] = Content.Load<Texture2D>("toolTip_none");
            SCREEN_MANAGER.TierIcons[5] = Content.Load<Texture2D>("toolTip_resource");

            // Content and Device must be assigned here, because the font loads below go through
            // SCREEN_MANAGER.Content and the 1x1 textures are created on SCREEN_MANAGER.Device.
            SCREEN_MANAGER.Content = Content;
            SCREEN_MANAGER.Device = GraphicsDevice;
            SCREEN_MANAGER.LCDFont = SCREEN_MANAGER.Content.Load<SpriteFont>("LCDFont");
            // With a DefaultCharacter set, any character a font lacks is drawn and measured as '?'
            // instead of making SpriteFont throw. The same setting is applied to every font loaded
            // here.
            SCREEN_MANAGER.LCDFont.DefaultCharacter = '?';
            SCREEN_MANAGER.BigFont = SCREEN_MANAGER.Content.Load<SpriteFont>("BigFont");
            SCREEN_MANAGER.BigFont.DefaultCharacter = '?';
            SCREEN_MANAGER.FFTiny = SCREEN_MANAGER.Content.Load<SpriteFont>("ForgottenTiny");
            SCREEN_MANAGER.FFSmall = SCREEN_MANAGER.Content.Load<SpriteFont>("ForgottenSmall");
            SCREEN_MANAGER.FFMed = SCREEN_MANAGER.Content.Load<SpriteFont>("ForgottenMed");
            SCREEN_MANAGER.FFLarge = SCREEN_MANAGER.Content.Load<SpriteFont>("ForgottenLarge");
            SCREEN_MANAGER.FFTiny.DefaultCharacter = '?';
            SCREEN_MANAGER.FFSmall.DefaultCharacter = '?';
            SCREEN_MANAGER.FFMed.DefaultCharacter = '?';
            SCREEN_MANAGER.FFLarge.DefaultCharacter = '?';
            SCREEN_MANAGER.FF10 = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten10");
            SCREEN_MANAGER.FF12 = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten12");
            SCREEN_MANAGER.FF14 = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten14");
            SCREEN_MANAGER.FF16 = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten16");
            SCREEN_MANAGER.FF20 = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten20");
            SCREEN_MANAGER.FF46 = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten46");
            SCREEN_MANAGER.FF10.DefaultCharacter = '?';
            SCREEN_MANAGER.FF12.DefaultCharacter = '?';
            SCREEN_MANAGER.FF14.DefaultCharacter = '?';
            SCREEN_MANAGER.FF16.DefaultCharacter = '?';
            SCREEN_MANAGER.FF20.DefaultCharacter = '?';
            SCREEN_MANAGER.FF46.DefaultCharacter = '?';
            SCREEN_MANAGER.FF12reg = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten12Reg");
            SCREEN_MANAGER.FF14reg = SCREEN_MANAGER.Content.Load<SpriteFont>("Forgotten14Reg");
            SCREEN_MANAGER.FF12reg.DefaultCharacter = '?';
            SCREEN_MANAGER.FF14reg.DefaultCharacter = '?';


            // Single-pixel textures for solid fills. One data array is reused for all three, since
            // SetData copies its contents into the texture before the next value is written.
            SCREEN_MANAGER.white = new Texture2D(SCREEN_MANAGER.Device, 1, 1);
            Color[] data = { Color.White };
            SCREEN_MANAGER.white.SetData<Color>(data);

            SCREEN_MANAGER.black = new Texture2D(SCREEN_MANAGER.Device, 1, 1);
            data[0] = Color.Black;
            SCREEN_MANAGER.black.SetData<Color>(data);

            SCREEN_MANAGER.transparentBlack = new Texture2D(SCREEN_MANAGER.Device, 1, 1);
            data[0] = new Color(0, 0, 0, 0);
            SCREEN_MANAGER.transparentBlack.SetData<Color>(data);

            // Both origins are the center of slot 89's texture, computed with integer division. A
            // 301 by 101 texture gives (150, 50), and the second origin becomes (150, 100). Slot
            // 89 must already be loaded at this point.
            SCREEN_MANAGER.pauseMenuOrigin = new Vector2(a[89].Width / 2, a[89].Height / 2);
            SCREEN_MANAGER.pauseMenuOrigin3 = new Vector2(a[89].Width / 2, a[89].Height / 2 + 50);
            // The table is published only after it is fully filled, including the MenuArts
            // entries.
            SCREEN_MANAGER.MenuArt = a;
            SCREEN_MANAGER.nebulaEffect = Content.Load<Effect>("Nebula0");
            SCREEN_MANAGER.HDRsprite = Content.Load<Effect>("HDRsprite");

            // Four scene textures, in a fixed index order that code reading SceneArt depends on.
            SCREEN_MANAGER.SceneArt = new Texture2D[4];
            SCREEN_MANAGER.SceneArt[0] = Content.Load<Texture2D>("majorpan");
            SCREEN_MANAGER.SceneArt[1] = Content.Load<Texture2D>("emission_mask");
            SCREEN_MANAGER.SceneArt[2] = Content.Load<Texture2D>("pan");
            SCREEN_MANAGER.SceneArt[3] = Content.Load<Texture2D>("Neb-test");
            SCREEN_MANAGER.Font1 = Content.Load<SpriteFont>("Font1");
            SCREEN_MANAGER.MedFont = Content.Load<SpriteFont>("MedFont");
            // Runs after the fonts and art are loaded, so DialogueSelect can size itself against
            // them.
            DialogueSelect.resize();
            // The loading screen is added and made active before the subsystems start, so it is
            // the active screen when Update first runs. It starts in asset-loading mode.
            LoadingWorldScreen screen = new LoadingWorldScreen(SCREEN_MANAGER.Device, "loadWorld");
            screen.mode = LoadScreenType.load_assets;
            SCREEN_MANAGER.add_screen(screen);
            SCREEN_MANAGER.ActiveScreen = screen;

            // The subsystems start last, after every shared asset and the loading screen are in
            // place. SCREEN_MANAGER.init runs after all the others.
            STATECONTROLSERVER.init();
            ART_THREAD.init();
            BACKDROP.init();
            INTERIOR_RENDER.init();
            SOUND.init();
            PARTICLE.init();
            SCREEN_MANAGER.init();
        }

        protected override void BeginRun()
        {
            // BeginRun runs after LoadContent and before the first Update, so this call requests
            // the "menu" screen up front, with the loading screen still the active one.
            SCREEN_MANAGER.goto_screen("menu");
        }

        protected override void EndRun()
        {
            // Runs once as the game loop stops. Character data is shut down first, then
            // MicroCosm.allEnd is set, the configuration is saved, session audio is stopped, and
            // the process register and state control server are shut down.
            CHARACTER_DATA.shutdown();
            // A static flag, set before the rest of the shutdown, that MicroCosm code can check to
            // stop its work.
            MicroCosm.allEnd = true;
            CONFIG.save();
            SOUND.killSessionAudio();
            PROCESS_REGISTER.shutDown();
            STATECONTROLSERVER.shutdown();


            // base.EndRun is called only after all game-specific cleanup has finished.
            base.EndRun();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Subscribed in Initialize, but its body is empty, so resizing triggers no work.
        /// </summary>
        void Window_ClientSizeChanged(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Logs on a new thread for each call and returns at once, so the caller never waits on the
        /// logger. Several calls in a row create several threads that run in parallel.
        /// </summary>
        public static void logException(Exception e, string source)
        {

            ExceptionLogger oneTimeUse = new ExceptionLogger(e, source);
            Thread doLog = new Thread(new ThreadStart(oneTimeUse.DoLog));
            // The logging thread's UI culture is en-US, so resource lookups on that thread use
            // English, whatever the user's locale.
            doLog.CurrentUICulture = new CultureInfo("en-US");
            doLog.Start();

            return;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Stored first, so that code reading Game1.gameTime during this frame sees the current
            // value.
            this.gameTime = gameTime;
            // With general debugging off, exceptions from the screen update are caught, logged and
            // followed by a jump to the "menu" screen, so play continues. With it on, they
            // propagate out of Update.
            if (!CONFIG.generalDebugging)
            {
                try
                {
                    // A true result from SCREEN_MANAGER.Update is a request to quit the game. Any
                    // exception from Exit is ignored.
                    if (SCREEN_MANAGER.Update(gameTime))
                        try
                        {
                            Exit();
                        }
                        catch { }
                }
                catch (Exception e)
                {
                    logException(e, "core game update unhandled exception");
                    // Recovery after a logged failure: the game returns to the main menu instead
                    // of ending.
                    SCREEN_MANAGER.goto_screen("menu");
                }
            }
            else if (SCREEN_MANAGER.Update(gameTime))
                try
                {
                    Exit();
                }
                catch { }
            // base.Update runs in every case that does not throw, and it updates any registered
            // game components.
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Drawing is skipped while doLoadScreen runs, because that loop draws and presents its
            // own frames.
            if (suppressDraw)
                return;
            // Every normal frame is drawn through SCREEN_MANAGER with the shared batch, and
            // base.Draw then draws any registered components.
            SCREEN_MANAGER.Draw(gameTime, spriteBatch);
            base.Draw(gameTime);
        }
    }
}
