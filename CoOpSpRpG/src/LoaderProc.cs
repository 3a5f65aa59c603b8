/*
 * Startup loading runs on a background thread and fills the static SCREEN_MANAGER fields that the
 * rest of the game reads. init starts threadProc, which calls threadProcVerbose with queues that
 * nobody reads; a caller that wants progress calls threadProcVerbose itself and polls the queues.
 * Each step runs through step, so an exception costs only the rest of that one step. loadArt fills
 * texture tables through loadTable and loadSets. loadEffects loads every shader before it looks up
 * the parameter and technique handles on those same objects, so the handle lookups need the
 * shaders already in place.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoOpSpRpG.Static;

namespace CoOpSpRpG
{
    /// <summary>
    /// The asset loader of the game's start. It runs, in order, the loading steps that Game1 does
    /// not: the art tables, the shaders and their bound parameters, then the data bags that
    /// depend on them, and the interface widgets. Each step is announced on the message queue; a
    /// step that throws is reported on the error queue and the next step still runs. When all have
    /// run SCREEN_MANAGER.loaded is set.
    /// Art tables are read from Content/&lt;table&gt;/&lt;index&gt;.xnb: each table is as long as its
    /// highest index present. The backdrop art sets are read from Content/&lt;table&gt;/&lt;set&gt;/&lt;index&gt;.xnb.
    /// </summary>
    public class LoaderProc
    {
        /// <summary>
        /// The loader thread started by init.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Starts the loading on its own thread, without reporting.
        /// </summary>
        public void init()
        {
            thread = new Thread(threadProc);
            // A background thread does not keep the process alive, so closing the game during
            // loading ends the loader with it.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The queues are created here and dropped, so progress and errors go unseen, but the
        /// steps, the loaded flag and the final message still happen.
        /// </summary>
        public void threadProc()
        {
            threadProcVerbose(new ConcurrentQueue<string>(), new ConcurrentQueue<string>());
        }

        /// <summary>
        /// ConcurrentQueue lets this thread enqueue while another thread dequeues to show progress.
        /// The order of steps is the order in which they are announced, and later steps read what
        /// earlier ones stored.
        /// </summary>
        public void threadProcVerbose(ConcurrentQueue<string> messages, ConcurrentQueue<string> errors)
        {
            step(messages, errors, "preparing logs", () => LOG.init());
            step(messages, errors, "loading language", () => LOCALIZATION.prepareDefaultLanguage());
            // The error queue is passed in so that single missing textures are reported one by one
            // and do not end the whole art step.
            step(messages, errors, "loading art", () => loadArt(errors));
            step(messages, errors, "loading shaders", () => loadEffects());
            step(messages, errors, "loading items", () => ITEMBAG.prepareItems());
            step(messages, errors, "loading turrets", () => TURRET_BAG.setupTurrets());
            step(messages, errors, "loading modules", () => TILEBAG.init());
            step(messages, errors, "loading bullets", () => BULLETBAG.loadBullets());
            // Hull unlocks are neither saved nor earned, so every start grants all three.
            step(messages, errors, "loading profiles", () => { PROGRESS.load(); for (int i = 0; i < 3; i++) PROGRESS.unlockShip(i); });
            step(messages, errors, "loading ships", () => SHIPBAG.loadShips(new List<Profile>()));
            step(messages, errors, "loading flotillas", () => SHIPBAG.loadShipFlotillas(messages));
            step(messages, errors, "loading monsters", () => MONSTERBAG.load());
            step(messages, errors, "loading ores", () => ORE_BAG.init());
            step(messages, errors, "loading skills", () => SKILLBAG.prepareSkills());
            step(messages, errors, "loading research", () => LOOTBAG.prepareLoot());
            step(messages, errors, "loading logs", () => LOGBAG.init());
            // The tutorials are handed to the resources widget, so the widgets come first.
            step(messages, errors, "loading widgets", () => SCREEN_MANAGER.initWidgets());
            step(messages, errors, "loading tutorials", () => TUTORIAL_BAG.Init(messages));
            step(messages, errors, "loading music", () => MUSIC.init());
            // This flag is set even when steps have failed, so it means that loading has finished,
            // not that it succeeded. Failures appear only on the error queue.
            SCREEN_MANAGER.loaded = true;
            messages.Enqueue("assets loaded");
        }

        /// <summary>
        /// The name is enqueued before the work runs, so the last message a reader sees names the
        /// step in progress. Any exception becomes "&lt;name&gt; failed: &lt;message&gt;", and the
        /// stack trace is lost. The caller then goes on, so later steps may run while the fields of
        /// the failed step are unset.
        /// </summary>
        private static void step(ConcurrentQueue<string> messages, ConcurrentQueue<string> errors, string name, Action work)
        {
            messages.Enqueue(name);
            try
            {
                work();
            }
            catch (Exception e)
            {
                errors.Enqueue(name + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// The tables are loaded through loadTable, which reports a bad slot and carries on. The
        /// LUTs and the single textures below call Content.Load directly, so if one of them is
        /// missing, the exception leaves loadArt. Everything after it stays unset, and step reports
        /// the whole step as "loading art failed".
        /// </summary>
        private static void loadArt(ConcurrentQueue<string> errors)
        {
            SCREEN_MANAGER.GameArt = loadTable("GameArt", errors);
            SCREEN_MANAGER.TileArt = loadTable("TileArt", errors);
            SCREEN_MANAGER.TextureTiles = loadTable("TextureTiles", errors);
            SCREEN_MANAGER.AnimSheets = loadTable("AnimSheets", errors);
            SCREEN_MANAGER.ScaleBoxes = loadTable("ScaleBoxes", errors);
            SCREEN_MANAGER.crewCorpses = loadTable("crewCorpses", errors);
            SCREEN_MANAGER.CloudAssets = loadTable("CloudAssets", errors);
            SCREEN_MANAGER.ShipTops = loadTable("ShipTops", errors);
            SCREEN_MANAGER.ShipBots = loadTable("ShipBots", errors);
            SCREEN_MANAGER.ShipNorms = loadTable("ShipNorms", errors);
            SCREEN_MANAGER.ShipEmits = loadTable("ShipEmits", errors);
            SCREEN_MANAGER.ShipSpecs = loadTable("ShipSpecs", errors);
            SCREEN_MANAGER.TurretDifs = loadTable("TurretDifs", errors);
            SCREEN_MANAGER.TurretSpecs = loadTable("TurretSpecs", errors);
            SCREEN_MANAGER.TurretBumps = loadTable("TurretBumps", errors);
            SCREEN_MANAGER.TurretEmits = loadTable("TurretEmits", errors);

            // Ship icons are drawn whole, about their centre.
            SCREEN_MANAGER.ShipIcons = loadTable("ShipIcons", errors);
            // The arrays match ShipIcons in length, so index i describes icon i. Empty slots keep
            // a zero Rectangle and Vector2.Zero.
            SCREEN_MANAGER.ShipIconRec = new Rectangle[SCREEN_MANAGER.ShipIcons.Length];
            SCREEN_MANAGER.ShipIconOrigins = new Vector2[SCREEN_MANAGER.ShipIcons.Length];
            for (int i = 0; i < SCREEN_MANAGER.ShipIcons.Length; i++)
            {
                Texture2D icon = SCREEN_MANAGER.ShipIcons[i];
                if (icon != null)
                {
                    SCREEN_MANAGER.ShipIconRec[i] = icon.Bounds;
                    // Integer division rounds down. For example, a 65×33 icon gets the origin (32,
                    // 16).
                    SCREEN_MANAGER.ShipIconOrigins[i] = new Vector2(icon.Width / 2, icon.Height / 2);
                }
            }

            SCREEN_MANAGER.BackdropArt = loadSets("BackdropArt", errors);
            SCREEN_MANAGER.BackdropBump = loadSets("BackdropBump", errors);
            SCREEN_MANAGER.BackdropSpec = loadSets("BackdropSpec", errors);
            SCREEN_MANAGER.BackdropEmit = loadSets("BackdropEmit", errors);
            // Both dictionaries start empty, and nothing in this loader adds to them.
            SCREEN_MANAGER.BackdropCollisions = new Dictionary<ushort, bool[][]>();
            SCREEN_MANAGER.BackdropRadius = new Dictionary<ushort, float[]>();

            // The colour grading tables the screens pick by index, from Content/LUTs/<index>.
            SCREEN_MANAGER.LUTs = new Texture3D[6];
            for (int i = 0; i < SCREEN_MANAGER.LUTs.Length; i++)
                SCREEN_MANAGER.LUTs[i] = SCREEN_MANAGER.Content.Load<Texture3D>("LUTs/" + i.ToString());

            SCREEN_MANAGER.damageTexture = texture("DamageTexture");
            SCREEN_MANAGER.BayersMask = texture("BayersMask");
            SCREEN_MANAGER.permTexture2d = texture("PermTexture");
            SCREEN_MANAGER.spellTipArt = texture("SpellTipArt");
            SCREEN_MANAGER.effectBuffArt = texture("EffectBuffArt");
            SCREEN_MANAGER.effectDebuffArt = texture("EffectDebuffArt");
            SCREEN_MANAGER.ring = texture("Ring");
            // The ring is loaded on the line before; its centre is found the same way as the icon
            // origins.
            SCREEN_MANAGER.ringOrigin = new Vector2(SCREEN_MANAGER.ring.Width / 2, SCREEN_MANAGER.ring.Height / 2);
        }

        private static Texture2D texture(string name)
        {
            return SCREEN_MANAGER.Content.Load<Texture2D>(name);
        }

        /// <summary>
        /// Loads every Content/folder/N asset into slot N. Slots without an asset stay null; a missing
        /// folder or a slot whose asset fails to load is reported.
        /// </summary>
        private static Texture2D[] loadTable(string folder, ConcurrentQueue<string> errors)
        {
            // The folder is checked on disk under the content root. Content.Load, by contrast,
            // takes a path relative to that root with no extension.
            string path = Path.Combine(SCREEN_MANAGER.Content.RootDirectory, folder);
            if (!Directory.Exists(path))
            {
                // A missing folder yields an empty array, not null, so loops over Length, such as
                // the ship icon loop, still run safely.
                errors.Enqueue(folder + " missing");
                return new Texture2D[0];
            }
            List<int> indices = new List<int>();
            int length = 0;
            // Only .xnb files count. Names that are not whole numbers, or that are negative, are
            // skipped. For example, the files 0, 2 and 7 give a length of 8, with slots 1 and 3 to
            // 6 left null.
            foreach (string file in Directory.GetFiles(path, "*.xnb"))
            {
                int index;
                // The file name is parsed, and the asset is then requested by the number's plain
                // text. So 007.xnb is requested as "folder/7", and 7.xnb with 07.xnb both load
                // slot 7.
                if (int.TryParse(Path.GetFileNameWithoutExtension(file), out index) && index >= 0)
                {
                    indices.Add(index);
                    length = Math.Max(length, index + 1);
                }
            }
            Texture2D[] table = new Texture2D[length];
            foreach (int index in indices)
            {
                // Each slot has its own try, so one bad asset leaves a null and is reported, and
                // the rest of the table still loads.
                try
                {
                    // Content.Load takes '/'-joined names relative to the content root, which is
                    // how nested set folders such as "BackdropArt/3" reach loadTable.
                    table[index] = SCREEN_MANAGER.Content.Load<Texture2D>(folder + "/" + index.ToString());
                }
                catch (Exception e)
                {
                    errors.Enqueue(folder + " " + index.ToString() + " failed: " + e.Message);
                }
            }
            return table;
        }

        /// <summary>
        /// Loads each Content/folder/K subfolder, K a set number, as the table of set K.
        /// </summary>
        private static Dictionary<ushort, Texture2D[]> loadSets(string folder, ConcurrentQueue<string> errors)
        {
            Dictionary<ushort, Texture2D[]> sets = new Dictionary<ushort, Texture2D[]>();
            string path = Path.Combine(SCREEN_MANAGER.Content.RootDirectory, folder);
            if (!Directory.Exists(path))
            {
                errors.Enqueue(folder + " missing");
                return sets;
            }
            foreach (string dir in Directory.GetDirectories(path))
            {
                ushort key;
                if (ushort.TryParse(Path.GetFileName(dir), out key))
                    sets[key] = loadTable(folder + "/" + key.ToString(), errors);
            }
            return sets;
        }

        private static Effect effect(string name)
        {
            return SCREEN_MANAGER.Content.Load<Effect>(name);
        }

        /// <summary>
        /// Loads the shaders the screens draw with, and binds the parameters that SCREEN_MANAGER
        /// keeps for them.
        /// </summary>
        private static void loadEffects()
        {
            SCREEN_MANAGER.transparentEffect = effect("TransparentEffect");
            SCREEN_MANAGER.UVlut = effect("UVlut");
            SCREEN_MANAGER.arcShader = effect("ArcShader");
            SCREEN_MANAGER.depthTest = effect("DepthTest");
            SCREEN_MANAGER.baseMat = effect("BaseMat");
            SCREEN_MANAGER.lights = effect("Lights");
            SCREEN_MANAGER.combine = effect("Combine");
            SCREEN_MANAGER.spriteBasic = effect("SpriteBasic");
            SCREEN_MANAGER.shields = effect("Shields");
            SCREEN_MANAGER.reflections = effect("Reflections");
            SCREEN_MANAGER.asteroidShader = effect("AsteroidShader");
            SCREEN_MANAGER.primitivesEffect = effect("PrimitivesEffect");
            SCREEN_MANAGER.mapEffects = effect("MapEffects");
            SCREEN_MANAGER.cellularNoise = effect("CellularNoise");
            SCREEN_MANAGER.unsharpFilter = effect("UnsharpFilter");
            SCREEN_MANAGER.cavePrepass = effect("CavePrepass");
            SCREEN_MANAGER.linearGauss = effect("LinearGauss");
            SCREEN_MANAGER.caveFilter = effect("CaveFilter");
            SCREEN_MANAGER.minimapEffect = effect("MinimapEffect");
            SCREEN_MANAGER.environmentEffect = effect("EnvironmentEffect");
            SCREEN_MANAGER.colorGrading = effect("ColorGrading");
            SCREEN_MANAGER.nonLinearGauge = effect("NonLinearGauge");
            SCREEN_MANAGER.mapnoise = effect("Mapnoise");

            // One collection variable is reused for each shader in turn. Each handle is looked up
            // once by name and kept on SCREEN_MANAGER, and a value set through it changes this
            // shader's parameter.
            EffectParameterCollection p = SCREEN_MANAGER.baseMat.Parameters;
            SCREEN_MANAGER.baseView = p["View"];
            SCREEN_MANAGER.baseProject = p["Projection"];
            SCREEN_MANAGER.baseTime = p["Time"];
            SCREEN_MANAGER.baseOrder = p["Order"];
            SCREEN_MANAGER.baseRotation = p["Rotation"];
            SCREEN_MANAGER.baseSize = p["Size"];
            SCREEN_MANAGER.baseBot = p["BotTexture"];
            SCREEN_MANAGER.baseNorm = p["NormalTexture"];
            SCREEN_MANAGER.baseEmit = p["EmissTexture"];
            SCREEN_MANAGER.baseSpec = p["SpecTexture"];
            SCREEN_MANAGER.cloakValue = p["CloakValue"];

            // Only the texture and value of the gauge shader are kept.
            p = SCREEN_MANAGER.nonLinearGauge.Parameters;
            SCREEN_MANAGER.gaugeTexture = p["GaugeTexture"];
            SCREEN_MANAGER.gaugeValue = p["GaugeValue"];

            p = SCREEN_MANAGER.lights.Parameters;
            // The lights shader has its own View and Projection handles, separate from those of
            // baseMat. Each shader's camera is set through its own pair.
            SCREEN_MANAGER.lightView = p["View"];
            SCREEN_MANAGER.lightProject = p["Projection"];
            SCREEN_MANAGER.lightDomIntense = p["DomIntensity"];
            SCREEN_MANAGER.lightDomColor = p["DomColor"];
            SCREEN_MANAGER.lightDomDir = p["DomDirection"];
            SCREEN_MANAGER.lightAmbColor = p["AmbColor"];
            SCREEN_MANAGER.lightColor = p["LightColor"];
            SCREEN_MANAGER.lightIntense = p["LightIntensity"];
            SCREEN_MANAGER.lightDecay = p["LightDecay"];
            SCREEN_MANAGER.lightPos = p["LightPosition"];

            p = SCREEN_MANAGER.depthTest.Parameters;
            SCREEN_MANAGER.depthView = p["View"];
            SCREEN_MANAGER.depthProject = p["Projection"];
            SCREEN_MANAGER.depthOrder = p["Order"];

            // The same names BloomPostProcess binds on its own copy of this shader.
            p = SCREEN_MANAGER.linearGauss.Parameters;
            SCREEN_MANAGER.gaussWeights = p["weight"];
            SCREEN_MANAGER.gaussOffsets = p["offset"];
            SCREEN_MANAGER.gaussSampleCount = p["sampleCount"];
            SCREEN_MANAGER.gaussWeightsB = p["weightB"];
            SCREEN_MANAGER.gaussOffsetsB = p["offsetB"];
            SCREEN_MANAGER.gaussSampleCountB = p["sampleCountB"];
            SCREEN_MANAGER.gaussViewport = p["viewport"];

            // Tex2 to Tex12 are bound one by one, and UvTex stands where a Tex1 would be.
            p = SCREEN_MANAGER.UVlut.Parameters;
            SCREEN_MANAGER.uvlutTargetWidth = p["TargetWidth"];
            SCREEN_MANAGER.uvlutTargetHeight = p["TargetHeight"];
            SCREEN_MANAGER.uvlutTime = p["Time"];
            SCREEN_MANAGER.uvlutSheetID1 = p["SheetID1"];
            SCREEN_MANAGER.uvlutSheetID2 = p["SheetID2"];
            SCREEN_MANAGER.uvlutArmor1ID = p["Armor1ID"];
            SCREEN_MANAGER.uvlutArmor2ID = p["Armor2ID"];
            SCREEN_MANAGER.uvlutState = p["State"];
            SCREEN_MANAGER.uvlutUvTex = p["UvTex"];
            SCREEN_MANAGER.uvlutTex2 = p["Tex2"];
            SCREEN_MANAGER.uvlutTex3 = p["Tex3"];
            SCREEN_MANAGER.uvlutTex4 = p["Tex4"];
            SCREEN_MANAGER.uvlutTex5 = p["Tex5"];
            SCREEN_MANAGER.uvlutTex6 = p["Tex6"];
            SCREEN_MANAGER.uvlutTex7 = p["Tex7"];
            SCREEN_MANAGER.uvlutTex8 = p["Tex8"];
            SCREEN_MANAGER.uvlutTex9 = p["Tex9"];
            SCREEN_MANAGER.uvlutTex10 = p["Tex10"];
            SCREEN_MANAGER.uvlutTex11 = p["Tex11"];
            SCREEN_MANAGER.uvlutTex12 = p["Tex12"];

            // The sprite shader has a second camera pair for the minimap, beside the ordinary View
            // and Projection.
            p = SCREEN_MANAGER.spriteBasic.Parameters;
            SCREEN_MANAGER.spriteBasicView = p["View"];
            SCREEN_MANAGER.spriteBasicProjection = p["Projection"];
            SCREEN_MANAGER.spriteBasicViewMinimap = p["ViewMinimap"];
            SCREEN_MANAGER.spriteBasicProjectionMinimap = p["ProjectionMinimap"];
            SCREEN_MANAGER.spriteBasicOffset = p["Offset"];
            SCREEN_MANAGER.spriteBasicBeamNoiseLength = p["BeamNoiseLength"];
            SCREEN_MANAGER.spriteBasicBeamNoiseScale = p["BeamNoiseScale"];
            SCREEN_MANAGER.spriteBasicBeamNoiseSpeed = p["BeamNoiseSpeed"];
            SCREEN_MANAGER.spriteBasicBeamCoreClamp = p["BeamCoreClamp"];
            SCREEN_MANAGER.spriteBasicBeamCoreInt = p["BeamCoreInt"];
            SCREEN_MANAGER.spriteBasicBeamType = p["BeamType"];
            SCREEN_MANAGER.spriteBasicBeamLength = p["BeamLength"];
            SCREEN_MANAGER.spriteBasicBeamMaxLength = p["BeamMaxLength"];
            SCREEN_MANAGER.spriteBasicRotation = p["Rotation"];
            SCREEN_MANAGER.spriteBasicViewportscale = p["ViewportScale"];
            SCREEN_MANAGER.spriteBasicIntensity = p["Intensity"];
            SCREEN_MANAGER.spriteBasicViewport = p["viewport"];
            SCREEN_MANAGER.spriteBasicVelocity = p["Velocity"];

            p = SCREEN_MANAGER.environmentEffect.Parameters;
            SCREEN_MANAGER.environmentEffect_view = p["View"];
            SCREEN_MANAGER.environmentEffect_projection = p["Projection"];
            SCREEN_MANAGER.environmentEffect_viewport = p["viewport"];

            p = SCREEN_MANAGER.arcShader.Parameters;
            SCREEN_MANAGER.arcView = p["View"];
            SCREEN_MANAGER.arcProject = p["Projection"];
            SCREEN_MANAGER.arcCameraScale = p["CameraScale"];

            p = SCREEN_MANAGER.mapEffects.Parameters;
            SCREEN_MANAGER.mapEffectViewport = p["viewport"];
            SCREEN_MANAGER.mapEffectView = p["View"];
            SCREEN_MANAGER.mapEffectProjection = p["Projection"];
            SCREEN_MANAGER.mapEffectUnproject = p["Unproject"];
            SCREEN_MANAGER.mapEffectCameraPos = p["CameraPos"];
            // Techniques are bound last, from the same shader objects as the parameters above.
            bindTechniques();
        }

        /// <summary>
        /// The techniques that the screens select through SCREEN_MANAGER, each under its field's name
        /// less the shader's prefix.
        /// </summary>
        private static void bindTechniques()
        {
            // Each technique is looked up by name from the shader that owns it. A screen that
            // selects a field here uses that shader's technique.
            EffectTechniqueCollection t = SCREEN_MANAGER.spriteBasic.Techniques;
            SCREEN_MANAGER.spriteBasicPixel = t["Pixel"];
            SCREEN_MANAGER.spriteBasicPixelNO = t["PixelNO"];
            SCREEN_MANAGER.spriteBasicGradient = t["Gradient"];
            SCREEN_MANAGER.spriteBasicSensor = t["Sensor"];
            SCREEN_MANAGER.spriteBasicMinimap = t["Minimap"];
            SCREEN_MANAGER.spriteBasicMaskedBar = t["MaskedBar"];
            SCREEN_MANAGER.spriteBasicMap = t["Map"];
            SCREEN_MANAGER.spriteBasicPoint = t["Point"];
            SCREEN_MANAGER.spriteBasicLineWorld = t["LineWorld"];
            SCREEN_MANAGER.spriteBasicBeam = t["Beam"];
            SCREEN_MANAGER.spriteBasicScreen = t["Screen"];
            SCREEN_MANAGER.spriteBasicScreenMasked = t["ScreenMasked"];

            // The shield, rock and normal passes are techniques of the linearGauss shader, not
            // shaders of their own.
            t = SCREEN_MANAGER.linearGauss.Techniques;
            SCREEN_MANAGER.gaussHorizontalPass = t["Horizontal"];
            SCREEN_MANAGER.gaussVerticalPass = t["Vertical"];
            SCREEN_MANAGER.gaussHorizontal4cPass = t["Horizontal4c"];
            SCREEN_MANAGER.gaussVertical4cPass = t["Vertical4c"];
            SCREEN_MANAGER.prepassShields = t["PrepassShields"];
            SCREEN_MANAGER.prepassRocks = t["PrepassRocks"];
            SCREEN_MANAGER.normalPass = t["NormalPass"];

            // The interior, design, damage, minimap and cave techniques all come from the one
            // UVlut shader, so they share the UVlut parameter handles bound above.
            t = SCREEN_MANAGER.UVlut.Techniques;
            SCREEN_MANAGER.uvLUTMapInterior = t["MapInterior"];
            SCREEN_MANAGER.uvLUTMapDesign = t["MapDesign"];
            SCREEN_MANAGER.uvLUTApplyDamage = t["ApplyDamage"];
            SCREEN_MANAGER.uvLUTMapUnderlay = t["MapUnderlay"];
            SCREEN_MANAGER.uvLUTMapUnderlayDesign = t["MapUnderlayDesign"];
            SCREEN_MANAGER.uvLUTCombineDesign = t["CombineDesign"];
            SCREEN_MANAGER.uvLUTCombineInterior = t["CombineInterior"];
            SCREEN_MANAGER.uvLUTCombineStationInterior = t["CombineStationInterior"];
            SCREEN_MANAGER.uvLUTminimap = t["Minimap"];
            SCREEN_MANAGER.uvLUTCaves = t["Caves"];

            // The sector, grid and star techniques of mapEffects share the viewport, camera and
            // unproject handles bound in loadEffects.
            t = SCREEN_MANAGER.mapEffects.Techniques;
            SCREEN_MANAGER.mapEffectSectors = t["Sectors"];
            SCREEN_MANAGER.mapEffectGrid = t["Grid"];
            SCREEN_MANAGER.mapEffectStars = t["Stars"];
        }
    }
}
