/*
 * Holds the game's process-wide settings as static fields and persists a chosen subset of them,
 * plus the key bindings, in two files in the working directory. Init registers label-to-field
 * accessors in exportDictionary. LoadRev2 and SaveRev2 use those accessors to read and write
 * config.ini as one "label:value" line per setting, and load and save pair that with a binary
 * keybinds.ini that holds the keyBindings array in slot order. Neither file is written unless
 * configChanged is set or the file is missing. The resolution methods turn windowMode, borderless
 * and the stored width and height preferences into back-buffer sizes and window placement through
 * SCREEN_MANAGER, so Init must run before load or save, and setDefaults needs the graphics device
 * to exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Every member is static, so these values are shared by all callers in the process, and a
    /// change made anywhere is seen everywhere.
    /// </summary>
    public static class CONFIG
    {
        //TEMP

        public static bool generalDebugging = false;
        public static bool debugCamera = false;
        public static bool skipIntro = false;
        public static bool debugAnimations = false;
        public static bool debugQuests = false;
        public static bool debugSaves = false;
        public static bool debugShips = false;
        public static bool debugGuns = false;
        public static bool debugInventory = false;
        public static bool debugDesign = false;
        public static bool debugExtensions = false;
        public static bool debugFactions = false;
        public static bool debugArtThread = false;
        public static bool debugMap = false;
        public static bool debugCosm = false;
        public static bool debugProfiles = false;
        public static bool debugFlotillas = false;
        public static bool debugAI = false;
        public static bool debugID = false;
        public static bool debugHacking = false;

        public static bool debugCollisionAvoidance = false;

        public static bool debugAI_DrawNavAreas = false;
        public static bool debugAI_DrawNavSections = false;
        public static bool debugAI_DrawAvoidance = false;
        public static bool debugAI_DrawPathfinding = false;
        public static bool debugAI_DrawAim = false;

        public static bool debugShips_DrawVelocities = false;
        public static bool debugWriteAllShipData = false;

        public static bool debugBatchProcessProfToFlt = false;

        //~TEMP

        public static bool isFullVersion = true;

        /// <summary>
        /// Faction identifiers are plain ulong values; deadShipFaction takes ulong.MaxValue, the
        /// largest value the type can hold.
        /// </summary>
        public static ulong deadShipFaction = ulong.MaxValue;
        public static ulong pvpTraderFaction = 6;
        public static ulong playerFaction = 2;
        /// <summary>
        /// Step of the floating-text priority scale (1 to 100) that modules announce with.
        /// </summary>
        public static int granularity = 5;

        public static string version = "0.9 early release candidate 24";
        public static int configVer = 15;
        public static string appuid = "00000000-0000-0000-0000-000000000000";
        public static float maxSpeed = 300;
        public static float maxRotation = 3.4f;
        public static float dotScaleMult = 1;
        public static BackdropRenderQuality backdropQuality = BackdropRenderQuality.ultra;


        public static WindowMode windowMode = WindowMode.borderless;
        public static Vector2 debugBounds = new Vector2(0, 0);
        public static int undoSteps = 100;
        public static double lootChance = 0.4;

        public static float minViewDist = 1600;
        public static float guiMoveDuration = 0.5f;

        public static int maxParticleCount = 200;
        public static Point spHomeGrid = new Point(316, -183);

        public static bool worldSpaceVolumetric = true;
        public static bool advancedInteriorEffect = false;

        public static string mainMenuDisclaimerText = "This video game release is approved for emergency use authorization only. TorvoNix Inc can not be held liable for any injuries that result from your Wayward Terran Frontier experience. If you develop a rash after playing for extended periods please see a doctor. Do not play Zero Falls while driving.";

        public static ushort maxMessages = 40; 


        public static bool openMP = false;//set to true for online play
        public static string serverAddress = "127.0.0.1";//online server, saved in config.ini
        public static int serverPort = 12345;
        public static int chatChannel = 1;//ordered channels kept apart from the other reliable ordered messages
        public static int itemChannel = 2;

        public static bool betaDB = true;//set to true for online play



        //debug cheats
        public static bool enableCheatButtons = false;

        //Chat
        public static Color colorChatGlobal = new Color(160, 255, 225);
        public static Color colorChatLocal = new Color(190, 244, 255);
        public static Color colorChatWhisp = new Color(255, 255, 000);
        public static Color colorChatParty = new Color(5, 95, 255);
        public static Color colorChatCommand = new Color(255, 120, 000);

        public static CultureInfo culture_en_US = new CultureInfo("en-US");

        public static float tradeSlotBudgetValue = 300;

        public static bool rendering = true;
        public static bool fancySessionCargoDrawing = true;

        public static float tickRate = 4;
        public static float waveSpeed = 30;

        /// <summary>
        /// Both names are joined to Directory.GetCurrentDirectory() at each use, so the files read
        /// or written follow whatever the working directory is at that moment.
        /// </summary>
        private static string ConfigFileName = "config.ini";
        private static string KeybindFileName = "keybinds.ini";

        /// <summary>
        /// Maps each config.ini label to accessors for one static field. Only Init fills it, and
        /// its keys are exactly the labels SaveRev2 writes and ChangeVar accepts. It stays null
        /// until Init runs.
        /// </summary>
        private static Dictionary<string, VariableReference> exportDictionary;
        private static Dictionary<string, object> exportDictionaryExp;

        public static bool sound = false;
        public static float volume = 1;
        public static float musicVolume = 1;
        public static float minCameraDist = 980;

        public static int particlesPerShip = 4000;
        public static float repairRange = 175;

        public static int shipXPerUpgrade = 30;

        public static int crewCost = 2000;

        public static Point lastGrid = new Point(-94, 79);

        public static bool lockViewCam = false;
        public static bool bloom = true;
        public static bool hardwareCursor = false;
        public static bool borderless = false;
        /// <summary>
        /// Gates both writers: SaveRev2 and save rewrite their file only when this is true or the
        /// file is missing. setDefaults and the missing-file checks set it, and no method in this
        /// class sets it back to false.
        /// </summary>
        public static bool configChanged = false;

        public static Color textColor = new Color(196, 250, 255);
        public static Color textColorDark = new Color(54, 65, 66);
        public static Color textColorMedium = new Color(88, 109, 111);
        public static Color textColorBlue = new Color(188, 249, 255);
        public static Color textColorRed = new Color(180, 70, 70);
        public static Color textBrightColor = new Color(226, 252, 255, 210);
        public static bool extraInteriorZoom = false;
        public static bool smartTurning = false;
        public static bool fxaa = true;
        public static bool lightShafts = false;
        public static bool placedDefaults = false;
        public static bool autoSave = true;
        public static bool arrowDragging = true;
        public static bool floatyNumbers = true;
        public static bool dockAssist = true;

        public static bool topAA = false;
        public static bool botAA = false;
        public static bool animAA = false;

        public static bool tutorial = false;

        public static InteriorQuality interiorLight = InteriorQuality.normal;

        public static Color rarityCommon = Color.White;
        public static Color rarityUncommon = new Color(197, 250, 255);
        public static Color rarityRare = new Color(212, 81, 81);
        public static Color rarityExotic = new Color(157, 74, 255);

        public static Color iconCyan = new Color(188, 249, 255);
        public static Color iconRed = new Color(216, 0, 0);
        public static Color iconBlue = new Color(12, 51, 246);
        public static Color iconFriendlyFaction = new Color(0, 255, 180);
        public static Color iconGold = new Color(255, 255, 255);
        public static Color iconGrey = new Color(188, 188, 188);
        public static Color iconOre = new Color(124, 76, 43);
        public static Color iconPvP = new Color(186, 0, 255);
        public static Color iconMpPlayer = new Color(255, 162, 52);
        public static Color icoCyanNeutral = new Color(132, 250, 255);

        public static Color t1ReserachColor = Color.Orange;
        public static Color t2ReserachColor = Color.Cyan;
        public static Color t3ReserachColor = Color.Red;
        public static Color t1UnderColor = new Color(40, 22, 10, 120);
        public static Color t2UnderColor = new Color(10, 35, 40, 120);
        public static Color t3UnderColor = new Color(35, 5, 5, 120);

        //air friction
        public static float globalDrag = 0.000009f;
        public static float globalDragMassPower = 0.71f;
        public static float globalDragSpeedPower = 1.5f;
        public static float globalDragMassConstant = 0.000009f;
        public static float globalDragSpeedConstant = 0.02f;

        public static float globalconstantDrag = 2.0f;

        //end air friction

        public static KeyBind[] keyBindings = new KeyBind[51];

        /// <summary>
        /// This is the windowed size preference. fpreferredRes below is the size that the
        /// fullscreen and borderless modes use.
        /// </summary>
        public static int preferredResX = 1280;
        public static int preferredResY = 720;

        public static int fpreferredResX = 1920;
        public static int fpreferredResY = 1080;

        public static Color BaseColor = new Color(197, 250, 255);

        internal static Color transparentBlack = new Color(0, 0, 0, 0);

        public static float uiScale = 1;
        public static float lastMinimapScale = .003f;

		public static int dotScale1;
        public static int dotScale2;
        public static int dotScale3;
        public static int dotScale4;

        /// <summary>
        /// Wraps a getter and a setter lambda so that a static field can be read and written
        /// through a string key. Values travel boxed as object, so each setter's cast has to match
        /// the field's exact type, or the assignment throws InvalidCastException.
        /// </summary>
        public sealed class VariableReference
        {
            public Func<object> Get { get; private set; }   // getter
            public Action<object> Set { get; private set; } // setter

            public VariableReference(Func<object> getter, Action<object> setter)
            {
                Get = getter;
                Set = setter;
            }
        }

        public const int fallOutThreshold = 100;

        /// <summary>
        /// Writes config.ini through SaveRev2 first, then writes keybinds.ini as one record per
        /// keyBindings slot in index order, which is the order load reads them back in. After
        /// writing, linkBindings rebuilds the overlap lists.
        /// </summary>
        public static void save()
        {
            SaveRev2();

            string filename = Path.Combine(Directory.GetCurrentDirectory(), KeybindFileName);

            if (!File.Exists(filename))
            {
                configChanged = true;
            }

            if (configChanged)
            {
                // The old file is deleted because FileMode.CreateNew throws when the target
                // already exists.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                using (FileStream stream = new FileStream(filename, FileMode.CreateNew))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        for (int i = 0; i < keyBindings.Length; i++)
                        {
                            keyBindings[i].writeData(writer);
                        }

                        linkBindings();
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so each label registered in
        /// Init must be unique.
        /// </summary>
        public static void SaveVar(Dictionary<string, VariableReference> dic, string key, Func<object> getter, Action<object> setter)
        {
            dic.Add(key, new VariableReference(getter, setter));
        }

        /// <summary>
        /// Picks the parse from the runtime type of the field's current value, not from the text.
        /// An int field goes through Convert.ToInt32, a bool through Convert.ToBoolean (which
        /// accepts the True and False that SaveRev2 writes), a float through Convert.ToSingle, and
        /// a string takes the raw text. An unknown key throws KeyNotFoundException from the
        /// indexer, and unparsable text throws from the Convert call; LoadRev2 catches both. A
        /// field of any other type is left unchanged.
        /// </summary>
        public static void ChangeVar(Dictionary<string, VariableReference> dic, string key, string value)
        {
            var variable2 = dic[key];

            if (variable2.Get() is int)
            {
                var f = Convert.ToInt32(value);
                variable2.Set(f);
            }
            else if (variable2.Get() is bool)
            {
                var f = Convert.ToBoolean(value);
                variable2.Set(f);
            }
            else if (variable2.Get() is string)
            {
                variable2.Set(value);
            }
            else if (variable2.Get() is float)
            {
                var f = Convert.ToSingle(value);
                variable2.Set(f);
            }

            //enum
            if (variable2.Get() is Enum)
            {
                Type underlyingType = exportDictionary[key].Get().GetType();
                Type enumType = Enum.GetUnderlyingType(underlyingType);
                variable2.Set(Convert.ChangeType(value, enumType));
            }
        }

        /// <summary>
        /// Registers every setting that persists. The labels are the exact keys used in config.ini,
        /// and only the fields listed here are loaded from or saved to that file.
        /// </summary>
        public static void Init()
        {
            exportDictionary = new Dictionary<string, VariableReference>();

            SaveVar(exportDictionary, "FullRes Width",   () => fpreferredResX, v => fpreferredResX = (int)v);
            SaveVar(exportDictionary, "FullRes Height",  () => fpreferredResY, v => fpreferredResY = (int)v);
            SaveVar(exportDictionary, "Window Width",    () => preferredResX,  v => preferredResX  = (int)v);
            SaveVar(exportDictionary, "Window Height",   () => preferredResY,  v => preferredResY  = (int)v);
            // Enum fields appear in the file as their underlying number, not their member name.
            SaveVar(exportDictionary, "Window mode",     () => windowMode,     v => windowMode     = (WindowMode)v);
            SaveVar(exportDictionary, "Borderless",      () => borderless,     v => borderless     = (bool)v);
            SaveVar(exportDictionary, "GUI scale",       () => uiScale,        v => uiScale        = (float)v);
            SaveVar(exportDictionary, "Sound enabled",   () => sound,          v => sound          = (bool)v);
            SaveVar(exportDictionary, "Volume",          () => volume,         v => volume         = (float)v);
            SaveVar(exportDictionary, "Music Volume",    () => musicVolume,    v => musicVolume    = (float)v);
            SaveVar(exportDictionary, "Camera Lock",     () => lockViewCam,    v => lockViewCam    = (bool)v);
            // This value is saved and loaded, but load then overwrites minCameraDist based on
            // "Extra interior zoom".
            SaveVar(exportDictionary, "Min Camera distance",() => minCameraDist, v => minCameraDist   = (float)v);
            SaveVar(exportDictionary, "Extra interior zoom",() => extraInteriorZoom,v => extraInteriorZoom = (bool)v);
            SaveVar(exportDictionary, "HW Cursor",       () => hardwareCursor, v => hardwareCursor = (bool)v);
            SaveVar(exportDictionary, "Background Quality",   () => backdropQuality, v => backdropQuality = (BackdropRenderQuality)v);
            SaveVar(exportDictionary, "Lightshafts",     () => lightShafts,  v => lightShafts = (bool)v);
            SaveVar(exportDictionary, "Interior quality",() => interiorLight, v => interiorLight = (InteriorQuality)v);
            SaveVar(exportDictionary, "HDR Bloom",       () => bloom,          v => bloom = (bool)v);
            SaveVar(exportDictionary, "FXAA",            () => fxaa,           v => fxaa = (bool)v);
            SaveVar(exportDictionary, "Autosave",        () => autoSave,       v => autoSave = (bool)v);
            SaveVar(exportDictionary, "One Hand Travel", () => arrowDragging,  v => arrowDragging = (bool)v);
            SaveVar(exportDictionary, "Floaty numbers",  () => floatyNumbers,  v => floatyNumbers = (bool)v);
            SaveVar(exportDictionary, "Dock assist",     () => dockAssist,     v => dockAssist = (bool)v);
            SaveVar(exportDictionary, "Smart turning",   () => smartTurning,   v => smartTurning = (bool)v);
            SaveVar(exportDictionary, "Defaults",        () => placedDefaults, v => placedDefaults = (bool)v);
            SaveVar(exportDictionary, "Tutorial",        () => tutorial,       v => tutorial = (bool)v);
            SaveVar(exportDictionary, "Server address",  () => serverAddress,  v => serverAddress = (string)v);
            SaveVar(exportDictionary, "Server port",     () => serverPort,     v => serverPort = (int)v);
        }

        #region NEW SAVE/LOAD

        /// <summary>
        /// Reads config.ini in one pass and feeds each line to ChangeVar. The entry must already
        /// exist in exportDictionary, so Init has to run first.
        /// </summary>
        public static void LoadRev2()
        {
            string filename = Path.Combine(Directory.GetCurrentDirectory(), ConfigFileName);

            var txt = "";
            StreamReader reader = null;

            reader = new StreamReader(filename);
            txt = reader.ReadToEnd();

            reader.Close();

            bool flipState = false;
            string key = "";
            string value = "";

            // Splitting on CRLF, CR or LF makes files with any line ending parse the same way.
            foreach (var str in txt.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
            {
                flipState = false;
                // Each line is cut at its first colon. The characters before it form the key, and
                // everything after it, later colons included, forms the value; spaces on either
                // side are kept. For example, "Volume:0.7" gives key "Volume" and value "0.7",
                // while "Volume: 0.7" gives the value " 0.7".
                for (int chrIdx = 0; chrIdx < str.Length; chrIdx++)
                {
                    if (!flipState)
                    {
                        if (str[chrIdx] != ':')
                        {
                            key += str[chrIdx].ToString();
                        }
                        else
                        {
                            flipState = true;
                        }
                    }
                    else
                    {
                        value += str[chrIdx].ToString();
                    }
                }

                // A line with no colon, or with nothing on one side of it, is skipped. If
                // ChangeVar fails, every setting resets to its defaults and configChanged is set,
                // and then the loop continues. Lines after the bad one therefore still overwrite
                // those defaults, while values applied from earlier lines are lost.
                if (key != "" && value != "")
                {
                    try
                    {
                    ChangeVar(exportDictionary, key, value);
                    }
                    catch { 
                        setDefaults();
                    }
                }

                // Key and value build up one character at a time, so they must be cleared for each
                // line; without this, the next line's text would be appended to this line's text.
                key = "";
                value = "";
            }

           
        }

        /// <summary>
        /// Writes config.ini only when configChanged is set or the file is missing, replacing the
        /// whole file with one CRLF-terminated "label:value" line per registered setting.
        /// </summary>
        public static void SaveRev2()
        {
            // The sound flag is derived rather than stored independently: it becomes false only
            // when both volumes are exactly 0. For example, volume 0 with musicVolume 0.2 keeps
            // sound on.
            if (volume == 0 && musicVolume == 0)
                sound = false;
            else
                sound = true;

            string filename = Path.Combine(Directory.GetCurrentDirectory(), ConfigFileName);

            if (!File.Exists(filename))
            {
                configChanged = true;
            }

            if (configChanged)
            {

                using (StreamWriter stream = new StreamWriter(filename))
                {
                        foreach (var kv in exportDictionary)
                        {

                            stream.Write(kv.Key + ":");


                            // Floats are written with the current culture's ToString, and
                            // ChangeVar reads them back with Convert.ToSingle under the current
                            // culture.
                            if (exportDictionary[kv.Key].Get() is float)
                            {
                                stream.Write(exportDictionary[kv.Key].Get().ToString()+"\r\n");

                            }
                            else if (exportDictionary[kv.Key].Get() is bool)
                            {
                                stream.Write(exportDictionary[kv.Key].Get().ToString()+"\r\n");

                            }//datatype Enum
                            else if (exportDictionary[kv.Key].Get() is Enum)
                            {
                                // Enums are written as their underlying integer, which is the form
                                // the enum branch of ChangeVar parses.
                                Type underlyingType = exportDictionary[kv.Key].Get().GetType();
                                Type enumType = Enum.GetUnderlyingType(underlyingType);
                                object value = exportDictionary[kv.Key].Get();
                                stream.Write(Convert.ChangeType(value, enumType).ToString()+"\r\n");

                            }
                            else if (exportDictionary[kv.Key].Get() is int || exportDictionary[kv.Key].Get() is string)
                            {
                                stream.Write(exportDictionary[kv.Key].Get().ToString()+"\r\n");

                            }
                            else
                            {
                                // A field type with no branch gets this placeholder text. On load,
                                // ChangeVar matches none of its type cases for that field, so the
                                // field keeps its value.
                                stream.Write("Unknown data type"+"\r\n");
                            }

                        }
                    stream.Close();
                }
            }
        }


        #endregion

        /// <summary>
        /// Applies config.ini if it exists, or the defaults otherwise, and then pushes both volumes
        /// to SOUND.
        /// </summary>
        public static void load()
        {
            string filename = Path.Combine(Directory.GetCurrentDirectory(), ConfigFileName);
            if (File.Exists(filename))
            {
                LoadRev2();
            }
            else
            {
                setDefaults();
            }

            SOUND.setVolume(volume);
            SOUND.setMusicVolume(musicVolume);


            // This replaces whatever config.ini held for "Min Camera distance": 32 with extra
            // interior zoom on, and 980 with it off.
            if (extraInteriorZoom)
                minCameraDist = 32;
            else
                minCameraDist = 980;


            filename = Path.Combine(Directory.GetCurrentDirectory(), KeybindFileName);

            // The bindings are reset before the file is read, so any slot the file does not supply
            // keeps its default.
            setDefaultBinds();
            if (File.Exists(filename))
            {
                using (FileStream stream = new FileStream(filename, FileMode.Open))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        for (int i = 0; i < keyBindings.Length; i++)
                        {
                            // The first record that fails to read ends the whole method. Slots
                            // read before it keep the file's bindings, and that slot and every
                            // later one keep their defaults.
                            try
                            {
                                KeyBind k = new KeyBind(reader);

                                keyBindings[i] = k;
                            }
                            catch
                            {
                                return;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills every one of the 51 slots, 0 through 50. Several slots share an input: 5 and 10
        /// are left mouse, 9 and 11 are right mouse, 4 and 29 are F, 8 and 46 are E, and 16 and 50
        /// are LeftShift. Slot 14 is Keys.None, and slot 47 is the only default built from two
        /// inputs, extraButton1 with LeftShift.
        /// </summary>
        private static void setDefaultBinds()
        {
            keyBindings[0] = new KeyBind(Keys.W);
            keyBindings[1] = new KeyBind(Keys.A);
            keyBindings[2] = new KeyBind(Keys.D);
            keyBindings[3] = new KeyBind(Keys.S);
            keyBindings[4] = new KeyBind(Keys.F);
            keyBindings[5] = new KeyBind(MouseKeys.leftButton);//left mouse
            keyBindings[6] = new KeyBind(Keys.LeftAlt);

            keyBindings[7] = new KeyBind(MouseKeys.extraButton1);//ext1

            keyBindings[8] = new KeyBind(Keys.E);
            keyBindings[9] = new KeyBind(MouseKeys.rightButton);

            keyBindings[10] = new KeyBind(MouseKeys.leftButton);
            keyBindings[11] = new KeyBind(MouseKeys.rightButton);

            keyBindings[12] = new KeyBind(MouseKeys.scrollUp);
            keyBindings[13] = new KeyBind(MouseKeys.scrollDown);

            keyBindings[14] = new KeyBind(Keys.None);

            keyBindings[15] = new KeyBind(Keys.T);
            keyBindings[16] = new KeyBind(Keys.LeftShift);
            keyBindings[17] = new KeyBind(Keys.Z);
            keyBindings[18] = new KeyBind(Keys.X);
            keyBindings[19] = new KeyBind(Keys.C);
            keyBindings[20] = new KeyBind(Keys.M);

            keyBindings[21] = new KeyBind(Keys.PageDown);
            keyBindings[22] = new KeyBind(Keys.PageUp);
            keyBindings[23] = new KeyBind(Keys.NumPad9);
            keyBindings[24] = new KeyBind(Keys.D1);
            keyBindings[25] = new KeyBind(Keys.D2);
            keyBindings[26] = new KeyBind(Keys.D3);
            keyBindings[27] = new KeyBind(Keys.D4);
            keyBindings[28] = new KeyBind(Keys.D5);
            keyBindings[29] = new KeyBind(Keys.F);

            keyBindings[30] = new KeyBind(Keys.I);

            keyBindings[31] = new KeyBind(Keys.OemComma);
            keyBindings[32] = new KeyBind(Keys.OemPeriod);

            keyBindings[33] = new KeyBind(Keys.U);
            keyBindings[34] = new KeyBind(Keys.R);
            keyBindings[35] = new KeyBind(Keys.O);

            keyBindings[36] = new KeyBind(Keys.F1);
            keyBindings[37] = new KeyBind(Keys.F2);
            keyBindings[38] = new KeyBind(Keys.F3);
            keyBindings[39] = new KeyBind(Keys.F4);
            keyBindings[40] = new KeyBind(Keys.F5);
            keyBindings[41] = new KeyBind(Keys.F6);
            keyBindings[42] = new KeyBind(Keys.F7);
            keyBindings[43] = new KeyBind(Keys.F8);

            keyBindings[44] = new KeyBind(Keys.Tab);
            keyBindings[45] = new KeyBind(Keys.Q);
            keyBindings[46] = new KeyBind(Keys.E);
            keyBindings[47] = new KeyBind(MouseKeys.extraButton1, Keys.LeftShift);
            keyBindings[48] = new KeyBind(Keys.B);

            keyBindings[49] = new KeyBind(Keys.H);
            keyBindings[50] = new KeyBind(Keys.LeftShift);
        }

        /// <summary>
        /// Resets the persisted display, sound, camera and input settings and marks configChanged
        /// so the next save writes them. Fields not assigned here, such as fxaa, autoSave and
        /// smartTurning, keep their current values.
        /// </summary>
        private static void setDefaults()
        {
            configChanged = true;

            preferredResX = 1280; //windowed resolution
            preferredResY = 720;
            // The fullscreen size is taken from the current display mode, so
            // SCREEN_MANAGER.graphics must already have a device when this runs.
            fpreferredResX = SCREEN_MANAGER.graphics.GraphicsDevice.DisplayMode.Width;
            fpreferredResY = SCREEN_MANAGER.graphics.GraphicsDevice.DisplayMode.Height;
            borderless = true;
            windowMode = WindowMode.borderless;

            sound = true;
            volume = 0.7f;
            musicVolume = 0.2f;
            bloom = true;
            lockViewCam = true;
            // The master volume is applied to the sound engine right away, not only stored in the
            // field.
            ProjectFrankenstein.SoundEffect.MasterVolume = volume;

            lightShafts = false;

            placedDefaults = false;

            arrowDragging = true;

            backdropQuality = BackdropRenderQuality.ultra;

            interiorLight = InteriorQuality.high;

            minCameraDist = 980;

            uiScale = 1;

            dockAssist = true;

            setDefaultBinds();

            // Runs after setDefaultBinds so that the overlap lists point at the newly created
            // KeyBind objects.
            linkBindings();
        }

        /// <summary>
        /// For each binding without a modifier, collects the other bindings that use the same input
        /// and do have a modifier. Mouse bindings are compared only with other mouse bindings, by
        /// mouseKey; keyboard bindings compare only the bind field. Any binding that has a modifier
        /// ends up with pairOverlaps set to null.
        /// </summary>
        public static void linkBindings()
        {
            foreach (KeyBind kb in keyBindings)
            {
                kb.pairOverlaps = null;
                if (kb.modifier == Keys.None)
                {
                    kb.pairOverlaps = new List<KeyBind>();

                    // The inner loop also visits kb itself, but kb has no modifier, so it never
                    // lists itself.
                    foreach (KeyBind other in keyBindings)
                    {
                        if (kb.mouseBind)
                        {
                            if (other.mouseBind && other.mouseKey == kb.mouseKey && other.modifier != Keys.None)
                            {
                                kb.pairOverlaps.Add(other);
                            }
                        }
                        else
                        {
                            if (other.bind == kb.bind && other.modifier != Keys.None)
                            {
                                kb.pairOverlaps.Add(other);
                            }
                        }
                    }
                }
            }
        }

        public static void applyResolution()
        {
            applyResolution(true);
        }

        /// <summary>
        /// Switches between the borderless and windowed layouts. applyResolution always sets
        /// IsFullScreen to false, so this never enters exclusive fullscreen.
        /// </summary>
        public static void toggleFullScreen()
        {
            borderless = !borderless;
            applyResolution(true);
        }

        /// <summary>
        /// Any windowMode value outside the three named cases falls back to borderless, the same as
        /// the borderless case.
        /// </summary>
        public static void startingResolution()
        {
            switch (windowMode)
            {
                case WindowMode.fullscreen:
                    switchToFullScreen();
                    break;
                case WindowMode.borderless:
                    switchToBorderless();
                    break;
                case WindowMode.windowed:
                    switchToWindowed();
                    break;
                default:
                    switchToBorderless();
                    break;
            }
        }

        /// <summary>
        /// Unlike switchToBorderless, this pins the window to the top-left corner of the display
        /// instead of centring it.
        /// </summary>
        public static void switchToBorderlessFull()
        {
            var form = SCREEN_MANAGER.game.Window;

            SCREEN_MANAGER.graphics.IsFullScreen = false;
            // The back buffer uses the fullscreen preferences, and the window takes its size.
            resolutionApply(fpreferredResX, fpreferredResY);

            form.IsBorderless = true;
            form.Position = new Point(0, 0);
        }

        public static void switchToFullScreen()
        {
            // The window and back buffer both take the fullscreen preference, so the window
            // and buffer sizes stay matched.
            SCREEN_MANAGER.graphics.IsFullScreen = true;

            resolutionApply(fpreferredResX, fpreferredResY);
        }

        /// <summary>
        /// Centres the window on the display using the stored fullscreen preference. For example, a
        /// 2560×1440 display with a 1920×1080 preference puts the window at (320, 180). The border
        /// style and position are set after the back buffer is applied.
        /// </summary>
        public static void switchToBorderless()
        {
            var form = SCREEN_MANAGER.game.Window;

            SCREEN_MANAGER.graphics.IsFullScreen = false;
            resolutionApply(fpreferredResX, fpreferredResY);

            form.IsBorderless = true;
            form.Position = new Point(
                SCREEN_MANAGER.graphics.GraphicsDevice.DisplayMode.Width / 2 - fpreferredResX / 2,
                SCREEN_MANAGER.graphics.GraphicsDevice.DisplayMode.Height / 2 - fpreferredResY / 2);
        }

        /// <summary>
        /// Removes the border and centres the window before the windowed size is applied. For
        /// example, a 1920×1080 display with the 1280×720 default puts the window at (320, 180).
        /// </summary>
        public static void switchToWindowed()
        {
            var form = SCREEN_MANAGER.game.Window;

            SCREEN_MANAGER.graphics.IsFullScreen = false;
            form.IsBorderless = false;
            form.Position = new Point(
                SCREEN_MANAGER.graphics.GraphicsDevice.DisplayMode.Width / 2 - preferredResX / 2,
                SCREEN_MANAGER.graphics.GraphicsDevice.DisplayMode.Height / 2 - preferredResY / 2);

            resolutionApply(preferredResX, preferredResY);
        }

        /// <summary>
        /// Raises only its local copies to at least 1280×720. A request of 1024×600 applies
        /// 1280×720, while the stored preferences keep 1024×600. ApplyChanges commits the
        /// back-buffer size before SCREEN_MANAGER.resize runs.
        /// </summary>
        public static void resolutionApply(int width, int height)
        {
            width = Math.Max(width, 1280);
            height = Math.Max(height, 720);

            SCREEN_MANAGER.graphics.PreferredBackBufferWidth = width;
            SCREEN_MANAGER.graphics.PreferredBackBufferHeight = height;
            SCREEN_MANAGER.graphics.ApplyChanges();
            SCREEN_MANAGER.resize();
        }

        /// <summary>
        /// Any Rarity value outside the four listed cases gets the exotic colour.
        /// </summary>
        public static Color GetRarityColor(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Common:
                    return rarityCommon;
                case Rarity.Uncommon:
                    return rarityUncommon;
                case Rarity.Rare:
                    return rarityRare;
                case Rarity.Exotic:
                    return rarityExotic;
            }
            return rarityExotic;
        }

        /// <summary>
        /// Unlike resolutionApply, this writes the clamp back into the stored preferences, so the
        /// next save records the raised values. The back buffer, and the window with it, uses the
        /// fullscreen size when borderless and the windowed preference otherwise.
        /// </summary>
        public static void applyResolution(bool resizing)
        {
            // Both branches below place the window at the top-left corner; they differ only in
            // border style.
            SCREEN_MANAGER.graphics.IsFullScreen = false;
            var form = SCREEN_MANAGER.game.Window;

            if (borderless)
            {
                form.IsBorderless = true;
                form.Position = new Point(0, 0);
            }
            else
            {
                form.IsBorderless = false;
                form.Position = new Point(0, 0);
            }

            // For example, a stored width of 1024 becomes 1280 here and stays 1280 in the field.
            if (fpreferredResX < 1280)
            {
                fpreferredResX = 1280;
            }
            if (fpreferredResY < 720)
            {
                fpreferredResY = 720;
            }

            if (preferredResX < 1280)
            {
                preferredResX = 1280;
            }
            if (preferredResY < 720)
            {
                preferredResY = 720;
            }

            if (borderless)
            {
                SCREEN_MANAGER.graphics.PreferredBackBufferWidth = fpreferredResX;
                SCREEN_MANAGER.graphics.PreferredBackBufferHeight = fpreferredResY;
            }
            else
            {
                SCREEN_MANAGER.graphics.PreferredBackBufferWidth = preferredResX;
                SCREEN_MANAGER.graphics.PreferredBackBufferHeight = preferredResY;
            }
            SCREEN_MANAGER.graphics.ApplyChanges();

            // The resizing flag lets a caller skip SCREEN_MANAGER.resize; the parameterless
            // overload and toggleFullScreen both pass true.
            if (resizing)
                SCREEN_MANAGER.resize();
        }
    }
}
