/*
 * Central static hub for an XNA-framework game. It holds the shared graphics device, content,
 * textures, fonts, effects and effect parameters that other code loads and reads, and it drives
 * screen switching, overlays, tooltips, timed banner notifications, animations and a damage flash.
 * Screen changes go through goto_screen, push_screen, pop_screen or go_back, which only record a
 * target name; the next Update applies it before anything else runs. init must run once Device is
 * set, because screens chosen before it are stored without being Init'ed. Update scales frame time
 * by bulletTime, zeroes it under fullPause, updates the top overlay or else the active screen, and
 * returns the exit flag. Draw then renders the screen, the overlays, screen-space extras and the
 * damage flash.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;

using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectFrankenstein;
using WaywardExtensions;
using System.Windows.Media.Imaging;
using Color = Microsoft.Xna.Framework.Color;
using Matrix = Microsoft.Xna.Framework.Matrix;

namespace CoOpSpRpG
{
    /// <summary>
    /// Everything is static, so all state here is process-wide and shared by every screen, and
    /// fields keep their values across screen changes.
    /// </summary>
    public static class SCREEN_MANAGER
    {
        #region Context & Overlay Stack stuff
        
        /// <summary>
        /// Setting a non-null overlay reports it through EVENTS.reportOverlay before it is stored;
        /// setting null clears it without a report.
        /// </summary>
        public static ScreenOverlay popupOverlay
        {
            get { return _popupOverlay; }
            set
            {
                if (value != null)
                {
                    EVENTS.reportOverlay(value);
                }
                _popupOverlay = value;
            }
        }
        /// <summary>
        /// Registry of named screens searched in insertion order; add_screen keeps the first screen
        /// registered under a given name.
        /// </summary>
        private static List<Screen> _screens = new List<Screen>();
        /// <summary>
        /// Overlay screens layered above ActiveScreen. Only the top one is updated, all are drawn
        /// oldest first, and every switch to a non-overlay screen empties the stack, calling
        /// Shutdown on each overlay.
        /// </summary>
        private static Stack<Screen> overlays = new Stack<Screen>();
        /// <summary>
        /// Raised by init. Until then, goto_screen_really sets ActiveScreen without calling Init,
        /// and Update and Draw skip most of their work.
        /// </summary>
        private static bool _started = false;
        /// <summary>
        /// The screen that was active before the last switch to a different non-overlay screen;
        /// go_back returns to it.
        /// </summary>
        private static Screen _previous = null;
        /// <summary>
        /// Quarter-turn rotation about Z, used by VectorToAngle so its angles match the convention
        /// of AngleToVector.
        /// </summary>
        private static Matrix m = Matrix.CreateRotationZ(MathHelper.PiOver2);
        public static Game1 game;
        /// <summary>
        /// Screen names saved by push_screen and restored by pop_screen, most recent first.
        /// </summary>
        private static Stack<string> stack = new Stack<string>();
        /// <summary>
        /// Set by goto_screen_really when a request names a non-overlay screen.
        /// </summary>
        public static Screen ActiveScreen = null;
        public static ContentManager Content;
        public static GraphicsDevice Device;
        public static GraphicsDeviceManager graphics;
        public static Texture2D placeholder;
        public static Texture2D[] MenuArt;
        public static Texture2D[] GameArt;
        /// <summary>
        /// Side in pixels of one cell of the item icon sheet.
        /// </summary>
        public const int gridSize = 64;
        public static Texture2D[] CloudAssets;
        public static Texture2D[] TileArt;
        public static Texture2D[] TextureTiles;
        public static Texture2D[] Stars;
        public static Texture2D SplashScreen;
        public static GameTime GameTimeRef;
        public static RasterizerState scissorTestTrue = new RasterizerState();
        public static RasterizerState scissorTestFalse = new RasterizerState();

        //Shipgen textures
        public static Texture2D[] ShipTops, ShipBots, ShipNorms, ShipEmits, ShipSpecs, TurretDifs, TurretSpecs, TurretBumps, TurretEmits;

        //Animations
        public static Texture2D[] AnimSheets;
        public static Texture2D[] BulletArt;

        public static Texture2D[] SceneArt;

        public static Texture2D[] ScaleBoxes;

        public static Texture2D[] ShipIcons;
        public static Texture2D[] crewCorpses;
        public static Rectangle[] ShipIconRec;
        public static Vector2[] ShipIconOrigins;

        public static Texture2D[] TierIcons;

        public static Texture2D permTexture2d, permGradTexture;

        /// <summary>
        /// Raw seconds of the last frame. Update sets it before bulletTime scaling or the fullPause
        /// check applies, so it stays nonzero while paused.
        /// </summary>
        public static float globalElapsed;

        public static Texture3D[] LUTs;
        public static Texture2D[] FunctionsLUT;
        public static Texture2D ring, targetTextBrace,spellTipArt, effectBuffArt, effectDebuffArt;
        public static Vector2 ringOrigin, ringTextOffset;

        public static Texture2D white, black,transparentBlack;
        public static Vector2[] StarOrigins;
        public static Vector2[] StellarArtOrigins;

        public static Dictionary<ushort, Texture2D[]> BackdropArt;
        public static Dictionary<ushort, Texture2D[]> BackdropBump;
        public static Dictionary<ushort, Texture2D[]> BackdropSpec;
        public static Dictionary<ushort, Texture2D[]> BackdropEmit;
        public static Dictionary<ushort, bool[][]> BackdropCollisions;
        public static Dictionary<ushort, float[]> BackdropRadius;

        public static Dictionary<ushort, TerrainChunk[][]> BackdropChunks;

        //Sounds
        public static RandomEffect[] GameSounds;
        //not really gamesounds 
        public static ProjectFrankenstein.SoundEffect[] GameLoops;

        //Fonts
        public static SpriteFont Font1, MedFont, BigFont, LCDFont, FFTiny, FFSmall, FFMed, FFLarge, FF10, FF12, FF12reg, FF14, FF14reg, FF16, FF20, FF46;

        //Misc?
        public static string debug1;
        /// <summary>
        /// Name of the requested screen, read by goto_screen_really while goToScreen is set.
        /// </summary>
        public static string nextScreen;

        //Effects
        public static Effect normalmapEffect, botLayerEffect, nebulaEffect, basicEffect, alphaBlendEffect, alphaBumpEffect, transparentEffect, loopTileEffect, sensorEffect;
        public static Effect UVlut, arcShader;
        public static Effect depthTest, baseMat, lights, combine, spriteBasic, shields, reflections, HDRsprite, asteroidShader;
        public static Effect UnderlayMap;
        public static Effect primitivesEffect;
        public static Effect ShockwaveTest,mapEffects,cellularNoise;
        public static Effect unsharpFilter, cavePrepass, damagePrepass, linearGauss, caveFilter, compInterior, minimapEffect, environmentEffect,colorGrading;
        public static Effect nonLinearGauge,mapnoise;
        public static Effect star_noiseGen, star_corona, star_core;
        public static Texture2D BayersMask;
        public static Texture2D damageTexture;

        public static BloomPostProcess postProcessing;

        public static EffectParameter baseView, baseProject, baseTime, baseOrder;
        public static EffectParameter baseRotation;
        public static EffectParameter baseSize;
        public static EffectParameter baseBot, baseNorm, baseEmit, baseSpec;
        public static EffectParameter cloakValue;
        public static EffectParameter gaugeTexture;
        public static EffectParameter gaugeValue;
        public static EffectParameter loopCamera;
        public static EffectParameter loopColor;

        public static EffectParameter lightView,lightProject,lightDomIntense, lightDomColor, lightDomDir, lightAmbColor, lightColor, lightIntense, lightDecay, lightPos;
        
        public static EffectParameter depthView, depthProject, depthOrder;

        public static EffectParameter gaussWeights, gaussOffsets,gaussWeightsB,gaussOffsetsB;
        public static EffectParameter gaussSampleCount;
        public static EffectParameter gaussSampleCountB, gaussViewport;

        public static EffectParameter uvlutViewport, uvlutView, uvlutProjection, uvlutTargetWidth, uvlutTargetHeight, uvlutTime;
        public static EffectParameter uvlutSheetID1, uvlutSheetID2, uvlutArmor1ID, uvlutArmor2ID;

        public static EffectParameter spriteBasicView, spriteBasicProjection,spriteBasicViewMinimap,spriteBasicProjectionMinimap;
        public static EffectParameter spriteBasicOffset, spriteBasicBeamNoiseLength, spriteBasicBeamNoiseScale, spriteBasicBeamNoiseSpeed, spriteBasicBeamCoreClamp, spriteBasicBeamCoreInt, spriteBasicBeamType, spriteBasicBeamLength;
        public static EffectParameter spriteBasicBeamMaxLength;
        public static EffectParameter spriteBasicRotation;
        public static EffectParameter spriteBasicViewportscale;
        public static EffectParameter uvlutUvTex, uvlutTex2, uvlutTex3, uvlutTex4, uvlutTex5, uvlutTex6, uvlutTex7, uvlutTex8, uvlutTex9, uvlutTex10, uvlutTex11, uvlutTex12, uvlutTex13;

        public static EffectParameter environmentEffect_view, environmentEffect_projection, environmentEffect_viewport;

        public static EffectParameter uvlutState;
        public static EffectParameter arcView, arcProject,arcCameraScale;

        public static EffectParameter mapEffectViewport,mapEffectView,mapEffectProjection,mapEffectUnproject,mapEffectCameraPos,mapEffectOffset;

        //sprite basic params
        public static EffectParameter spriteBasicIntensity, spriteBasicViewport,spriteBasicVelocity;
        //techniques
        public static EffectTechnique spriteBasicPixel,spriteBasicPixelNO, spriteBasicGradient,spriteBasicSensor,spriteBasicMinimap,spriteBasicMaskedBar,spriteBasicMap,spriteBasicPoint,spriteBasicLineWorld,spriteBasicBeam;
        public static EffectTechnique gaussHorizontalPass,gaussVerticalPass,gaussHorizontal4cPass,gaussVertical4cPass;
        public static EffectTechnique prepassShields, prepassRocks, normalPass;
        public static EffectTechnique uvLUTMapInterior, uvLUTMapDesign, uvLUTApplyDamage, uvLUTMapUnderlay, uvLUTMapUnderlayDesign, uvLUTCombineDesign,  uvLUTCombineInterior, uvLUTCombineStationInterior, uvLUTminimap;
        public static EffectTechnique uvLUTCaves;

        public static EffectTechnique mapEffectSectors, mapEffectGrid, mapEffectStars;


        public static EffectTechnique spriteBasicScreen, spriteBasicScreenMasked;
        #endregion

        #region Overlays and Chrome
        private static ScreenOverlay _popupOverlay;
        public static Vector2 pauseMenuOrigin;
        public static Vector2 pauseMenuOrigin3;
        #endregion

        #region Input Managment

        /// <summary>
        /// Mouse state from the previous frame in which the prompt widget was open; Update advances
        /// it only then.
        /// </summary>
        public static MouseState oldMouse;


        /// <summary>
        /// Result of updateMouseAction, which Update only recomputes while widgetPrompt is open.
        /// </summary>
        public static MouseAction mouseClickState = MouseAction.none;
        #endregion

        //Used to store off chord-growl output
        public static ConcurrentQueue<string> alerts = new ConcurrentQueue<string>();
        /// <summary>
        /// Total on-screen time of one notification. Update measures most stages in sixths of it,
        /// about 0.67 s each, and stage 3 in thirds.
        /// </summary>
        private const float secondsPerNotification = 4.0f;
        /// <summary>
        /// The notification being shown. Null or empty means none, and Update then dequeues the
        /// next alert.
        /// </summary>
        private static string currentNotification = "";
        /// <summary>
        /// Seconds since the current notification started. It runs across all stages and is only
        /// reset in stage 5.
        /// </summary>
        private static float notificationTimer = 0;
        /// <summary>
        /// Progress from 0 to 1 within the current stage; Draw reads it for fades and for the
        /// growing box width.
        /// </summary>
        private static float notificationStageTimer = 0;
        /// <summary>
        /// Stages 0 to 4 select the drawing in Draw; stage 5 ends the notification.
        /// </summary>
        private static int notificationStage = 0;

        /// <summary>
        /// SpriteBatch created by init on Device.
        /// </summary>
        public static SpriteBatch artMakerGlobal;
        
        /// <summary>
        /// Each Update steps these animation lists and drops an animation once it is invisible;
        /// Draw here only draws screenSpaceAnims.
        /// </summary>
        public static List<Animation> screenSpaceAnims = new List<Animation>();
        public static List<Animation> worldShipAnims = new List<Animation>();
        public static List<Animation> worldSpaceAnims = new List<Animation>();
        /// <summary>
        /// Scratch list reused by Update to collect invisible animations; it is emptied after each
        /// list is processed.
        /// </summary>
        public static List<Animation> animTrash = new List<Animation>();

        public static Color dim = new Color(128, 128, 128, 128);
        public static DialogueSelectRev2 dialogue = null;
        public static ToolTip toolTip = null;
        /// <summary>
        /// Text of the last quickTip call and the ToolTip built for it. Repeated calls with the
        /// same text reuse that one object instead of building a new one each time.
        /// </summary>
        private static string lastQuickTip = "";
        private static string lastQuickDesc = "";
        private static ToolTip lastQuickToolTip = null;

        /// <summary>
        /// Shows a tooltip that stays until it is replaced or cleared. Turning tipTimed off stops
        /// an earlier countdown from clearing it.
        /// </summary>
        public static void setTip(ToolTip t)
        {
            toolTip = t;
            tipTimed = false;
        }

        /// <summary>
        /// Builds a ToolTip only when tip or desc differs from the last call, otherwise hands out
        /// the cached one. tipTimed is left as it was, so a timed tip's countdown keeps running and
        /// can clear this tip.
        /// </summary>
        public static void quickTip(string tip, string desc)
        {
            if(tip!=lastQuickTip || desc != lastQuickDesc)
            {
                lastQuickTip = tip;
                lastQuickDesc = desc;
                lastQuickToolTip = new ToolTip();
                lastQuickToolTip.tip = tip;
                lastQuickToolTip.description = desc;
            }
            toolTip = lastQuickToolTip;
        }

        /// <summary>
        /// Shows t for duration seconds of scaled time. Update subtracts the bulletTime-scaled
        /// elapsed, which is zero under fullPause, so a paused game never expires it. With
        /// bulletTime 2, a 3-second tip lasts 6 real seconds.
        /// </summary>
        public static void setTimedTip(ToolTip t, float duration)
        {
            toolTip = t;
            tipTimed = true;
            tipTimer = duration;
        }

        /// <summary>
        /// Removes the current tooltip and cancels any countdown.
        /// </summary>
        public static void clearTip()
        {
            toolTip = null;
            tipTimed = false;
        }

        /// <summary>
        /// The widgets stay null until initWidgets; resize and Update check for null before using
        /// them.
        /// </summary>
        public static QuestLog questLog = null;
        public static WidgetJournal questJournal = null;
        public static WidgetChat widgetChat = null;
        public static WidgetResources widgetResources = null;
        public static WidgetSecProgress widgetSectorProgress = null;
        public static WidgetPrompt widgetPrompt = null;
        public static WidgetParty widgetParty = null;
        public static WidgetTutorials widgetTutorial = null;
        public static CoOpSpRpG.UI.Dynamic_GUI.WidgetExterior widgetExterior = null;

        public static bool showUI = true;

        public static bool profilesLoaded = false;
        public static bool loaded = false;
        public static bool exitRequested = false;
        /// <summary>
        /// True while a screen change is pending. goto_screen and push_screen refuse new requests
        /// while it is set, so the first request in a frame wins.
        /// </summary>
        private static bool goToScreen = false;
        public static string latency = "";
        #region Visual Constant Values
        public static Vector2 backOne = new Vector2(16.0f, 0.0f);
        public static Vector2 upOne = new Vector2(0.0f, 16.0f);
        /// <summary>
        /// Colour takes the per-channel maximum of source and destination (Max with both factors
        /// One), so drawing can only brighten. Alpha uses Add, with source alpha as the source
        /// factor.
        /// </summary>
        public static BlendState lightenBlend = new BlendState()
        {
            ColorBlendFunction = BlendFunction.Max,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One, 
            AlphaBlendFunction = BlendFunction.Add,
            AlphaSourceBlend = Blend.SourceAlpha
        }; 
        #endregion

        #region Timers and Triggers
        /// <summary>
        /// Divisor for the frame time handed to screens: 1 is normal speed, 2 runs the game at half
        /// speed, 0.5 at double.
        /// </summary>
        public static float bulletTime = 1.0f;
        /// <summary>
        /// When true, Update passes zero elapsed to screens, tooltips, particles, animations and
        /// registered processes. The prompt widget and notifications still advance.
        /// </summary>
        public static bool fullPause = false;
        private static bool tipTimed = false;
        private static float tipTimer = 0.0f;
        /// <summary>
        /// Alpha of the full-screen damage flash. playerDamaged sets it to 255, and each Draw
        /// lowers it by 4 until it reaches 0.
        /// </summary>
        public static Color damagePulseValue = new Color(255, 255, 255, 0);
        public static Texture2D damagePulse;
        #endregion

        //Currency
        public static double creditDividor = 1.0;

        #region Screen Stuff
        /// <summary>
        /// Registers a screen unless one with the same Name is already present; a duplicate is
        /// ignored without notice.
        /// </summary>
        public static void add_screen(Screen screen)
        {
            foreach (var item in _screens)
            {
                if(item.Name == screen.Name)
                {
                    return;
                }
            }
            _screens.Add(screen);
        }

        public static int get_screen_number()
        {
            return _screens.Count;
        }

        /// <summary>
        /// Index in registration order; an out-of-range index throws ArgumentOutOfRangeException.
        /// </summary>
        public static Screen get_screen(int idx)
        {
            return _screens[idx];
        }

        /// <summary>
        /// Linear search by Name; returns null when nothing matches.
        /// </summary>
        public static Screen get_screen(string name)
        {
            foreach (Screen item in _screens)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region Display Formatting Methods

        /// <summary>
        /// Below 10000 the value is truncated to whole metres, so 9999.7 gives "9999 m". From 10000
        /// on it shows kilometres with one decimal, so 12345 gives "12.3 km".
        /// </summary>
        public static string formatDistanceString(float distance)
        {
            if(distance < 10000)
            {
                return ((int)distance).ToString() + " m";
            }
            else
            {
                return (string.Format("{0:0.0}", distance / 1000.0f)) + " km";
            }
        }

        public static string formatCreditString(int quantity)
        {
            return formatCreditString((double)quantity);
        }
        /// <summary>
        /// Marked with this, so a ulong can call it as an extension method. The conversion to
        /// double can lose precision above 2^53.
        /// </summary>
        public static string formatCreditString(this ulong quantity)
        {
            return formatCreditString((double)quantity);
        }
        public static string formatCreditString(float quantity)
        {
            return formatCreditString((double)quantity);
        }

        /// <summary>
        /// Three bands. Below 1000: two decimals with a trailing ".00" removed (12 gives "12", 12.5
        /// gives "12.50"). Below 10000: one decimal with ".0" removed (1234 gives "1234", 1234.5
        /// gives "1234.5"). Otherwise thousands with up to one decimal plus k (12345 gives "12.3k",
        /// 12000 gives "12k"). Negative values always fall in the first band.
        /// </summary>
        public static string formatCreditString(double displayVal)
        {
            if (displayVal < 1000)
            {
                return string.Format("{0:0.00}", displayVal).Replace(".00", "");
            }
            else if (displayVal < 10000)
            {
                return string.Format("{0:0.0}", displayVal).Replace(".0", "");
            }
            else
            {
                return string.Format("{0:0.#}", displayVal / 1000.0) + "k";
            }
        }
        //Should return a string with spaces every 3 digits
        public static string formatCreditStringSeparate(float value)
        {
            // Scales by creditDividor before formatting; the custom pattern rounds to a whole
            // number.
            value = (float)(value / creditDividor);
            return value.ToString("# ##0");
        }

        /// <summary>
        /// Truncated to whole units below 10000 (9999.9 gives "$ 9999"), otherwise thousands with
        /// up to one decimal, so 25500 gives "$ 25.5k".
        /// </summary>
        public static string formatPriceString(float price)
        {
            if (price < 10000)
            {
                return "$ "+((int)price).ToString();
            }
            else
            {
                return "$ " + (string.Format("{0:0.#}", price / 1000.0f)) + "k";
            }
        }

        /// <summary>
        /// Values below 100000 print in full. Above that, val / 1000 is integer division, so the
        /// format gets a whole number and no decimal appears: 123456 gives "123k".
        /// </summary>
        public static string formatCompactNumber(ulong val)
        {
            if(val < 100000)
            {
                return val.ToString();
            }
            else
            {
                return (string.Format("{0:0.#}", val / 1000)) + "k";
            }
        }
        /// <summary>
        /// Same bands as the ulong overload; negative ints are always below 100000 and print in
        /// full.
        /// </summary>
        public static string formatCompactNumber(int val)
        {
            if (val < 100000)
            {
                return val.ToString();
            }
            else
            {
                return (string.Format("{0:0.#}", val / 1000)) + "k";
            }
        }
        public static string formatCompactNumber(uint val)
        {
            if (val < 100000)
            {
                return val.ToString();
            }
            else
            {
                return (string.Format("{0:0.#}", val / 1000)) + "k";
            }
        }

        /// <summary>
        /// Anything below 1, negatives included, reads "0 m/s". From 1 to below 1000 it is
        /// truncated to whole m/s. From 1000 to below 100000 it shows km/s with up to one decimal
        /// (1500 gives "1.5 km/s"). 100000 and above returns a fixed text.
        /// </summary>
        public static string formatSpeedString(float speed)
        {
            if (speed < 1)
            {
                return "0 m/s";
            }
            else if (speed < 1000)
            {
                return ((int)speed).ToString() + " m/s";
            }
            else if (speed < 100000)
            {
                return (string.Format("{0:0.#}", speed / 1000)) + " km/s";
            }
            else
            {
                return "ludicrous!";
            }
        }

        /// <summary>
        /// Same thresholds as formatSpeedString but without a unit, so callers add their own; the
        /// top band returns the same fixed text.
        /// </summary>
        public static string formatSpeedStringShort(float speed)
        {
            if (speed < 1)
            {
                return "0";
            }
            else if (speed < 1000)
            {
                return ((int)speed).ToString();
            }
            else if (speed < 100000)
            {
                return (string.Format("{0:0.#}", speed / 1000));
            }
            else
            {
                return "ludicrous!";
            }
        }
        #endregion

        #region Screen Navigation methods

        /// <summary>
        /// Private means to do a transition between screens safely
        /// </summary>
        private static void goto_screen_really()
        {
            // Looks nextScreen up by name. If no registered screen matches, the loop finds nothing
            // and returns without any change.
            foreach (Screen item in _screens)
            {
                if (item.Name == nextScreen)
                {
                    // Overlays never replace ActiveScreen. They are pushed on the overlay stack or
                    // brought back to its top, and the screen underneath is still drawn.
                    if (item.isOverlay)
                    {
                        bool create = true;
                        // If this overlay is already stacked, every overlay above it is popped and
                        // shut down until it is on top again; it is not Init'ed a second time. The
                        // break right after matters because the stack changed while it was being
                        // enumerated.
                        foreach (var over in overlays)
                        {
                            if (over == item)
                            {
                                create = false;
                                while (overlays.Count > 0 && (overlays.Peek() != item))
                                {
                                    overlays.Pop().Shutdown();
                                }
                                break;
                            }
                        }

                        // A new overlay is pushed and Init'ed at once, whether or not init has
                        // run.
                        if (create)
                        {
                            overlays.Push(item);
                            item.Init();
                        }

                        goToScreen = false;
                        return;
                    }
                    else
                    {
                        // Switching to a full screen first shuts down and discards every overlay,
                        // newest first.
                        while (overlays.Count > 0)
                        {
                            overlays.Pop().Shutdown();
                        }
                    }
                    // Selecting the screen that is already active only clears the overlays. It is
                    // neither shut down nor Init'ed again, and _previous stays the same.
                    if (item != ActiveScreen)
                    {
                        _previous = ActiveScreen;
                        if (ActiveScreen != null)
                        {
                            ActiveScreen.Shutdown();
                        }

                        ActiveScreen = item;

                        // Before init, the new screen is only stored; init calls its Init later.
                        if (_started)
                        {
                            ActiveScreen.Init();
                        }
                    }

                    goToScreen = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Only records the request; the change happens at the start of the next Update. The call
        /// is ignored while another request is pending.
        /// </summary>
        public static void goto_screen(string name)
        {
            if (goToScreen)
            {
                return;
            }
            nextScreen = name;
            goToScreen = true;
        }

        /// <summary>
        /// Like goto_screen, but first saves the current screen's name for pop_screen, and only
        /// when the request is accepted. ActiveScreen must not be null here, or reading its Name
        /// throws NullReferenceException.
        /// </summary>
        public static void push_screen(string name)
        {
            if (goToScreen)
            {
                return;
            }
            nextScreen = name;
            stack.Push(ActiveScreen.Name);
            goToScreen = true;
        }

        /// <summary>
        /// Returns to the last pushed name, or to backup if nothing was pushed. If a request is
        /// already pending, backup replaces it only when the stack is empty; otherwise the pending
        /// request stands and nothing is popped.
        /// </summary>
        public static void pop_screen(string backup)
        {
            if (!goToScreen)
            {
                if (stack.Count > 0)
                {
                    nextScreen = stack.Pop();
                    goToScreen = true;
                }
                else
                {
                    nextScreen = backup;
                    goToScreen = true;
                }
            }
            else if (stack.Count == 0)
            {
                nextScreen = backup;
                goToScreen = true;
            }
        }

        /// <summary>
        /// Forgets all pushed names, so the next pop_screen goes to its backup.
        /// </summary>
        public static void clearStack()
        {
            stack.Clear();
        }
        #endregion

        #region Major Processes (resize, init, initWidgets, go_back, return_to_game)
        /// <summary>
        /// Used to process a screen resize event
        /// </summary>
        public static void resize()
        {
            if (Device.Viewport.Width                         > 0          //Dualhead fix pt.1
             && Device.Viewport.Height                        > 0)         //Dualhead fix pt.2
            {
                // Resizes the active screen first, then shared systems, then optional widgets,
                // then every overlay.
                if (ActiveScreen != null)
                {
                    ActiveScreen.resize();
                }

                DialogueSelect.resize();

                //It is safe to assume that these will all need resizing when you resize, as we do not resize
                //mid-operation
                BACKDROP.resize();
                PARTICLE.resize();
                postProcessing.resize();
                // Widgets are null until initWidgets, and party and sector progress stay null
                // without CONFIG.openMP, hence each check.
                if(questLog != null)
                {
                    questLog.resize();
                }
                if(questJournal != null)
                {
                    questJournal.Resize();
                }
                if (widgetChat != null)
                {
                    widgetChat.Resize();
                }
                if (widgetParty != null)
                {
                    widgetParty.Resize();
                }
                if(widgetPrompt != null)
                {
                    widgetPrompt.Resize();
                }
                if(widgetSectorProgress != null)
                {
                    widgetSectorProgress.Resize();
                }
                if (widgetExterior != null)
                {
                    widgetExterior.Resize();
                }

                // Every overlay is resized, not only the top one, since all of them are drawn.
                foreach (var item in overlays)
                {
                    item.resize();
                }
            }
        }

        /// <summary>
        /// Used to begin operation of the game, bind dynamic resources, and open the first ActiveScreen
        /// </summary>
        public static void init()
        {
            // Must come before ActiveScreen.Init so that a screen chosen earlier, which
            // goto_screen_really stored without initialising, gets set up here. Device must
            // already be assigned for the SpriteBatch.
            _started = true;
            if (ActiveScreen != null)
            {
                ActiveScreen.Init();
            }
            artMakerGlobal = new SpriteBatch(Device);
        }

        /// <summary>
        /// Called to initialize any widgets once the game is loaded, cannot be in Init() because there is a
        /// wiring order issue.
        /// </summary>
        public static void initWidgets()
        {
            // Resources, chat, tutorials, exterior and prompt widgets are always created. Sector
            // progress and party exist only when CONFIG.openMP is set and otherwise stay null.
            widgetResources = new WidgetResources();
            widgetChat = new WidgetChat();
            if(CONFIG.openMP)
            {
                widgetSectorProgress = new WidgetSecProgress();
                widgetParty = new WidgetParty();
            }
            widgetTutorial = new WidgetTutorials();
            widgetExterior = new UI.Dynamic_GUI.WidgetExterior();
            widgetPrompt = new WidgetPrompt();
            WaveformAlpha.Init();
            AiChatter.Init();
        }

        /// <summary>
        /// Changes back to the previous screen
        /// </summary>
        public static void go_back()
        {
            // Leaving the current screen makes it _previous, so two go_back calls toggle between
            // the same two screens. Like any goto_screen, the change is deferred and ignored while
            // another request is pending.
            if (_previous != null)
            {
                goto_screen(_previous.Name);
            }
        }
        #endregion

        #region Draw and Update

        /// <summary>
        /// Cells are counted row by row. With columns 3, index 7 is column 1, row 2, so the source
        /// rectangle is (width, 2*height, width, height). Height comes before width in the
        /// parameters.
        /// </summary>
        public static Rectangle getSheetAnimSource(int index, int columns, int height, int width)
        {
            int X = index % columns;
            int Y = index / columns;
            X *= width;
            Y *= height;
            return new Rectangle(X, Y, width, height);
        }

        /// <summary>
        /// Angle 0 points up the screen, to (0,-1), and grows clockwise on a y-down screen, so pi/2
        /// gives (1,0). The sin/cos pair is already unit length, and Normalize keeps it so.
        /// </summary>
        public static Vector2 AngleToVector(float angle)
        {
            return Vector2.Normalize(new Vector2()
            {
                X = (float)Math.Sin(angle),
                Y = -(float)Math.Cos(angle)
            });
        }

        /// <summary>
        /// Inverse of AngleToVector. Rotating by m maps (x,y) to (-y,x), so the result is
        /// Atan2(x,-y): (0,-1) gives 0 and (1,0) gives pi/2. Results lie between -pi and pi, and
        /// the zero vector, which has no direction, gives 0.
        /// </summary>
        public static float VectorToAngle(Vector2 vector)
        {
            if (vector == Vector2.Zero)
            {
                return 0;//difference is 0
            }
            else
            {
                Vector2 temp = Vector2.Transform(vector, m);
                return (float)Math.Atan2(temp.Y, temp.X);
            }
        }

        /// <summary>
        /// Angle, in AngleToVector's convention, of the direction from source to target; equal
        /// points give 0.
        /// </summary>
        public static float AngleTowardsPoint(Vector2 source, Vector2 target)
        {
            return VectorToAngle(target - source);
        }

        /// <summary>
        /// Greedy word wrap measured with Font1. Words are split on single spaces and each is
        /// followed by a space, so the output ends with one. A newline goes before any word that
        /// would push the line past availWide, so an overlong word gets a line to itself, and if it
        /// is the first word the result starts with a newline. A word that cannot be measured
        /// counts as 100 wide.
        /// </summary>
        public static string wrapText(string text, float availWide)
        {
            string[] parts = text.Split(' ');

            float lineLength = 0.0f;
            StringBuilder strB = new StringBuilder();

            float whiteWidth = Font1.MeasureString(" ").X;

            foreach (var item in parts)
            {
                float width = 100.0f;
                try
                {
                    width = Font1.MeasureString(item).X;
                }
                catch
                {
                }
                
                if (lineLength + width > availWide)
                {
                    strB.Append("\n");
                    lineLength = 0.0f;
                    strB.Append(item);
                    strB.Append(" ");
                    lineLength += width + whiteWidth;
                }
                else
                {
                    strB.Append(item);
                    strB.Append(" ");

                    // A word containing a newline starts a new rendered line, so the running
                    // length restarts from that word's measured width instead of adding to it.
                    if (item.Contains("\n"))
                    {
                        lineLength = width + whiteWidth;
                    }
                    else
                    {
                        lineLength += width + whiteWidth;
                    }
                }
            }
            return strB.ToString();
        }

        //Wrap Text with a different font implemented for FF4 Stuff
        public static string wrapText(SpriteFont font, string text, float availWide)
        {
            // Same greedy wrap as the Font1 version, using the given font. When CONFIG.rendering
            // is off it measures nothing and returns an empty string.
            if (CONFIG.rendering)
            {
                string[] parts = text.Split(' ');

                float lineLength = 0.0f;
                StringBuilder strB = new StringBuilder();

                float whiteWidth = font.MeasureString(" ").X;

                foreach (var item in parts)
                {
                    float width;
                    try
                    {
                        width = font.MeasureString(item).X;
                    }
                    catch
                    {
                        width = 100.0f;
                    }

                    if (lineLength + width > availWide)
                    {
                        strB.Append("\n");
                        lineLength = 0.0f;
                        strB.Append(item);
                        strB.Append(" ");
                        lineLength += width + whiteWidth;
                    }
                    else
                    {
                        strB.Append(item);
                        strB.Append(" ");

                        if (item.Contains("\n"))
                        {
                            lineLength = width + whiteWidth;
                        }
                        else
                        {
                            lineLength += width + whiteWidth;
                        }
                    }
                }
                return strB.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Loads a PNG from disk into a new texture on Device. Returns null if the file is missing
        /// or anything throws, disposing any texture already built. Pixels of 4 or more bytes keep
        /// their alpha; 3-byte pixels get alpha 255.
        /// </summary>
        public static Texture2D readTexFromPng(string optArt)
        {
            Texture2D toRet = null;
            try
            {
                if (File.Exists(optArt))
                {
                    using (var imageStreamSource = new FileStream(optArt, FileMode.Open, FileAccess.Read))
                    {
                        var decoder = new PngBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        var source = decoder.Frames[0];
                        int width = source.PixelWidth;
                        int height = source.PixelHeight;
                        int fullSize = width * height;
                        // The stride assumes whole bytes per pixel and tightly packed rows with no
                        // padding.
                        int stride = width * (source.Format.BitsPerPixel / 8);
                        byte[] pixels = new byte[(height * stride)];
                        source.CopyPixels(pixels, stride, 0);

                        int bytes = source.Format.BitsPerPixel / 8;
                        Color[] redC = new Color[fullSize];
                        for (int i = 0; i < fullSize; i++)
                        {
                            // In the Bgr24 and Bgra32 layouts the first byte is blue, so the
                            // variable named r holds blue and b holds red; new Color(b, g, r, a)
                            // puts them back in red, green, blue order.
                            byte r = pixels[i * bytes + 0];
                            byte g = pixels[i * bytes + 1];
                            byte b = pixels[i * bytes + 2];
                            if (bytes > 3)
                            {
                                byte a = pixels[i * 4 + 3];
                                redC[i] = new Color(b, g, r, a);
                            }
                            else
                            {
                                byte a = 255;
                                redC[i] = new Color(b, g, r, a);
                            }
                        }
                        toRet = new Texture2D(Device, width, height);
                        toRet.SetData(redC);
                        return toRet;
                    }
                }
            }
            catch (Exception)
            {
                if (toRet != null)
                {
                    try
                    {
                        toRet.Dispose();
                    }
                    catch
                    {
                    }
                }
                return null;
            }
            return null;
        }

        public delegate void asyncTextureResults(Texture2D result);

        /// <summary>
        /// Decodes on a new thread. result runs on that worker thread, not the caller's, and
        /// receives null on failure.
        /// </summary>
        public static void getTextureAsync(string pngPath, asyncTextureResults result)
        {
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                Texture2D toRet = SCREEN_MANAGER.readTexFromPng(pngPath);
                result(toRet);
            });
            thread.Start();
        }

        /// <summary>
        /// Decodes an in-memory PNG that must use 4 bytes per pixel in blue, green, red, alpha
        /// order, the layout pngCompress writes, into Colors taken from COLOR_ARRAY.getArray.
        /// </summary>
        public static Color[] pngDecompress(byte[] streamDat)
        {
            var memStream = new MemoryStream(streamDat);
            var decoder = new PngBitmapDecoder(memStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            var source = decoder.Frames[0];
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            int fullSize = width * height;
            int stride = width * (source.Format.BitsPerPixel / 8);
            
            byte[] pixels = new byte[(height * stride)];
            source.CopyPixels(pixels, stride, 0);
            
            Color[] redC = COLOR_ARRAY.getArray(fullSize);
            for (int i = 0; i < fullSize; i++)
            {
                byte b = pixels[i * 4 + 0];
                byte g = pixels[i * 4 + 1];
                byte r = pixels[i * 4 + 2];
                byte a = pixels[i * 4 + 3];
                redC[i] = new Color(r, g, b, a);
            }
            memStream.Close();
            
            return redC;
        }

        /// <summary>
        /// Counterpart of pngCompress3: reads 3 bytes per pixel in blue, green, red order and sets
        /// every alpha to 0.
        /// </summary>
        public static Color[] pngDecompress3(byte[] streamDat)
        {
            var memStream = new MemoryStream(streamDat);
            var decoder = new PngBitmapDecoder(memStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            var source = decoder.Frames[0];
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            int fullSize = width * height;
            int stride = width * (source.Format.BitsPerPixel / 8);
            
            byte[] pixels = new byte[(height * stride)];
            source.CopyPixels(pixels, stride, 0);
            
            Color[] redC = COLOR_ARRAY.getArray(fullSize);
            for (int i = 0; i < fullSize; i++)
            {
                byte b = pixels[i * 3 + 0];
                byte g = pixels[i * 3 + 1];
                byte r = pixels[i * 3 + 2];
                redC[i] = new Color(r, g, b, (byte)0);
            }
            memStream.Close();

            return redC;
        }
        

        /// <summary>
        /// Returns the raw decoded bytes without conversion. For a Gray8 image from
        /// pngCompressAlphaOnly, that is one alpha byte per pixel in row order.
        /// </summary>
        public static byte[] pngDecompressAlphaOnly(byte[] streamDat)
        {
            var memStream = new MemoryStream(streamDat);
            var decoder = new PngBitmapDecoder(memStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            var source = decoder.Frames[0];
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            int stride = width * (source.Format.BitsPerPixel / 8);
            byte[] pixels = new byte[(height * stride)];
            source.CopyPixels(pixels, stride, 0);


            memStream.Close();
            return pixels;
        }

        /// <summary>
        /// Encodes the colours as a Bgra32 PNG, so bytes go blue, green, red, alpha. tex must hold
        /// width*height entries in row order, and the stride is width*4.
        /// </summary>
        public static byte[] pngCompress(Color[] tex, int width, int height)
        {
            PixelFormat format = PixelFormats.Bgra32;
            byte[] pixels = new byte[tex.Length * 4];
            int p = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                pixels[p] = tex[i].B; p++;
                pixels[p] = tex[i].G; p++;
                pixels[p] = tex[i].R; p++;
                pixels[p] = tex[i].A; p++;
            }
            

            var source = BitmapSource.Create(width, height, 96, 96, format, null, pixels, width * format.BitsPerPixel / 8);
            var encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.Off };
            encoder.Frames.Add(BitmapFrame.Create(source));
            var memStream = new MemoryStream();
            encoder.Save(memStream);

            return memStream.ToArray();
        }

        /// <summary>
        /// Bgr24 version of pngCompress: alpha is dropped and each pixel takes three bytes.
        /// pngDecompress3 reads it back with alpha 0.
        /// </summary>
        public static byte[] pngCompress3(Color[] tex, int width, int height)
        {
            PixelFormat format = PixelFormats.Bgr24;
            byte[] pixels = new byte[tex.Length * 3];
            int p = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                pixels[p] = tex[i].B; p++;
                pixels[p] = tex[i].G; p++;
                pixels[p] = tex[i].R; p++;
            }


            var source = BitmapSource.Create(width, height, 96, 96, format, null, pixels, width * format.BitsPerPixel / 8);
            var encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.Off };
            encoder.Frames.Add(BitmapFrame.Create(source));
            var memStream = new MemoryStream();
            encoder.Save(memStream);

            return memStream.ToArray();
        }

        /// <summary>
        /// Keeps only the alpha channel, as an 8-bit grayscale PNG with one byte per pixel;
        /// pngDecompressAlphaOnly returns those bytes.
        /// </summary>
        public static byte[] pngCompressAlphaOnly(Color[] tex, int width, int height)
        {
            PixelFormat format = PixelFormats.Gray8;
            byte[] pixels = new byte[tex.Length * 1];
            int p = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                pixels[p] = tex[i].A; p++;
            }


            var source = BitmapSource.Create(width, height, 96, 96, format, null, pixels, width * format.BitsPerPixel / 8);
            var encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.Off };
            encoder.Frames.Add(BitmapFrame.Create(source));
            var memStream = new MemoryStream();
            encoder.Save(memStream);

            return memStream.ToArray();
        }

        /// <summary>
        /// Reads a PNG file into Colors. It handles only the Bgr24 layout (alpha set to 255) and
        /// the Bgra32 layout; any other layout throws an Exception. As in readTexFromPng, r holds
        /// blue and b holds red, and the Color constructor restores the order.
        /// </summary>
        public static Color[] pngRead(string path)
        {
            var imageStreamSource = new FileStream(path, FileMode.Open);
            var decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(
            imageStreamSource,
            System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
            System.Windows.Media.Imaging.BitmapCacheOption.Default);
            var source = decoder.Frames[0];
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            int fullSize = width * height;
            int stride = width * (decoder.Frames[0].Format.BitsPerPixel / 8);

            byte[] pixels = new byte[(height * stride)];
            decoder.Frames[0].CopyPixels(pixels, stride, 0);

            Color[] redC = COLOR_ARRAY.getArray(fullSize);
            if (source.Format == PixelFormats.Bgr24)
            {
                for (int i = 0; i < fullSize; i++)
                {
                    byte r = pixels[i * 3 + 0];
                    byte g = pixels[i * 3 + 1];
                    byte b = pixels[i * 3 + 2];
                    redC[i] = new Color(b, g, r, (byte)255);
                }
            }
            else if (source.Format == PixelFormats.Bgra32)
            {
                for (int i = 0; i < fullSize; i++)
                {
                    byte r = pixels[i * 4 + 0];
                    byte g = pixels[i * 4 + 1];
                    byte b = pixels[i * 4 + 2];
                    byte a = pixels[i * 4 + 3];
                    redC[i] = new Color(b, g, r, a);
                }
            }
            else
            {
                throw new Exception("Uknown PNG format, ask Morgan to extend this method");
            }
            imageStreamSource.Close();
            return redC;
        }

        /// <summary>
        /// Also reports the image size, but always reads 4 bytes per pixel, so the file must decode
        /// to a 32-bit layout.
        /// </summary>
        public static Color[] pngRead(string path, out int width, out int height)
        {
            var imageStreamSource = new FileStream(path, FileMode.Open);
            var decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(
            imageStreamSource,
            System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
            System.Windows.Media.Imaging.BitmapCacheOption.Default);
            var source = decoder.Frames[0];
            width = source.PixelWidth;
            height = source.PixelHeight;
            int fullSize = width * height;
            int stride = width * (decoder.Frames[0].Format.BitsPerPixel / 8);

            byte[] pixels = new byte[(height * stride)];
            decoder.Frames[0].CopyPixels(pixels, stride, 0);

            Color[] redC = COLOR_ARRAY.getArray(fullSize);
            for (int i = 0; i < fullSize; i++)
            {
                byte r = pixels[i * 4 + 0];
                byte g = pixels[i * 4 + 1];
                byte b = pixels[i * 4 + 2];
                byte a = pixels[i * 4 + 3];
                redC[i] = new Color(b, g, r, a);
            }
            imageStreamSource.Close();
            return redC;
        }

        /// <summary>
        /// Same Bgra32 encoding as pngCompress, saved to path; an existing file is overwritten.
        /// </summary>
        public static void writeAsPng(string path, Color[] tex, int width, int height)
        {
            PixelFormat format = PixelFormats.Bgra32;
            byte[] pixels = new byte[tex.Length * 4];
            int p = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                pixels[p] = tex[i].B; p++;
                pixels[p] = tex[i].G; p++;
                pixels[p] = tex[i].R; p++;
                pixels[p] = tex[i].A; p++;
            }


            var source = BitmapSource.Create(width, height, 96, 96, format, null, pixels, width * format.BitsPerPixel / 8);
            var encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.Off };
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (FileStream str = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                encoder.Save(str);
            }
        }

        /// <summary>
        /// Starts the damage flash at full alpha. Draw lowers it by 4 per call, so the flash lasts
        /// 64 Draw calls and its length depends on frame rate, not elapsed time.
        /// </summary>
        public static void playerDamaged()
        {
            damagePulseValue.A = 255;
        }

        /// <summary>
        /// Wraps SpriteBatch.DrawString and swallows any exception, so text the font cannot render,
        /// or a batch that was not begun, draws nothing instead of throwing.
        /// </summary>
        public static void DrawString(SpriteBatch batch, SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            try
            {
                batch.DrawString(font, text, position, color, rotation, origin, scale, effects, layerDepth);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Later checks overwrite earlier ones. Shift plus left click beats any right-button
        /// result, right click or right drag beats any left-button result, and leftClick and
        /// leftDrag beat leftRelease. With the left button up in both frames and no right-button
        /// action, the result is leftRelease, not none.
        /// </summary>
        private static void updateMouseAction(MouseState currentMouse, MouseState lastMouse)
        {
            mouseClickState = MouseAction.none;
            if (currentMouse.LeftButton == ButtonState.Released)
            {
                mouseClickState = MouseAction.leftRelease;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.leftClick;
            }
            if (currentMouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.leftDrag;
            }
            if (currentMouse.RightButton == ButtonState.Pressed && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.rightDrag;
            }
            if (currentMouse.RightButton == ButtonState.Released && lastMouse.RightButton == ButtonState.Pressed)
            {
                mouseClickState = MouseAction.rightClick;
            }
            if (currentMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                {
                    mouseClickState = MouseAction.shiftLeftClick;
                }
            }
        }
        /// <summary>
        /// Provides a console intensive update method
        /// </summary>
        /// <param name="gameTime"></param>
        public static bool Update(GameTime gameTime)
        {
            // The frame's GameTime is kept in GameTimeRef for other code to read.
            GameTimeRef = gameTime;

            // Pending screen changes are applied first, so the newly selected screen is the one
            // updated this frame and a screen just shut down is not updated.
            if (goToScreen)
            {
                goto_screen_really();
            }

            // Scaled time: with bulletTime 2 and a 1/60 s frame, elapsed is 1/120 s.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds / bulletTime;

            //widgetPrompt stuff
            if(widgetPrompt != null && widgetPrompt.open == true)
            {
                // The open prompt gets mouse input and scaled time before fullPause can zero it,
                // so it keeps working while paused.
                var mouse = Mouse.GetState();

                var mousePos = new Rectangle(mouse.X, mouse.Y, 1, 1);
                updateMouseAction(mouse, oldMouse);

                widgetPrompt.Update(elapsed, mouseClickState, mousePos);

                oldMouse = mouse;
            }

            // Unscaled frame time, set before the fullPause check.
            globalElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if(widgetResources != null && PLAYER.currentGame != null)
            {
                if(CHARACTER_DATA.currentResearch != null)
                {
                    // Progress is paid divided by cost, so 30 paid of 120 gives 0.25; with no
                    // research it is 0.
                    widgetResources.UpdateResearch((float)CHARACTER_DATA.currentResearch.paid/(float)CHARACTER_DATA.currentResearch.cost);
                }
                else
                {
                    widgetResources.UpdateResearch(0);
                }
            }

            if (fullPause)
            {
                elapsed = 0;
            }

            KeyboardState state = Keyboard.GetState();
            // The tooltip updates even before init, but only while a screen is active; whether
            // Left Alt is held is passed to it.
            if (ActiveScreen != null && toolTip != null)
            {
                toolTip.Update(elapsed, state.IsKeyDown(Keys.LeftAlt));
            }

            if (_started)
            {
                // Steam callbacks are pumped once per Update after init.
                Steamworks.SteamAPI.RunCallbacks();
                PROCESS_REGISTER.update(elapsed);
                CHARACTER_DATA.update(elapsed);
                SOUND.update(elapsed);
                BACKDROP.update(elapsed, gameTime);
                COLOR_ARRAY.update();

                // Particles advance only while a session exists and is not paused.
                if (PLAYER.currentSession != null && PLAYER.currentSession.paused==false)
                {
                    PARTICLE.update(elapsed);
                }

                if (ActiveScreen != null)
                {
                    // A dialogue is handled only while the game window is active. A dialogue
                    // flagged removeMe is dropped here instead of updated, and while the window is
                    // inactive it is neither updated nor removed.
                    if (dialogue != null && Game1.instance.IsActive)
                    {
                        if (dialogue.removeMe)
                        {
                            dialogue = null;
                        }
                        else
                        {
                            dialogue.update(elapsed);
                        }
                    }
                    // When overlays exist, only one overlay is updated and the active screen under
                    // it is frozen. Peek() returns the top of the stack, the newest pushed
                    // overlay.
                    if (overlays.Count > 0)
                    {
                        overlays.Peek().Update(elapsed);
                    }
                    else
                    {
                        ActiveScreen.Update(elapsed);
                    }
                }
                // Reset to 0 after the screens have updated each frame.
                PLAYER.shake = 0;
                if (toolTip != null)
                {
                    // Timed tips count down on scaled time and are cleared through clearTip once
                    // the timer reaches zero.
                    if (tipTimed)
                    {
                        tipTimer -= elapsed;
                        if (tipTimer <= 0.0f)
                        {
                            clearTip();
                        }
                    }
                }

                // Invisible animations are collected in animTrash and removed after the loop,
                // since removing from a List inside foreach throws InvalidOperationException. The
                // same pattern repeats for the two world lists.
                foreach (var item in screenSpaceAnims)
                {
                    item.step(elapsed);
                    if (!item.visible)
                    {
                        animTrash.Add(item);
                    }
                }

                foreach (var item in animTrash)
                {
                    screenSpaceAnims.Remove(item);
                }
                animTrash.Clear();

                foreach (var item in worldShipAnims)
                {
                    item.step(elapsed);
                    if (!item.visible)
                    {
                        animTrash.Add(item);
                    }
                }
                foreach (var item in animTrash)
                {
                    worldShipAnims.Remove(item);
                }
                animTrash.Clear();
                foreach (var item in worldSpaceAnims)
                {
                    item.step(elapsed);
                    if (!item.visible)
                    {
                        animTrash.Add(item);
                    }
                }
                foreach (var item in animTrash)
                {
                    worldSpaceAnims.Remove(item);
                }
                animTrash.Clear();

                //chord growl update
                if (currentNotification != null && currentNotification != "")
                {
                    notificationTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // With secondsPerNotification 4, one unit is 4/6 s. Stage 0 ends at 0.67 s,
                    // stage 1 at 1.33 s and stage 2 at 2 s. Stage 3, measured in thirds with an
                    // offset of 1.5, ends at 3.33 s, and stage 4 ends at 4 s. Each formula
                    // subtracts the stage's start, so its timer begins near 0 and reaches 1 at the
                    // stage's end.
                    switch (notificationStage)
                    {
                        case (0):
                            notificationStageTimer = (notificationTimer / (secondsPerNotification / 6.0f)) - 0;
                            break;
                        case (1):
                            notificationStageTimer = (notificationTimer / (secondsPerNotification / 6.0f)) - 1;
                            break;
                        case (2):
                            notificationStageTimer = (notificationTimer / (secondsPerNotification / 6.0f)) - 2;
                            break;
                        case (3):
                            notificationStageTimer = (notificationTimer / ((secondsPerNotification / 3.0f))) - 1.5f;
                            break;
                        case (4):
                            notificationStageTimer = (notificationTimer / (secondsPerNotification / 6.0f)) - 5;
                            break;
                        case (5):
                            // Stage 5 clears the notification and resets every counter; the next
                            // Update takes the next alert from the queue.
                            currentNotification = null;
                            notificationStageTimer = 0;
                            notificationTimer = 0;
                            notificationStage = 0;
                            break;
                    }
                    // Advancing resets the stage timer to 0, so Draw only sees values from 0 up to
                    // below 1, which keeps its alpha bytes within 0 to 255.
                    if (notificationStageTimer >= 1.0f)
                    {
                        notificationStage++;
                        notificationStageTimer = 0;
                    }
                }
                else
                {
                    // TryDequeue leaves currentNotification null when the queue is empty, so this
                    // runs again next Update. At most one alert is taken per frame, and the
                    // ConcurrentQueue lets other threads add alerts meanwhile.
                    alerts.TryDequeue(out currentNotification);
                }
                PROCESS_REGISTER.takeOutGarbage();
            }

            // Returns true once exit has been called.
            return exitRequested;
        }

        public static void exit()
        {
            exitRequested = true;
        }

        public static void Draw(GameTime gameTime, SpriteBatch batch)
        {
            // Nothing draws before init, including the damage flash and notifications.
            if (!_started) { return; }
            if (ActiveScreen != null)
            {
                // Tooltip modules are prerendered before any screen drawing this frame.
                if (toolTip != null)
                {
                    if (toolTip.modElement != null)
                    {
                        toolTip.PrerenderModule();
                    }
                }
                ActiveScreen.Draw(gameTime, batch);

                // Overlays are drawn from the bottom of the stack up, so the newest overlay, the
                // one that is updated, is drawn last.
                foreach (Screen item in overlays.Reverse())
                {
                    item.Draw(gameTime, batch);
                }
                // An open dialogue hides the tooltip for the frame.
                if (dialogue != null)
                {
                    dialogue.draw(batch);
                }
                else
                {
                    if (toolTip != null)
                    {
                        toolTip.draw(Device.Viewport.Width, Device.Viewport.Height, batch);
                    }
                }
                if (PLAYER.currentWorld != null)
                {
                    PLAYER.currentWorld.draw(batch);
                }
            }

            // SpriteBatch.Begin throws if the batch is already begun, so every draw above must
            // leave it ended. This batch draws screen-space animations, the notification and the
            // prompt on top of everything else.
            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
            foreach (var item in screenSpaceAnims)
            {
                item.draw(batch);
            }
            if (currentNotification != null && currentNotification != "")
            {
                try
                {
                    float length = FF46.MeasureString(currentNotification).X;
                    // The box is at least as wide as MenuArt[256] and widens for longer text; the
                    // text is centred horizontally on the viewport.
                    float widthOfBox = Math.Max((float)MenuArt[256].Width, length);
                    Vector2 textPoint = new Vector2((float)Math.Round(Device.Viewport.Width / 2 - (length / 2.0f)), 118 + (MenuArt[256].Height / 2));

                    switch (notificationStage)
                    {
                        // Stage 0 grows the box from zero to full width while box and text fade in
                        // together.
                        case (0):
                            {
                                byte alpha = (byte)(255 * notificationStageTimer);
                                Color c = Color.White;
                                Color textColor = CONFIG.textColor;
                                c.A = alpha;
                                textColor.A = alpha;
                                widthOfBox = MathHelper.Lerp(0, widthOfBox, notificationStageTimer);
                                int xOrigin = (int)((Device.Viewport.Width - widthOfBox) / 2.0f);
                                Rectangle rect = new Rectangle(xOrigin, 150, (int)widthOfBox, MenuArt[256].Height);

                                batch.Draw(MenuArt[256], rect, c);
                                batch.DrawString(FF46, currentNotification, textPoint, textColor);
                            }
                            break;
                        // Stage 1 shows box and text fully and fades a MenuArt[257] layer in over
                        // them; stage 2 fades that layer back out.
                        case (1):
                            {
                                byte alpha = (byte)(255 * notificationStageTimer);
                                Color c = Color.White;
                                c.A = alpha;
                                int xOrigin = (int)((Device.Viewport.Width - widthOfBox) / 2.0f);
                                Rectangle rect = new Rectangle(xOrigin, 150, (int)widthOfBox, MenuArt[256].Height);

                                batch.Draw(MenuArt[256], rect, Color.White);
                                batch.DrawString(FF46, currentNotification, textPoint, CONFIG.textColor);

                                batch.Draw(MenuArt[257], rect, c);
                            }
                            break;
                        case (2):
                            {
                                byte alpha = (byte)(255 - (255 * notificationStageTimer));
                                Color c = Color.White;
                                c.A = alpha;
                                int xOrigin = (int)((Device.Viewport.Width - widthOfBox) / 2.0f);
                                Rectangle rect = new Rectangle(xOrigin, 150, (int)widthOfBox, MenuArt[256].Height);

                                batch.Draw(MenuArt[256], rect, Color.White);
                                batch.DrawString(FF46, currentNotification, textPoint, CONFIG.textColor);

                                batch.Draw(MenuArt[257], rect, c);
                            }
                            break;
                        // Stage 3 holds box and text steady at full opacity.
                        case (3):
                            {
                                int xOrigin = (int)((Device.Viewport.Width - widthOfBox) / 2.0f);
                                Rectangle rect = new Rectangle(xOrigin, 150, (int)widthOfBox, MenuArt[256].Height);

                                batch.Draw(MenuArt[256], rect, Color.White);
                                batch.DrawString(FF46, currentNotification, textPoint, CONFIG.textColor);
                            }
                            break;
                        // Stage 4 fades box and text out together, with the box at full width.
                        case (4):
                            {
                                byte alpha = (byte)(255 - (255 * notificationStageTimer));
                                Color c = Color.White;
                                Color textColor = CONFIG.textColor;
                                c.A = alpha;
                                textColor.A = alpha;
                                int xOrigin = (int)((Device.Viewport.Width - widthOfBox) / 2.0f);
                                Rectangle rect = new Rectangle(xOrigin, 150, (int)widthOfBox, MenuArt[256].Height);

                                batch.Draw(MenuArt[256], rect, c);
                                batch.DrawString(FF46, currentNotification, textPoint, textColor);
                            }
                            break;
                    }
                }
                catch
                {
                    // Any failure while drawing drops the notification; the empty string makes the
                    // next Update dequeue another alert.
                    currentNotification = "";
                }

            }
            // The prompt draws last in this batch, above the animations and the notification.
            if (widgetPrompt != null && widgetPrompt.open == true)
            {
                widgetPrompt.Draw(batch);
            }

            batch.End();

            //damage pulse
            if (damagePulseValue.A > 0 && damagePulse != null)
            {
                // The pulse texture is stretched over the whole viewport and tinted by
                // damagePulseValue. Its alpha falls by 4 per call: 255 reaches 3 after 63 calls
                // and is then set to 0, so the byte never wraps below zero.
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);
                batch.Draw(damagePulse, Device.Viewport.Bounds, damagePulseValue);
                if (damagePulseValue.A >= 4)
                {
                    damagePulseValue.A -= 4;
                }
                else
                {
                    damagePulseValue.A = 0;
                }
                batch.End();
            }
        }
        #endregion
    }
}
