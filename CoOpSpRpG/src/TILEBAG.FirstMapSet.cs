/*
 * Builds the ship-module catalogue from sprite data. Most blocks set a colour key, let buildMod
 * pull that key's ModTile array out of modsData, build a module subclass on those tiles, configure
 * it and pass it to addModule. The module is registered either alone or, with a base colour and a
 * trailing number, as one piece of a set. Locals are shared across blocks: cellData, celld2,
 * cellData3 and droneCell hold keys, while dg, cont and descript keep values that later blocks
 * still read. Moving or deleting a block can therefore change the prices and tooltips of the
 * blocks after it.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public static partial class TILEBAG
    {
        /// <summary>
        /// Registers the module catalogue from sprite data, one entry per key colour. Each block
        /// follows the same order: set the colour, call buildMod with it, build the module from
        /// those tiles, set its fields, then register it with addModule. The colour has to be set
        /// before buildMod runs, because buildMod reads the tiles for whatever colour cellData
        /// holds at that moment.
        /// </summary>
        public static void loadTilesImproved(Color[][][] modsData)
        {
            // Color is a struct, so cellData is copied by value wherever it is passed or assigned.
            // That is why the later blocks can change one channel in place and still leave the
            // keys they already registered unchanged.
            Color cellData = new Color(162, 184, 255);
            // tileData is the footprint of this module. Its Length is the tile count that the
            // thrust, cost and integrity formulas further down multiply by, so a sprite with more
            // tiles gives a stronger or dearer module without any other change here.
            ModTile[] tileData = buildMod(cellData, modsData);

            // Each module is constructed on the tiles first and configured afterwards. Every field
            // below is written before addModule, so the object it receives is already complete.
            // Assigning a field after addModule would change that same object only if addModule
            // keeps the reference.
            Engine eng = new Engine(tileData);
            eng.externalReq = 1;
            eng.capacity = 8;
            eng.rate = 4;
            eng.offset = new Vector2(1, 8);
            // The thrust comes from the tile count. For example, with 6 tiles the value is 6 *
            // engineOutputRatio * 1000.
            eng.outputCapacity = tileData.Length * engineOutputRatio * 1000;
            eng.useCost = 1.5f;
            // The thrust figure is turned into text at this point. The tooltip matches
            // outputCapacity only because the tile-count assignment above runs first. Moving this
            // line up would bake whatever value the constructor left in place into the text.
            eng.toolTip = "Small engine for cheaters...you suck cheater" +
                        "\nThrust: " + eng.outputCapacity;
            eng.cost = 150;
            eng.size = 0;
            // Every Tier 1 block in this method uses techLevel 255. The Tier 2 and later blocks
            // use 2, 3 or, for some shield pieces, 25. Blocks such as the structures, ores,
            // laboratories and mag rail stations set none and keep whatever their constructor
            // gives.
            eng.techLevel = 255;
            // The two-argument addModule registers a module under a single key, with no second
            // colour and no trailing number. The multi-piece sets further down use the longer
            // overloads, which pass a base colour and, for each follow-up piece, a number.
            addModule(cellData, eng);

            // Every deprecate call in this method comes after the addModule for the same colour.
            // The module is still registered and can be looked up under its key, and deprecate
            // then marks that key.
            deprecate(cellData);

            // This key differs from the first engine's key only in R, 164 instead of 162, with G
            // and B unchanged. Each engine therefore asks buildMod for the tiles of a different
            // colour.
            cellData = new Color(164, 184, 255);
            // tileData now points at a new array. The first engine was constructed with the
            // previous array, and this reassignment does not touch that earlier reference.
            tileData = buildMod(cellData, modsData);
            eng = new Engine(tileData);
            eng.externalReq = 1;
            eng.capacity = 8;
            eng.rate = 4;
            eng.offset = new Vector2(1, 8);
            eng.outputCapacity = 2900;
            // This assignment overwrites the 2900 on the line above. The tooltip text is built
            // after this line, so it shows the value computed from the tile count.
            eng.outputCapacity = tileData.Length * engineOutputRatio * 0.7f;
            // The improved engine pays 1.8 per use against 1.5 for the first one. Its externalReq,
            // capacity, rate and offset stay the same, and its price rises from 150 to 450.
            eng.useCost = 1.8f;
            eng.toolTip = "Improved Small engine" +
                        "\nThrust: " + eng.outputCapacity;
            // cost, size and techLevel are written after the tooltip because the tooltip text does
            // not read them. Only outputCapacity has to come before the toolTip line.
            eng.cost = 450;
            eng.size = 0;
            eng.techLevel = 255;
            addModule(cellData, eng);

            deprecate(cellData);

            #region Tier 1 Thrusters
            // Setting R, G and B one at a time changes every channel of the struct, so nothing is
            // carried over from the previous colour.
            cellData.R = 107; cellData.G = 68; cellData.B = 255;
            // The thruster key (107, 68, 255) keeps B = 255 from the engines but changes R and G.
            // Because all three channels are set before this call, buildMod reads the thruster's
            // own tiles.
            tileData = buildMod(cellData, modsData);
            Thruster thr = new Thruster(tileData);
            // artIndex is set on this thruster only. No other module in this method writes it, and
            // the other blocks use animIndex where they set an animation number.
            thr.artIndex = 29;

            thr.externalReq = 2;
            thr.capacity = 12;
            thr.rate = 6;
            thr.offset = new Vector2(1, 3);
            // The jets are positions beside the sprite. Up and down share X = 1, at Y = 0 and Y =
            // 6. Left and right share Y = 3, the same row as offset.Y, at X = -2 and X = 4.
            thr.upJet = new Vector2(1, 0);
            thr.downJet = new Vector2(1, 6);
            thr.leftJet = new Vector2(-2, 3);
            thr.rightJet = new Vector2(4, 3);
            // All four direction flags are set true, one for each jet position written just above.
            // Clearing a flag leaves its jet position in place but switches that direction off.
            thr.up = true;
            thr.right = true;
            thr.left = true;
            thr.down = true;
            // Unlike the engines, the thruster's outputCapacity is a fixed 1500 and does not scale
            // with the tile count. The tooltip text built below shows no number at all.
            thr.outputCapacity = 1500;
            thr.toolTip = "Advanced Thruster" +
                "\nIncreases the ship's maneuverability." +
                "\nMore effective further from center of mass";
            // useCost 2.8 is higher than both engines' 1.5 and 1.8. externalReq is 2 here against
            // 1 for the engines and launch tubes.
            thr.useCost = 2.8f;
            thr.cost = 480;
            thr.techLevel = 255;
            addModule(cellData, thr);
            deprecate(cellData);

            #endregion

            #region Tier 1 Weapons
            // The Tier 1 weapon keys share G = 127 and are split by B: 69 for launchers, loaders
            // and the missile factory, 70 for this mount, and 71 for beam emitters and
            // controllers.
            cellData = new Color(4, 127, 70);
            tileData = buildMod(cellData, modsData);
            PoweredTurretMount mnt = new PoweredTurretMount(tileData);
            // An empty track array gives this mount no track locators. The tooltip describes it as
            // firing in one direction only.
            mnt.track = new TurretTrackLocator[0];
            mnt.cost = 200;
            // The pivot is (0, 2) while offset is (1, 3), so the pivot lies one unit lower than
            // the offset point on each axis.
            mnt.pivotX = 0;
            mnt.pivotY = 2;
            mnt.offset = new Vector2(1, 3);
            mnt.rate = 4;
            // gooUse is set on this mount only. The Tier 2 energy mounts further down set usesAmmo
            // to false instead, and none of them writes gooUse.
            mnt.gooUse = 0.1f;
            mnt.toolTip = "Tiny Gun Mount" +
                "\nCan only fire in 1 direction" +
                "\nbut charges much faster than turret mounts";
            // mountType t_b appears only here. The energy mounts below use s_e, m_e and l_e.
            mnt.mountType = MountType.t_b;
            mnt.techLevel = 255;
            addModule(cellData, mnt);
            deprecate(cellData);

            // Beam Emitters
            cellData = new Color(2, 127, 71);
            // The eight emitter blocks below share G=127 and B=71 and differ only in R. Each one
            // sets arcType to the same number as its R value, so the colour key and the arc type
            // stay paired.
            tileData = buildMod(cellData, modsData);
            BeamEmitter beam = new BeamEmitter(tileData);
            beam.arcType = 2;
            // All eight emitters share capacity 10, rate 0.2, cost 300 and techLevel 255. Only
            // arcType, offset and the tooltip change between them, so a balance change has to be
            // made in all eight blocks.
            beam.capacity = 10;
            beam.toolTip = "this is a beam emitter which needs a new tooltip";
            beam.rate = 0.2f;
            beam.cost = 300;
            // The emitter offsets fall into three groups by arcType: 2 at (2.5, 2.5); 5 and 1 at
            // (2.5, 5.5); 3 and 7 at (5.5, 2.5); and 4, 0 and 6 at (6.5, 2.5).
            beam.offset = new Vector2(2.5f, 2.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(5, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 5;
            beam.capacity = 10;
            beam.toolTip = "right emitter";
            beam.rate = 0.2f;
            beam.cost = 300;
            // The right emitter (arcType 5) and the left emitter (arcType 1) use the same offset,
            // (2.5, 5.5), even though their arc types differ.
            beam.offset = new Vector2(2.5f, 5.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(1, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 1;
            beam.capacity = 10;
            beam.toolTip = "left emitter";
            beam.rate = 0.2f;
            beam.cost = 300;
            beam.offset = new Vector2(2.5f, 5.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(3, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 3;
            beam.capacity = 10;
            beam.toolTip = "forward emitter";
            beam.rate = 0.2f;
            beam.cost = 300;
            beam.offset = new Vector2(5.5f, 2.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(7, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 7;
            beam.capacity = 10;
            beam.toolTip = "reverse emitter";
            beam.rate = 0.2f;
            beam.cost = 300;
            // The forward emitter (arcType 3) and the reverse emitter (arcType 7) also share one
            // offset, (5.5, 2.5), in the same way as the left and right pair.
            beam.offset = new Vector2(5.5f, 2.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(4, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 4;
            beam.capacity = 10;
            beam.toolTip = "this is a beam emitter which needs a new tooltip";
            beam.rate = 0.2f;
            beam.cost = 300;
            beam.offset = new Vector2(6.5f, 2.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(0, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 0;
            beam.capacity = 10;
            beam.toolTip = "this is a beam emitter which needs a new tooltip";
            beam.rate = 0.2f;
            beam.cost = 300;
            beam.offset = new Vector2(6.5f, 2.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            cellData = new Color(6, 127, 71);
            tileData = buildMod(cellData, modsData);
            beam = new BeamEmitter(tileData);
            beam.arcType = 6;
            beam.capacity = 10;
            beam.toolTip = "this is a beam emitter which needs a new tooltip";
            beam.rate = 0.2f;
            beam.cost = 300;
            beam.offset = new Vector2(6.5f, 2.5f);
            beam.techLevel = 255;
            addModule(cellData, beam);
            deprecate(cellData);

            // Beam controllers keep the emitters' G = 127 and B = 71 but use R from 32 to 35. This
            // stays clear of the emitter range 0 to 7, so a controller key never equals an emitter
            // key.
            cellData = new Color(32, 127, 71);
            tileData = buildMod(cellData, modsData);
            BeamController cont = new BeamController(tileData);
            // fireType is laser for R = 32, 34 and 35 and cyan_beam for R = 33. Three of the four
            // controllers therefore share one beam type and differ only in cost, tooltip and
            // stats.
            cont.fireType = FireType.laser;
            cont.toolTip = "medium yellow beam controller";
            // The controller prices are 2050, 1050, 4050 and 12050 for R = 32 to 35. Each detailed
            // tooltip copies its own controller's price.
            cont.cost = 2050;
            // The descript variable is reused by every later block. Each module that shows a
            // detailed tooltip first gets a fresh ToolTip, so two modules never share one tip
            // object.
            ToolTip descript;
            descript = new ToolTip();
            descript.tip = "Yellow Beam Controller";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.botLeftText = "Placeholder";
            // The cost text is copied from cont.cost at this point. If the cost changes after this
            // line, the tooltip will still show the old value.
            descript.cost = cont.cost.ToString();
            // The boolean is true for the first stat of most detailed tooltips in this method and
            // false for the stats added after it.
            descript.addStat("Awesomeness", "2", true);
            // The detailed ToolTip goes into tip, while the plain text set earlier stays in
            // toolTip. Both are kept on the module.
            cont.tip = descript;
            cont.techLevel = 255;
            addModule(cellData, cont);
            deprecate(cellData);

            cellData = new Color(33, 127, 71);
            tileData = buildMod(cellData, modsData);
            cont = new BeamController(tileData);
            // cyan_beam makes this the only Tier 1 controller whose beam type is not laser.
            cont.fireType = FireType.cyan_beam;
            cont.toolTip = "small cyan beam controller";
            cont.cost = 1050;
            descript = new ToolTip();
            descript.tip = "Cyan Beam Controller";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.botLeftText = "Placeholder";
            descript.cost = cont.cost.ToString();
            descript.addStat("Awesomeness", "1", true);
            cont.tip = descript;
            cont.techLevel = 255;
            addModule(cellData, cont);
            deprecate(cellData);

            cellData = new Color(34, 127, 71);
            tileData = buildMod(cellData, modsData);
            cont = new BeamController(tileData);
            cont.fireType = FireType.laser;
            cont.toolTip = "big red beam controller";
            cont.cost = 4050;
            descript = new ToolTip();
            descript.tip = "Red Beam Controller";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.botLeftText = "Placeholder";
            descript.cost = cont.cost.ToString();
            descript.addStat("Awesomeness", "4", true);
            cont.tip = descript;
            cont.techLevel = 255;
            // No deprecate follows this controller or the next one. This method therefore leaves
            // the keys with R = 34 and R = 35 unmarked, unlike every Tier 1 key before them.
            addModule(cellData, cont);

            cellData = new Color(35, 127, 71);
            tileData = buildMod(cellData, modsData);
            cont = new BeamController(tileData);
            cont.fireType = FireType.laser;
            cont.toolTip = "HUGE red beam controller";
            cont.cost = 12050;
            descript = new ToolTip();
            descript.tip = "Huge Beam Controller";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.botLeftText = "Placeholder";
            descript.cost = cont.cost.ToString();
            descript.addStat("Awesomeness", "11", true);
            // A second stat is added with the flag false, so this tooltip lists two entries where
            // the other Tier 1 controllers list one.
            descript.addStat("Totally unbalanced", "true", false);
            cont.tip = descript;
            cont.techLevel = 255;
            addModule(cellData, cont);
            #endregion

            #region Tier 1 Launchers
            // The keys with B = 69 split by R: 0 to 3 are launch tubes, 4 to 7 are loaders, and 13
            // is the missile factory.
            cellData = new Color(0, 127, 69);
            tileData = buildMod(cellData, modsData);
            Launcher lnch = new Launcher(tileData);
            lnch.externalReq = 1;
            lnch.direction = 0.0f;
            lnch.offset = new Vector2(1, 0);
            lnch.toolTip = "Standard multi-purpose launch tube." +
                "\nFor best results, fill with high explosives before use";
            // All four launch tubes cost 300 and take externalReq 1, like the two engines. Only
            // direction and offset differ between them.
            lnch.cost = 300;
            lnch.techLevel = 255;
            addModule(cellData, lnch);
            deprecate(cellData);

            cellData = new Color(1, 127, 69);
            tileData = buildMod(cellData, modsData);
            lnch = new Launcher(tileData);
            lnch.externalReq = 1;
            // The four launch tubes point at 0, PI, PI/2 and 1.5*PI radians. Each offset places
            // the launch point on the matching side of the sprite.
            lnch.direction = (float)Math.PI;
            lnch.offset = new Vector2(1, 6);
            lnch.toolTip = "Standard multi-purpose launch tube." +
                "\nFor best results, fill with high explosives before use";
            lnch.cost = 300;
            lnch.techLevel = 255;
            addModule(cellData, lnch);
            deprecate(cellData);

            cellData = new Color(2, 127, 69);
            tileData = buildMod(cellData, modsData);
            lnch = new Launcher(tileData);
            lnch.externalReq = 1;
            lnch.direction = (float)Math.PI / 2;
            lnch.offset = new Vector2(6, 1);
            lnch.toolTip = "Standard multi-purpose launch tube." +
                "\nFor best results, fill with high explosives before use";
            lnch.cost = 300;
            lnch.techLevel = 255;
            addModule(cellData, lnch);
            deprecate(cellData);

            cellData = new Color(3, 127, 69);
            tileData = buildMod(cellData, modsData);
            lnch = new Launcher(tileData);
            lnch.externalReq = 1;
            lnch.direction = (float)Math.PI * 1.5f;
            lnch.offset = new Vector2(0, 1);
            lnch.toolTip = "Standard multi-purpose launch tube." +
                "\nFor best results, fill with high explosives before use";
            lnch.cost = 300;
            lnch.techLevel = 255;
            addModule(cellData, lnch);
            deprecate(cellData);
            cellData = new Color(4, 127, 69);
            tileData = buildMod(cellData, modsData);
            // Loader directions follow R: 4 is right, 5 left, 6 up and 7 down. All four loaders
            // have the same tooltip and cost 550, and each is built on its own key's tiles.
            Loader ldr = new Loader(tileData);
            ldr.direction = ConnectDirection.right;
            ldr.toolTip = "Missile loader" +
                "\nA robotic arm that will lift missiles and put them into your missile tubes" +
                "\nThose missiles are pretty heavy you know";
            ldr.cost = 550;
            ldr.techLevel = 255;
            addModule(cellData, ldr);
            deprecate(cellData);

            cellData = new Color(5, 127, 69);
            tileData = buildMod(cellData, modsData);
            ldr = new Loader(tileData);
            ldr.direction = ConnectDirection.left;
            ldr.toolTip = "Missile loader" +
                "\nA robotic arm that will lift missiles and put them into your missile tubes" +
                "\nThose missiles are pretty heavy you know";
            ldr.cost = 550;
            ldr.techLevel = 255;
            addModule(cellData, ldr);
            deprecate(cellData);

            cellData = new Color(6, 127, 69);
            tileData = buildMod(cellData, modsData);
            ldr = new Loader(tileData);
            ldr.direction = ConnectDirection.up;
            ldr.toolTip = "Missile loader" +
                "\nA robotic arm that will lift missiles and put them into your missile tubes" +
                "\nThose missiles are pretty heavy you know";
            ldr.cost = 550;
            ldr.techLevel = 255;
            addModule(cellData, ldr);
            deprecate(cellData);

            cellData = new Color(7, 127, 69);
            tileData = buildMod(cellData, modsData);
            ldr = new Loader(tileData);
            ldr.direction = ConnectDirection.down;
            ldr.toolTip = "Missile loader" +
                "\nA robotic arm that will lift missiles and put them into your missile tubes" +
                "\nThose missiles are pretty heavy you know";
            ldr.cost = 550;
            ldr.techLevel = 255;
            addModule(cellData, ldr);
            deprecate(cellData);

            cellData = new Color(13, 127, 69);
            tileData = buildMod(cellData, modsData);
            MissileFactory factory = new MissileFactory(tileData);
            // The text states 600 energy per missile and up to 120 energy per second. Since 120 is
            // 24 * 5, the stated limit matches rate = 24 under the five-times-rate per-second
            // conversion that later tooltips in this method use.
            factory.toolTip = "Missile Factory" +
                "\nUses energy to refill your missile magazines" +
                "\nProduces a missile for ever 600 energy used" +
                "\nMay use up to 120 energy each second";
            factory.cost = 2750;
            // rate and capacity are both 24. The two Tier 2 siege factories further down reuse the
            // same two numbers and the same tooltip text.
            factory.rate = 24;
            factory.capacity = 24;
            factory.techLevel = 255;
            addModule(cellData, factory);
            deprecate(cellData);
            #endregion

            #region Tier 1 Structure
            // The Tier 1 structures share R = 35 and G = 100 and differ in B: 72, 71, 79, 73, 74
            // and 80, in that order. All three channels are written before buildMod.
            cellData.R = 35; cellData.G = 100; cellData.B = 72;
            tileData = buildMod(cellData, modsData);
            Structure struc = new Structure(tileData);
            // integrityAdded is read when the tooltip string is built on the next statements. It
            // therefore has to be set before the toolTip line for the text to show the right
            // number.
            struc.integrityAdded = 90000;
            struc.toolTip = "Structure" +
                "\nProvides " + struc.integrityAdded + " structural integrity" +
                "\nmake sure your ship's integrity" +
                "\nis greater than its inertia.";
            // For the large pieces the price comes close to 1 per 200 integrity: 90000 for 445,
            // 230000 for 1100 and 180000 for 900. The 4000-integrity pieces cost 36 each.
            struc.cost = 445;
            addModule(cellData, struc);
            deprecate(cellData);

            cellData.R = 35; cellData.G = 100; cellData.B = 71;
            tileData = buildMod(cellData, modsData);
            struc = new Structure(tileData);
            struc.integrityAdded = 90000;
            struc.toolTip = "Structure" +
                "\nProvides " + struc.integrityAdded + " structural integrity" +
                "\nmake sure your ship's integrity" +
                "\nis greater than its inertia.";
            struc.cost = 445;
            addModule(cellData, struc);
            deprecate(cellData);

            cellData.R = 35; cellData.G = 100; cellData.B = 79;
            tileData = buildMod(cellData, modsData);
            struc = new Structure(tileData);
            struc.integrityAdded = 230000;
            struc.toolTip = "Structure" +
                "\nProvides " + struc.integrityAdded + " structural integrity" +
                "\nmake sure your ship's integrity" +
                "\nis greater than its inertia.";
            // This is the strongest Tier 1 piece, with 230000 integrity for 1100, against 90000
            // for 445 on the pieces with B = 72 and B = 71.
            struc.cost = 1100;
            addModule(cellData, struc);
            deprecate(cellData);

            cellData.R = 35; cellData.G = 100; cellData.B = 73;
            tileData = buildMod(cellData, modsData);
            struc = new Structure(tileData);
            struc.integrityAdded = 4000;
            struc.toolTip = "Structure" +
                "\nProvides " + struc.integrityAdded + " structural integrity" +
                "\nmake sure your ship's integrity" +
                "\nis greater than its inertia.";
            struc.cost = 36;
            // Only the two 4000-integrity pieces get a detailed ToolTip object as well as the
            // plain toolTip string.
            descript = new ToolTip();
            descript.tip = "Structure";
            descript.description = "Big ships have a lot of inertia and if you don't want them to fall apart every time " +
                "they take a hit you will need to reinforce them with some extra structural components. The bigger a support structure " +
                "is the more support it supplies per tile.";
            // descript.cost reads struc.cost, so the price assignment above has to stay ahead of
            // this line, or the tooltip shows whatever the constructor set.
            descript.cost = struc.cost.ToString();
            // integrityAdded is turned into text here as well, so the detailed tooltip and the
            // plain toolTip both show 4000 and have to be kept in step if the value changes.
            descript.addStat("Added Integrity", struc.integrityAdded.ToString(), true);
            struc.tip = descript;
            addModule(cellData, struc);
            deprecate(cellData);

            cellData.R = 35; cellData.G = 100; cellData.B = 74;
            tileData = buildMod(cellData, modsData);
            struc = new Structure(tileData);
            struc.integrityAdded = 4000;
            struc.toolTip = "Structure" +
                "\nProvides " + struc.integrityAdded + " structural integrity" +
                "\nmake sure your ship's integrity" +
                "\nis greater than its inertia.";
            struc.cost = 36;
            descript = new ToolTip();
            descript.tip = "Structure";
            descript.description = "Big ships have a lot of inertia and if you don't want them to fall apart every time " +
                "they take a hit you will need to reinforce them with some extra structural components. The bigger a support structure " +
                "is the more support it supplies per tile.";
            descript.cost = struc.cost.ToString();
            descript.addStat("Added Integrity", struc.integrityAdded.ToString(), true);
            struc.tip = descript;
            addModule(cellData, struc);
            deprecate(cellData);

            cellData.R = 35; cellData.G = 100; cellData.B = 80;
            tileData = buildMod(cellData, modsData);
            struc = new Structure(tileData);
            // The piece with B = 80 gives 180000 integrity for 900, between the 90000 and 230000
            // pieces. Like them, it has only the plain toolTip string.
            struc.integrityAdded = 180000;
            struc.toolTip = "Structure" +
                "\nProvides " + struc.integrityAdded + " structural integrity" +
                "\nmake sure your ship's integrity" +
                "\nis greater than its inertia.";
            struc.cost = 900;
            addModule(cellData, struc);
            deprecate(cellData);
            #endregion

            #region Tier 1 Loot
            // The loot key is (255, 0, 220), and no other key in this method is near it. All three
            // channels are set before buildMod reads the tiles.
            cellData.R = 255; cellData.G = 0; cellData.B = 220;
            tileData = buildMod(cellData, modsData);

            // This Loot module sets no fields beyond what its constructor gives it.
            Loot lt = new Loot(tileData);
            addModule(cellData, lt);
            deprecate(cellData);
            #endregion

            #region Tier 1 Shield Emitters
            // The Tier 1 shield keys share G = 148 and B = 255. R = 1 is the fast emitter and R =
            // 2 is the advanced one.
            cellData.R = 1; cellData.G = 148; cellData.B = 255;
            tileData = buildMod(cellData, modsData);
            ShieldEmitter shield = new ShieldEmitter(tileData);
            // capacity is 1 here and 10 for the advanced emitter. Both emitters convert at 0.05
            // and store 10, so capacity and costPerAlpha are what set them apart.
            shield.capacity = 1;
            shield.conversionRate = 0.05f;
            shield.shieldStorage = 10;
            // costPerAlpha is energy per unit of alpha, and the stats scale it by 255. For
            // example, 1.083 * 255 comes to about 276 energy for each shield pixel.
            shield.costPerAlpha = 1.083f;
            shield.homeOffset = new Vector2(1.5f, 3);
            // The fast emitter costs 484 and the advanced one 970. Each detailed tooltip copies
            // whichever price is set before it.
            shield.cost = 484;
            shield.techLevel = 255;
            // The text takes energy per second as conversionRate * 5. For example, 0.05 * 5 = 0.25
            // energy each second.
            shield.toolTip = "Fast Shield Emitter" +
                "\nTurns energy into shield hitpoints." +
                "\nUses: " + shield.conversionRate * 5 + " energy each second" +
                "\nCreates 1 shield for each " + shield.costPerAlpha * 255f + " energy used";
            descript = new ToolTip();
            descript.tip = "Fast Sheild Emitter";
            descript.description = "A fast, inefficient shield emitter.";
            descript.cost = shield.cost.ToString();
            // Pixels per second is energy per second divided by energy per pixel. For example,
            // 0.25 / 276.165 comes to about 0.0009.
            descript.addStat("Pixels Per Second", (shield.conversionRate * 5 / shield.costPerAlpha / 255).ToString(), false);
            descript.addStat("Energy Per Second", (shield.conversionRate * 5).ToString(), false);
            // For example, 1.083 * 255 = 276.165, the same figure the pixels-per-second stat above
            // divides by.
            descript.addStat("Energy Per Pixel", (shield.costPerAlpha * 255).ToString(), false);
            shield.tip = descript;
            addModule(cellData, shield);
            deprecate(cellData);

            cellData.R = 2; cellData.G = 148; cellData.B = 255;
            tileData = buildMod(cellData, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = 0.05f;
            shield.shieldStorage = 10;
            // With 1.05, each pixel costs 1.05 * 255 = 267.75 energy, a little less than the fast
            // emitter's 276.165.
            shield.costPerAlpha = 1.05f;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 970;
            shield.techLevel = 255;
            shield.toolTip = "Advanced Shield Emitter" +
                "\nTurns energy into shield hitpoints." +
                "\nUses: " + shield.conversionRate * 5 + " energy each second" +
                "\nCreates 1 shield for each " + shield.costPerAlpha * 255f + " energy used";
            descript = new ToolTip();
            descript.tip = "Advanced Sheild Emitter";
            descript.description = "We don't live in a world where all shield generators are created equally. This one is simply better than the others.";
            descript.cost = shield.cost.ToString();
            // For example, 0.25 / 267.75 comes to about 0.00093 pixels per second, slightly above
            // the fast emitter's 0.0009.
            descript.addStat("Pixels Per Second", (shield.conversionRate * 5 / shield.costPerAlpha / 255).ToString(), false);
            descript.addStat("Energy Per Second", (shield.conversionRate * 5).ToString(), false);
            descript.addStat("Energy Per Pixel", (shield.costPerAlpha * 255).ToString(), false);
            shield.tip = descript;
            addModule(cellData, shield);
            deprecate(cellData);
            #endregion

            #region Tier 2 Mining Stuffs I dunno what to call these
            cellData.R = 205; cellData.G = 143; cellData.B = 21;
            tileData = buildMod(cellData, modsData);
            // drillTest is never registered. It is built from the colour with B=21 only so that
            // its tile U/V can be borrowed as the loaded-state animation frames of the drillbore
            // built below.
            Module drillTest = new Module(tileData);
            // B comes from t3CostPerTile and not from a literal. This drillbore's key, and
            // therefore the tiles buildMod reads for it, change with that value.
            cellData.R = 205; cellData.G = 143; cellData.B = t3CostPerTile;
            tileData = buildMod(cellData, modsData);
            // The drillbore is built on the tiles of the t3CostPerTile key. drillTest, built just
            // above on B = 21, has to exist first because the loop below reads its tiles.
            DrillBore db = new DrillBore(tileData);
            // One frame is created per drillbore tile. The loop indexes drillTest.tiles with the
            // same index, so the sprite for B=21 needs at least as many tiles as the drillbore
            // sprite.
            db.loadedAnim = new Rectangle[tileData.Length];
            for (int i = 0; i < tileData.Length; ++i)
            {
                // Each frame is a square whose width and height both come from t25CostPerTile.
                db.loadedAnim[i] = new Rectangle(drillTest.tiles[i].U,
                    drillTest.tiles[i].V, t25CostPerTile, t25CostPerTile);
            }
            // cost is set after the animation loop, and nothing in the loop depends on it. Only
            // descript.cost further down reads it.
            db.cost = 2000;
            db.direction = 0.0f;
            // direction 0 is paired with its own offset, (7, 11), in the same way the first launch
            // tube pairs direction 0 with (1, 0).
            db.offset = new Vector2(7, 11);
            db.toolTip = "The drillbore device is a huge hollow rocket propelled drill " +
                "with an airlock on one end. Firing it at an asteroid will create a " +
                "mooring location and generate an atmosphere for the asteroid's interior";
            descript = new ToolTip();
            descript.tip = "Drillbore";
            descript.description = "The drillbore device is a huge hollow rocket propelled drill " +
                "with an airlock on one end. Firing it at an asteroid will create a " +
                "mooring location and generate an atmosphere for the asteroid's interior.";
            descript.cost = db.cost.ToString();
            db.tip = descript;
            // No deprecate follows the drillbore, so this method leaves its key unmarked.
            addModule(cellData, db);
            #endregion

            #region Tier 1 Asteroid stuff
            // Minerals
            cellData.R = 45; cellData.G = 27; cellData.B = t25CostPerTile;
            // The colour is finished on the line above, so buildMod reads the tiles for the rock
            // key.
            tileData = buildMod(cellData, modsData);
            // Every Diggable here costs 0 and sets resultTile to (33, 19, 11). The blocks differ
            // only in key, tooltip, lootType and tileSheet.
            Diggable dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Rocks. This is like dirt, except you can't walk in it";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.dirt;
            // tileSheet is -1 for rock, -5 for lead and most ores, and -6 for the other ore. Most
            // Tier 2 modules below use 0, and the neutralino shard sets none.
            dg.tileSheet = -1;
            addModule(cellData, dg);
            deprecate(cellData);

            // buildMod runs here before the colour is changed, so these tiles come from the
            // previous (rock) colour. The module is then registered under the lead ore key set on
            // the next lines.
            tileData = buildMod(cellData, modsData);
            dg = new Diggable(tileData);
            cellData.G = 15; cellData.B = 10;
            cellData.R = t3CostPerTile;
            dg.cost = 0;
            dg.toolTip = "Lead Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.lead_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = t3CostPerTile; cellData.G = 15; cellData.B = 11;
            tileData = buildMod(cellData, modsData);
            dg = new Diggable(tileData);
            dg.cost = 0;
            // No tileSheet is set for the neutralino shard, so it keeps whatever value the
            // Diggable constructor gives.
            dg.toolTip = "Neutralino Shard";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.neutralino_shard;
            // addModule runs while cellData still holds the neutralino key. The next block then
            // reads tiles with that key unchanged.
            addModule(cellData, dg);
            deprecate(cellData);

            // buildMod again runs before cellData is updated, so these tiles belong to the
            // previous key (R=t3CostPerTile, G=15, B=11). The module is registered under the key
            // set afterwards.
            tileData = buildMod(cellData, modsData);
            cellData.B = t2CostPerTile; cellData.G = 15; cellData.R = t3CostPerTile;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Other Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.lead_ore;
            dg.tileSheet = -6;
            addModule(cellData, dg);
            deprecate(cellData);

            // The ore keys from here use R = 255 and B = 0 and step G from 200 to 207, one value
            // per ore.
            cellData.R = 255; cellData.G = 200; cellData.B = 0;
            // From here to the end of the region, no block calls buildMod. Every ore below reuses
            // the last tileData, and only the registry key changes.
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Iron Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.iron_ore;
            dg.tileSheet = -5;
            // Each ore gets its own Diggable object, even though all of them are constructed on
            // the same tileData array.
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 201; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Gold Ore";
            dg.resultTile = new Color(33, 19, 11);
            // Gold keeps tileSheet -5 like iron. Only the key, the tooltip and lootType differ
            // between consecutive ore blocks.
            dg.lootType = InventoryItemType.gold_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 202; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Titanium Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.titanium_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 203; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Platinum Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.lead_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 204; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Rhodium Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.rhodium_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 205; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Iridium Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.lead_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 206; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Ithacit Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.ithacit_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            deprecate(cellData);

            cellData.R = 255; cellData.G = 207; cellData.B = 0;
            dg = new Diggable(tileData);
            dg.cost = 0;
            dg.toolTip = "Mitraxit Ore";
            dg.resultTile = new Color(33, 19, 11);
            dg.lootType = InventoryItemType.mitraxit_ore;
            dg.tileSheet = -5;
            addModule(cellData, dg);
            // dg is left pointing at this Mitraxit Diggable. It was constructed on the tileData
            // last read for the neutralino key (R = t3CostPerTile, G = 15, B = 11), so the later
            // prices that read dg.tiles.Length depend on that sprite.
            deprecate(cellData);
            #endregion

            #region Tier2 Structures
            // The Tier 2 keys start a family with B = 24, and G then counts upward: 167 and 168
            // for the factory, 188 to 191 for the laboratory, and 192 to 221 for the mag rails,
            // drones and bombs.
            cellData = new Color(145, 167, 24);
            // celld2 holds a second colour that is passed to addModule along with cellData. In the
            // blocks below it stays at the colour of the first piece in a set, while cellData.G
            // moves on for each further piece. The trailing argument 1, 2, 3 and so on is passed
            // alongside that pair.
            Color celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            // factory is reused from the Tier 1 block, but new MissileFactory replaces the object.
            // The Tier 1 factory passed to addModule earlier is not changed by the assignments
            // below.
            factory = new MissileFactory(tileData);
            factory.toolTip = "Missile Factory" +
                "\nUses energy to refill your missile magazines" +
                "\nProduces a missile for ever 600 energy used" +
                "\nMay use up to 120 energy each second";
            factory.cost = 2750;
            factory.rate = 24;
            factory.capacity = 24;
            // sizeCategory, missileType and techLevel 3 set this factory apart from the Tier 1
            // one. Its rate, capacity, cost and plain toolTip are identical.
            factory.sizeCategory = 3;
            factory.missileType = MissileType.antimatter_siege;
            factory.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Siege Missile Factory";
            descript.description = "Using energy to matter conversion drive plasma is condensed into new warheads for " +
                "your missile magazines. There are 4 outlets, 2 at either end which will place missiles into " +
                "a nearby magazine once they are constructed.";

            descript.cost = factory.cost.ToString();
            // For example, rate 24 gives 24 * 5 = 120. Because no space comes before the unit, the
            // stat reads "120energy/s".
            descript.addStat("Fabrication rate", (factory.rate * 5).ToString() + "energy/s", false);
            // The 600 energy per missile is a literal string and is not read from any field.
            descript.addStat("Energy per missile", "600", false);
            factory.tip = descript;
            // This is the four-argument overload of addModule, with no trailing number. It is used
            // for the first piece of each set.
            addModule(cellData, celld2, factory);

            // Only cellData changes here. buildMod is called with celld2, so this piece uses the
            // tiles of G=167 and is registered under G=168.
            cellData.G = 168;
            tileData = buildMod(celld2, modsData);
            factory = new MissileFactory(tileData);
            factory.toolTip = "Missile Factory" +
                "\nUses energy to refill your missile magazines" +
                "\nProduces a missile for ever 600 energy used" +
                "\nMay use up to 120 energy each second";
            factory.cost = 2750;
            factory.rate = 24;
            factory.capacity = 24;
            factory.sizeCategory = 3;
            factory.techLevel = 3;
            factory.missileType = MissileType.antimatter_siege;
            // The trailing 1 follows the base block's three-argument call. Each further piece in a
            // set passes the next number, up to 7 in the mag rail sets.
            addModule(cellData, celld2, factory, 1);

            #region Research Laboratory
            cellData.G = 188;
            // celld2 is moved to G=188, so the next three laboratory pieces take their tiles from
            // this colour.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            Module lab = new Module(tileData);
            // The cost grows with the footprint. For example, 40 tiles cost 80.
            lab.cost = 2 * lab.tiles.Length;
            lab.tileSheet = 0;
            lab.toolTip = "Research Laboratory";
            // type is set to ModuleType.walls on all four laboratory pieces and on no other module
            // in this method.
            lab.type = ModuleType.walls;
            descript = new ToolTip();
            descript.tip = "Research Laboratory";
            descript.description = "Research Laboratory missing tooltip";
            descript.cost = lab.cost.ToString();
            lab.tip = descript;
            // Unlike the factory pair, each laboratory piece is deprecated right after addModule.
            addModule(cellData, celld2, lab);
            deprecate(cellData);

            cellData.G = 189;
            // From here on, each follow-up piece calls buildMod(celld2, ...). Its tiles are the
            // base piece's tiles, while its key is the new G value.
            tileData = buildMod(celld2, modsData);
            lab = new Module(tileData);
            lab.cost = 2 * lab.tiles.Length;
            lab.tileSheet = 0;
            lab.toolTip = "Research Laboratory";
            lab.type = ModuleType.walls;
            // The follow-up laboratory pieces get no detailed ToolTip. Only the base piece at G =
            // 188 sets tip.
            addModule(cellData, celld2, lab, 1);
            deprecate(cellData);

            cellData.G = 190;
            tileData = buildMod(celld2, modsData);
            lab = new Module(tileData);
            lab.cost = 2 * lab.tiles.Length;
            lab.tileSheet = 0;
            lab.toolTip = "Research Laboratory";
            lab.type = ModuleType.walls;
            addModule(cellData, celld2, lab, 2);
            deprecate(cellData);

            cellData.G = 191;
            tileData = buildMod(celld2, modsData);
            lab = new Module(tileData);
            lab.cost = 2 * lab.tiles.Length;
            lab.tileSheet = 0;
            lab.toolTip = "Research Laboratory";
            lab.type = ModuleType.walls;
            addModule(cellData, celld2, lab, 3);
            deprecate(cellData);
            #endregion
            #endregion

            #region Siege Mode Doodads
            // trailerPoint is shared by several stations. mag202, mag302 and mag303 add their own
            // shift to it. For example, mag202 exits at (-64-48, -120+72) = (-112, -48).
            Vector2 trailerPoint = new Vector2(-64, -120);
            cellData.G = 192;
            // celld2 moves to G = 192, so the eight stations up to G = 199 all take their tiles
            // from this one key.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag200 = new MagrailModule(tileData);
            // Each station costs 2 per tile of its own footprint, the same rule as the laboratory.
            // For example, 50 tiles cost 100.
            mag200.cost = 2 * mag200.tiles.Length;
            mag200.tileSheet = 0;
            mag200.toolTip = "Mag rail station";
            // Every station in the three mag rail sets has active set to true and the announcement
            // "Access Terminal". Only exitSpot and, in the later two sets, animIndex vary.
            mag200.active = true;
            mag200.announcement = "Access Terminal";
            // exitSpot takes a copy of trailerPoint, so the base station exits at (-64, -120).
            mag200.exitSpot = trailerPoint;
            descript = new ToolTip();
            descript.tip = "Mag rail station";
            descript.description = "Mag rail station missing tooltip";
            descript.cost = mag200.cost.ToString();
            mag200.tip = descript;
            addModule(cellData, celld2, mag200);
            deprecate(cellData);

            cellData.G = 193;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag100 = new MagrailModule(tileData);
            mag100.cost = 2 * mag100.tiles.Length;
            mag100.tileSheet = 0;
            mag100.toolTip = "Mag rail station";
            mag100.active = true;
            mag100.announcement = "Access Terminal";
            mag100.exitSpot = trailerPoint;
            addModule(cellData, celld2, mag100, 1);
            deprecate(cellData);

            cellData.G = 194;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag102 = new MagrailModule(tileData);
            mag102.cost = 2 * mag102.tiles.Length;
            mag102.tileSheet = 0;
            mag102.toolTip = "Mag rail station";
            mag102.active = true;
            mag102.announcement = "Access Terminal";
            mag102.exitSpot = trailerPoint;
            addModule(cellData, celld2, mag102, 2);
            deprecate(cellData);

            cellData.G = 195;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag202 = new MagrailModule(tileData);
            mag202.cost = 2 * mag202.tiles.Length;
            mag202.tileSheet = 0;
            mag202.toolTip = "Mag rail station";
            mag202.active = true;
            mag202.announcement = "Access Terminal";
            // Vector2 is a struct, so this sum gives a new value and trailerPoint stays as it was
            // for the stations after this one.
            mag202.exitSpot = trailerPoint + new Vector2(-48, 72);
            addModule(cellData, celld2, mag202, 3);
            deprecate(cellData);

            cellData.G = 196;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag300 = new MagrailModule(tileData);
            mag300.cost = 2 * mag300.tiles.Length;
            mag300.tileSheet = 0;
            mag300.toolTip = "Mag rail station";
            mag300.active = true;
            mag300.announcement = "Access Terminal";
            mag300.exitSpot = trailerPoint;
            // mag300 and mag301 go back to the unshifted trailerPoint, (-64, -120).
            addModule(cellData, celld2, mag300, 4);
            deprecate(cellData);

            cellData.G = 197;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag301 = new MagrailModule(tileData);
            mag301.cost = 2 * mag301.tiles.Length;
            mag301.tileSheet = 0;
            mag301.toolTip = "Mag rail station";
            mag301.active = true;
            mag301.announcement = "Access Terminal";
            mag301.exitSpot = trailerPoint;
            addModule(cellData, celld2, mag301, 5);
            deprecate(cellData);

            cellData.G = 198;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag302 = new MagrailModule(tileData);
            mag302.cost = 2 * mag302.tiles.Length;
            mag302.tileSheet = 0;
            mag302.toolTip = "Mag rail station";
            mag302.active = true;
            mag302.announcement = "Access Terminal";
            // For example, (-64 - 68, -120 + 0) = (-132, -120).
            mag302.exitSpot = trailerPoint + new Vector2(-68, 0);
            addModule(cellData, celld2, mag302, 6);
            deprecate(cellData);

            cellData.G = 199;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag303 = new MagrailModule(tileData);
            mag303.cost = 2 * mag303.tiles.Length;
            mag303.tileSheet = 0;
            mag303.toolTip = "Mag rail station";
            mag303.active = true;
            mag303.announcement = "Access Terminal";
            // For example, (-64 - 28, -120 + 100) = (-92, -20).
            mag303.exitSpot = trailerPoint + new Vector2(-28, 100);
            addModule(cellData, celld2, mag303, 7);
            deprecate(cellData);

            cellData.G = 200;
            // A second set starts at G = 200. celld2 moves here, so the stations up to G = 207 use
            // these tiles instead of those of G = 192.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag500 = new MagrailModule(tileData);
            mag500.cost = 2 * mag500.tiles.Length;
            mag500.tileSheet = 0;
            // Only the base station's plain toolTip reads "Mag rail station 2". Its follow-ups
            // keep the plain "Mag rail station".
            mag500.toolTip = "Mag rail station 2";
            mag500.active = true;
            mag500.announcement = "Access Terminal";
            // The exitSpots in this set are literal vectors, not offsets from trailerPoint. The X
            // values are ±24, 10 or 32, and Y is ±50 or 0.
            mag500.exitSpot = new Vector2(24, -50);
            // animIndex is 30 for every station of this set and 29 for the next set. The first set
            // leaves it at its default.
            mag500.animIndex = 30;
            descript = new ToolTip();
            descript.tip = "Mag rail station 2";
            descript.description = "Mag rail station missing tooltip";
            descript.cost = mag500.cost.ToString();
            mag500.tip = descript;
            addModule(cellData, celld2, mag500);
            deprecate(cellData);

            cellData.G = 201;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag501 = new MagrailModule(tileData);
            mag501.cost = 2 * mag501.tiles.Length;
            mag501.tileSheet = 0;
            mag501.toolTip = "Mag rail station";
            mag501.active = true;
            mag501.announcement = "Access Terminal";
            mag501.exitSpot = new Vector2(24, 50);
            mag501.animIndex = 30;
            addModule(cellData, celld2, mag501, 1);
            deprecate(cellData);

            cellData.G = 202;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag503 = new MagrailModule(tileData);
            mag503.cost = 2 * mag503.tiles.Length;
            mag503.tileSheet = 0;
            mag503.toolTip = "Mag rail station";
            mag503.active = true;
            mag503.announcement = "Access Terminal";
            mag503.exitSpot = new Vector2(-24, 50);
            mag503.animIndex = 30;
            addModule(cellData, celld2, mag503, 2);
            deprecate(cellData);

            cellData.G = 203;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag601 = new MagrailModule(tileData);
            mag601.cost = 2 * mag601.tiles.Length;
            mag601.tileSheet = 0;
            mag601.toolTip = "Mag rail station";
            mag601.active = true;
            mag601.announcement = "Access Terminal";
            mag601.exitSpot = new Vector2(10, 50);
            mag601.animIndex = 30;
            addModule(cellData, celld2, mag601, 3);
            deprecate(cellData);

            cellData.G = 204;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag700 = new MagrailModule(tileData);
            mag700.cost = 2 * mag700.tiles.Length;
            mag700.tileSheet = 0;
            mag700.toolTip = "Mag rail station";
            mag700.active = true;
            mag700.announcement = "Access Terminal";
            mag700.exitSpot = new Vector2(24, -50);
            mag700.animIndex = 30;
            addModule(cellData, celld2, mag700, 4);
            deprecate(cellData);

            cellData.G = 205;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag701 = new MagrailModule(tileData);
            mag701.cost = 2 * mag701.tiles.Length;
            mag701.tileSheet = 0;
            mag701.toolTip = "Mag rail station";
            mag701.active = true;
            mag701.announcement = "Access Terminal";
            mag701.exitSpot = new Vector2(32, 0);
            mag701.animIndex = 30;
            addModule(cellData, celld2, mag701, 5);
            deprecate(cellData);

            cellData.G = 206;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag702 = new MagrailModule(tileData);
            mag702.cost = 2 * mag702.tiles.Length;
            mag702.tileSheet = 0;
            mag702.toolTip = "Mag rail station";
            mag702.active = true;
            mag702.announcement = "Access Terminal";
            mag702.exitSpot = new Vector2(10, -50);
            mag702.animIndex = 30;
            addModule(cellData, celld2, mag702, 6);
            deprecate(cellData);

            cellData.G = 207;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag703 = new MagrailModule(tileData);
            mag703.cost = 2 * mag703.tiles.Length;
            mag703.tileSheet = 0;
            mag703.toolTip = "Mag rail station";
            mag703.active = true;
            mag703.announcement = "Access Terminal";
            mag703.exitSpot = new Vector2(24, -50);
            mag703.animIndex = 30;
            addModule(cellData, celld2, mag703, 7);
            deprecate(cellData);

            // trailerSpots (-24, -50) is declared here but first read at G = 212, after four
            // stations that set exitSpot directly.
            Vector2 trailerSpots = new Vector2(-24, -50);
            cellData.G = 208;
            // celld2 moves to G = 208, the base of the third set, which covers G = 208 to 215.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag800 = new MagrailModule(tileData);
            mag800.cost = 2 * mag800.tiles.Length;
            mag800.tileSheet = 0;
            mag800.toolTip = "Mag rail station";
            mag800.active = true;
            mag800.announcement = "Access Terminal";
            mag800.exitSpot = new Vector2(24, -50);
            mag800.animIndex = 29;
            descript = new ToolTip();
            // The detailed tooltip names this set "Mag rail station 1", while the plain toolTip
            // stays "Mag rail station".
            descript.tip = "Mag rail station 1";
            descript.description = "Mag rail station missing tooltip";
            descript.cost = mag800.cost.ToString();
            mag800.tip = descript;
            addModule(cellData, celld2, mag800);
            deprecate(cellData);

            cellData.G = 209;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag801 = new MagrailModule(tileData);
            mag801.cost = 2 * mag801.tiles.Length;
            mag801.tileSheet = 0;
            mag801.toolTip = "Mag rail station";
            mag801.active = true;
            mag801.announcement = "Access Terminal";
            mag801.exitSpot = new Vector2(24, 50);
            mag801.animIndex = 29;
            addModule(cellData, celld2, mag801, 1);
            deprecate(cellData);

            cellData.G = 210;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag802 = new MagrailModule(tileData);
            mag802.cost = 2 * mag802.tiles.Length;
            mag802.tileSheet = 0;
            mag802.toolTip = "Mag rail station";
            mag802.active = true;
            mag802.announcement = "Access Terminal";
            mag802.exitSpot = new Vector2(-24, 50);
            mag802.animIndex = 29;
            addModule(cellData, celld2, mag802, 2);
            deprecate(cellData);

            cellData.G = 211;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag803 = new MagrailModule(tileData);
            mag803.cost = 2 * mag803.tiles.Length;
            mag803.tileSheet = 0;
            mag803.toolTip = "Mag rail station";
            mag803.active = true;
            mag803.announcement = "Access Terminal";
            mag803.exitSpot = new Vector2(-24, 50);
            mag803.animIndex = 29;
            addModule(cellData, celld2, mag803, 3);
            deprecate(cellData);

            cellData.G = 212;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag900 = new MagrailModule(tileData);
            mag900.cost = 2 * mag900.tiles.Length;
            mag900.tileSheet = 0;
            mag900.toolTip = "Mag rail station";
            mag900.active = true;
            mag900.announcement = "Access Terminal";
            // trailerSpots is copied into exitSpot. Where another exitSpot assignment follows, as
            // for mag901 and mag903, the later value replaces this one.
            mag900.exitSpot = trailerSpots;
            mag900.animIndex = 29;
            addModule(cellData, celld2, mag900, 4);
            deprecate(cellData);

            cellData.G = 213;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag901 = new MagrailModule(tileData);
            mag901.cost = 2 * mag901.tiles.Length;
            mag901.tileSheet = 0;
            mag901.toolTip = "Mag rail station";
            mag901.active = true;
            mag901.announcement = "Access Terminal";
            mag901.exitSpot = trailerSpots;
            mag901.animIndex = 29;
            mag901.exitSpot = new Vector2(-12, 48);
            addModule(cellData, celld2, mag901, 5);
            deprecate(cellData);

            cellData.G = 214;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag902 = new MagrailModule(tileData);
            mag902.cost = 2 * mag902.tiles.Length;
            mag902.tileSheet = 0;
            mag902.toolTip = "Mag rail station";
            mag902.active = true;
            mag902.announcement = "Access Terminal";
            // mag902 keeps trailerSpots, so it exits at (-24, -50), the same point as mag900.
            mag902.exitSpot = trailerSpots;
            mag902.animIndex = 29;
            addModule(cellData, celld2, mag902, 6);
            deprecate(cellData);

            cellData.G = 215;
            tileData = buildMod(celld2, modsData);
            MagrailModule mag903 = new MagrailModule(tileData);
            mag903.cost = 2 * mag903.tiles.Length;
            mag903.tileSheet = 0;
            mag903.toolTip = "Mag rail station";
            mag903.active = true;
            mag903.announcement = "Access Terminal";
            mag903.exitSpot = trailerSpots;
            mag903.animIndex = 29;
            // The last station of the set exits at (24, 8), which replaces the copy of
            // trailerSpots made three lines earlier.
            mag903.exitSpot = new Vector2(24, 8);
            addModule(cellData, celld2, mag903, 7);
            deprecate(cellData);
            #endregion

            #region Drone launchers
            cellData.G = 216;
            tileData = buildMod(cellData, modsData);
            // drones is never registered. Its tiles supply the U/V values for the loaded animation
            // of the launchers below, and it is rotated between the paired launchers.
            Module drones = new Module(tileData);

            cellData.G = 218;
            // cellData3 keeps G = 218 as the base key passed to addModule for this launcher pair,
            // while cellData moves on to 219 for the second launcher.
            Color cellData3 = cellData;
            // droneCell stays at G=218 for the rest of this region. It is the colour every
            // launcher here is built from, including the grav-bomb launchers.
            Color droneCell = cellData;
            // The tiles come from droneCell, which holds the same colour as cellData at this
            // point.
            tileData = buildMod(droneCell, modsData);
            DroneLauncher droneToubes = new DroneLauncher(tileData);
            droneToubes.loadedAnim = new Rectangle[tileData.Length];
            for (int i = 0; i < tileData.Length; ++i)
            {
                // The loop indexes drones.tiles for each launcher tile, so the G=216 sprite must
                // have at least as many tiles as the launcher.
                droneToubes.loadedAnim[i] = new Rectangle(drones.tiles[i].U,
                    drones.tiles[i].V, t25CostPerTile, t25CostPerTile);
            }

            // Every drone launcher in this method uses cost 2000, capacity 30, rate 6, battery
            // 200, build cost 800, build rate 20, charge rate 30 and life 130. spellID, animation
            // and launch points are what set them apart.
            droneToubes.cost = 2000;
            droneToubes.tileSheet = 0;

            droneToubes.capacity = 30;
            droneToubes.rate = 6;
            droneToubes.batterySize = 200;
            droneToubes.buildCost = 800;
            droneToubes.buildRate = 20;
            droneToubes.chargeRate = 30;
            droneToubes.lifeDuration = 130;
            // spellID 13 is shared by both projectile-drone launchers. The bomb pair uses 31, and
            // the two heavy launchers use 45 and 46.
            droneToubes.spellID = 13;
            droneToubes.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Projectile Attack Drones 4x";
            descript.description = "Long ago the daytime television lobby, fearing for their ratings due to increasing internet adoption, pushed for legislation " +
                "that would incentivize AI programmers to include shallow personalities, celebrity worshipping behavior, and the need to gossip constantly in their AI " +
                "subroutines. As a result, this drone enclosure with space for 4 projectile based attack drones has an extra layer of EM shielding built into it. The shielding " +
                "is to block radio broadcasts from inside the enclosure because these drones will not shut up. Please feel free to send them to their fiery deaths.";
            descript.cost = droneToubes.cost.ToString();
            droneToubes.tip = descript;
            // This three-argument addModule takes cellData3, not celld2, as its second key. Both
            // hold G = 218 at this point.
            addModule(cellData, cellData3, droneToubes);

            cellData.G = 219;
            // The second launcher also reads its tiles from droneCell, so both launchers share one
            // sprite while cellData gives the second its own key, G = 219.
            tileData = buildMod(droneCell, modsData);
            droneToubes = new DroneLauncher(tileData);
            droneToubes.loadedAnim = new Rectangle[tileData.Length];
            // rotateMod changes drones through ref before the frames are copied. The second
            // launcher's animation therefore uses the rotated tile coordinates, while the first
            // launcher has already taken its copies.
            rotateMod(ref drones, 1);
            for (int i = 0; i < tileData.Length; ++i)
            {
                droneToubes.loadedAnim[i] = new Rectangle(drones.tiles[i].U,
                    drones.tiles[i].V, t25CostPerTile, t25CostPerTile);
            }

            droneToubes.cost = 2000;
            droneToubes.tileSheet = 0;

            droneToubes.capacity = 30;
            droneToubes.rate = 6;
            droneToubes.batterySize = 200;
            droneToubes.buildCost = 800;
            droneToubes.buildRate = 20;
            droneToubes.chargeRate = 30;
            droneToubes.lifeDuration = 130;
            droneToubes.techLevel = 3;
            droneToubes.spellID = 13;
            // The trailing 1 pairs this launcher with the G = 218 launcher registered above.
            addModule(cellData, cellData3, droneToubes, 1);
            // The G=217 value set here is what the next region reads when it builds its animation
            // source module.
            cellData.G = 217;
            #endregion
            #region Grav Bombs
            // This builds from G=217, which was set just above. It becomes the animation source
            // for the bomb-drone launchers.
            tileData = buildMod(cellData, modsData);
            // drones now refers to a new Module built from G = 217. The rotated module used above
            // is no longer referenced from here on.
            drones = new Module(tileData);
            cellData.G = 220;
            // cellData3 moves to G = 220, so the bomb launchers form their own pair, with G = 221
            // as the follow-up.
            cellData3 = cellData;
            // The launcher tiles again come from droneCell (G=218), so the bomb launchers share
            // the body of the projectile-drone launchers. Only the animation and spellID differ.
            tileData = buildMod(droneCell, modsData);
            droneToubes = new DroneLauncher(tileData);
            droneToubes.loadedAnim = new Rectangle[tileData.Length];
            for (int i = 0; i < tileData.Length; ++i)
            {
                droneToubes.loadedAnim[i] = new Rectangle(drones.tiles[i].U,
                    drones.tiles[i].V, t25CostPerTile, t25CostPerTile);
            }

            droneToubes.cost = 2000;
            droneToubes.tileSheet = 0;

            droneToubes.capacity = 30;
            droneToubes.rate = 6;
            droneToubes.batterySize = 200;
            droneToubes.buildCost = 800;
            droneToubes.buildRate = 20;
            droneToubes.chargeRate = 30;
            droneToubes.lifeDuration = 130;
            // Apart from the animation frames and the tooltip, spellID 31 is the only field that
            // differs from the projectile launchers.
            droneToubes.spellID = 31;
            droneToubes.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Bomb Attack Drones";
            descript.description = "Bomber drones fly towards their target as a group and release unguided inertial bombs that detonate on impact. You can't hear " +
                                    "them, but they giggle uncontrollably every time they do it. The bombs are released carelessly without regard for the target's " +
                                    "maneuvers and so are most effective against large slow moving targets.";
            descript.cost = droneToubes.cost.ToString();
            droneToubes.tip = descript;
            addModule(cellData, cellData3, droneToubes);

            cellData.G = 221;
            tileData = buildMod(droneCell, modsData);
            droneToubes = new DroneLauncher(tileData);
            droneToubes.loadedAnim = new Rectangle[tileData.Length];
            // The bomb animation source is rotated once before the second launcher copies its
            // frames, the same order used for the projectile pair.
            rotateMod(ref drones, 1);
            for (int i = 0; i < tileData.Length; ++i)
            {
                droneToubes.loadedAnim[i] = new Rectangle(drones.tiles[i].U,
                    drones.tiles[i].V, t25CostPerTile, t25CostPerTile);
            }

            droneToubes.cost = 2000;
            droneToubes.tileSheet = 0;

            droneToubes.capacity = 30;
            droneToubes.rate = 6;
            droneToubes.batterySize = 200;
            droneToubes.buildCost = 800;
            droneToubes.buildRate = 20;
            droneToubes.chargeRate = 30;
            droneToubes.lifeDuration = 130;
            droneToubes.spellID = 31;
            droneToubes.techLevel = 3;
            // No deprecate call follows any drone or bomb launcher registration.
            addModule(cellData, cellData3, droneToubes, 1);
            #endregion

            #region Tier 2 Plasma Emitters
            // Setting B to 25 starts a new colour family. From here on, G counts through the keys
            // under B=25.
            cellData.B = 25;
            // G restarts at 222 under B = 25. Keys 222 to 224 are the small, medium and large
            // energy mounts.
            cellData.G = 222;
            tileData = buildMod(cellData, modsData);
            mnt = new PoweredTurretMount(tileData);
            // The array length is t25CostPerTile, and exactly 16 locators follow (indices 0 to
            // 15). A smaller length would throw IndexOutOfRangeException on the later writes.
            mnt.track = new TurretTrackLocator[t25CostPerTile];
            // All three energy mounts cost 120 but charge at different rates: 18 for small, 24 for
            // medium and 44 for large.
            mnt.cost = 120;
            mnt.rate = 18;
            mnt.pivotX = 0;
            // The pivot (0, 5) is one less than offset (1, 6) on each axis. The medium mount
            // repeats both values, while the large mount uses (2, 10) for both.
            mnt.pivotY = 5;
            mnt.offset = new Vector2(1, 6);
            mnt.toolTip = "Small Energy T2 Turret Mount";
            // usesAmmo is set to false on all three energy mounts. The Tier 1 mount does not set
            // usesAmmo at all.
            mnt.usesAmmo = false;
            mnt.techLevel = 2;
            mnt.tileSheet = 0;
            mnt.mountType = MountType.s_e;
            descript = new ToolTip();
            descript.tip = "Small Energy Mount";
            descript.description = "A rotating mount point for small turrets. This one has charging facilities for weapons that consume " +
                "pure plasma energy. Contains the actuator for rotation, but needs additional tracks to operate.";
            descript.cost = mnt.cost.ToString();
            mnt.tip = descript;
            // num is advanced after every locator except the last, so it ends at 15 and no write
            // goes past index 15.
            int num = 0;
            // Each locator covers one eighth of PI, from U to V. Together the 16 locators run from
            // -PI up to +PI, with Sequence numbered 0 to 15 in that order. Each V equals the next
            // U, so the arcs join with no gap.
            mnt.track[num] = new TurretTrackLocator();
            // X and Y trace a loop around the pivot. It starts at (1, -3), passes (9, 5) and (9,
            // 6) near -PI/2, (1, 14) and (0, 14) at 0, and (-8, 6) and (-8, 5) near PI/2, then
            // closes at (0, -3) beside the start.
            mnt.track[num].X = 1;
            mnt.track[num].Y = -3;
            // Sequence always equals num at the time of writing, so the locators are stored in the
            // same order as they are numbered.
            mnt.track[num].Sequence = 0;
            mnt.track[num].U = -(float)Math.PI;
            mnt.track[num].V = -(float)Math.PI * 7 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 6;
            mnt.track[num].Y = -1;
            mnt.track[num].Sequence = 1;
            mnt.track[num].U = -(float)Math.PI * 7 / 8;
            mnt.track[num].V = -(float)Math.PI * 3 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 7;
            mnt.track[num].Y = 0;
            mnt.track[num].Sequence = 2;
            mnt.track[num].U = -(float)Math.PI * 3 / 4;
            mnt.track[num].V = -(float)Math.PI * 5 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 9;
            mnt.track[num].Y = 5;
            mnt.track[num].Sequence = 3;
            mnt.track[num].U = -(float)Math.PI * 5 / 8;
            mnt.track[num].V = -(float)Math.PI * 1 / 2;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 9;
            mnt.track[num].Y = 6;
            mnt.track[num].Sequence = 4;
            mnt.track[num].U = -(float)Math.PI * 1 / 2;
            mnt.track[num].V = -(float)Math.PI * 3 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 7;
            mnt.track[num].Y = 11;
            mnt.track[num].Sequence = 5;
            mnt.track[num].U = -(float)Math.PI * 3 / 8;
            mnt.track[num].V = -(float)Math.PI * 1 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 6;
            mnt.track[num].Y = 12;
            mnt.track[num].Sequence = 6;
            mnt.track[num].U = -(float)Math.PI * 1 / 4;
            mnt.track[num].V = -(float)Math.PI * 1 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 1;
            mnt.track[num].Y = 14;
            mnt.track[num].Sequence = 7;
            mnt.track[num].U = -(float)Math.PI * 1 / 8;
            mnt.track[num].V = 0;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 0;
            mnt.track[num].Y = 14;
            mnt.track[num].Sequence = 8;
            mnt.track[num].U = 0;
            mnt.track[num].V = (float)Math.PI * 1 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -5;
            mnt.track[num].Y = 12;
            mnt.track[num].Sequence = 9;
            mnt.track[num].U = (float)Math.PI * 1 / 8;
            mnt.track[num].V = (float)Math.PI * 1 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -6;
            mnt.track[num].Y = 11;
            mnt.track[num].Sequence = 10;
            mnt.track[num].U = (float)Math.PI * 1 / 4;
            mnt.track[num].V = (float)Math.PI * 3 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -8;
            mnt.track[num].Y = 6;
            mnt.track[num].Sequence = 11;
            mnt.track[num].U = (float)Math.PI * 3 / 8;
            mnt.track[num].V = (float)Math.PI * 1 / 2;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -8;
            mnt.track[num].Y = 5;
            mnt.track[num].Sequence = 12;
            mnt.track[num].U = (float)Math.PI * 1 / 2;
            mnt.track[num].V = (float)Math.PI * 5 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -6;
            mnt.track[num].Y = 0;
            mnt.track[num].Sequence = 13;
            mnt.track[num].U = (float)Math.PI * 5 / 8;
            mnt.track[num].V = (float)Math.PI * 3 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -5;
            mnt.track[num].Y = -1;
            mnt.track[num].Sequence = 14;
            mnt.track[num].U = (float)Math.PI * 3 / 4;
            mnt.track[num].V = (float)Math.PI * 7 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 0;
            mnt.track[num].Y = -3;
            mnt.track[num].Sequence = 15;
            mnt.track[num].U = (float)Math.PI * 7 / 8;
            mnt.track[num].V = (float)Math.PI;
            // No deprecate call follows the small mount, unlike the medium and large mounts below.
            addModule(cellData, mnt);

            cellData.G = 223;
            tileData = buildMod(cellData, modsData);
            mnt = new PoweredTurretMount(tileData);
            mnt.track = new TurretTrackLocator[t25CostPerTile];
            mnt.cost = 120;
            // The medium mount has rate 24 and mountType m_e, with the same pivot, offset and cost
            // as the small one.
            mnt.rate = 24;
            mnt.pivotX = 0;
            mnt.pivotY = 5;
            mnt.offset = new Vector2(1, 6);
            mnt.toolTip = "Medium Energy Turret Mount";
            mnt.techLevel = 2;
            mnt.usesAmmo = false;
            mnt.tileSheet = 0;
            mnt.mountType = MountType.m_e;
            descript = new ToolTip();
            descript.tip = "Medium Energy Mount";
            descript.description = "A rotating mount point for medium turrets. This one has charging facilities for weapons that consume " +
                "pure plasma energy. Contains the actuator for rotation, but needs additional tracks to operate.";
            descript.cost = mnt.cost.ToString();
            mnt.tip = descript;
            num = 0;
            mnt.track[num] = new TurretTrackLocator();
            // The medium loop is wider. Its extreme points are (13, 7) and (13, 8), (2, 19) and
            // (1, 19), and (-10, 8) and (-10, 7). It starts at (2, -4) and ends at (1, -4).
            mnt.track[num].X = 2;
            mnt.track[num].Y = -4;
            mnt.track[num].Sequence = 0;
            mnt.track[num].U = -(float)Math.PI;
            mnt.track[num].V = -(float)Math.PI * 7 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 9;
            mnt.track[num].Y = -1;
            mnt.track[num].Sequence = 1;
            mnt.track[num].U = -(float)Math.PI * 7 / 8;
            mnt.track[num].V = -(float)Math.PI * 3 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 10;
            mnt.track[num].Y = 0;
            mnt.track[num].Sequence = 2;
            mnt.track[num].U = -(float)Math.PI * 3 / 4;
            mnt.track[num].V = -(float)Math.PI * 5 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 13;
            mnt.track[num].Y = 7;
            mnt.track[num].Sequence = 3;
            mnt.track[num].U = -(float)Math.PI * 5 / 8;
            mnt.track[num].V = -(float)Math.PI * 1 / 2;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 13;
            mnt.track[num].Y = 8;
            mnt.track[num].Sequence = 4;
            mnt.track[num].U = -(float)Math.PI * 1 / 2;
            mnt.track[num].V = -(float)Math.PI * 3 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 10;
            mnt.track[num].Y = 15;
            mnt.track[num].Sequence = 5;
            mnt.track[num].U = -(float)Math.PI * 3 / 8;
            mnt.track[num].V = -(float)Math.PI * 1 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 9;
            mnt.track[num].Y = 16;
            mnt.track[num].Sequence = 6;
            mnt.track[num].U = -(float)Math.PI * 1 / 4;
            mnt.track[num].V = -(float)Math.PI * 1 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 2;
            mnt.track[num].Y = 19;
            mnt.track[num].Sequence = 7;
            mnt.track[num].U = -(float)Math.PI * 1 / 8;
            mnt.track[num].V = 0f;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 1;
            mnt.track[num].Y = 19;
            mnt.track[num].Sequence = 8;
            mnt.track[num].U = 0;
            mnt.track[num].V = (float)Math.PI * 1 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -6;
            mnt.track[num].Y = 16;
            mnt.track[num].Sequence = 9;
            mnt.track[num].U = (float)Math.PI * 1 / 8;
            mnt.track[num].V = (float)Math.PI * 1 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -7;
            mnt.track[num].Y = 15;
            mnt.track[num].Sequence = 10;
            mnt.track[num].U = (float)Math.PI * 1 / 4;
            mnt.track[num].V = (float)Math.PI * 3 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -10;
            mnt.track[num].Y = 8;
            mnt.track[num].Sequence = 11;
            mnt.track[num].U = (float)Math.PI * 3 / 8;
            mnt.track[num].V = (float)Math.PI * 1 / 2;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -10;
            mnt.track[num].Y = 7;
            mnt.track[num].Sequence = 12;
            mnt.track[num].U = (float)Math.PI * 1 / 2;
            mnt.track[num].V = (float)Math.PI * 5 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -7;
            mnt.track[num].Y = 0;
            mnt.track[num].Sequence = 13;
            mnt.track[num].U = (float)Math.PI * 5 / 8;
            mnt.track[num].V = (float)Math.PI * 3 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -6;
            mnt.track[num].Y = -1;
            mnt.track[num].Sequence = 14;
            mnt.track[num].U = (float)Math.PI * 3 / 4;
            mnt.track[num].V = (float)Math.PI * 7 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 1;
            mnt.track[num].Y = -4;
            mnt.track[num].Sequence = 15;
            mnt.track[num].U = (float)Math.PI * 7 / 8;
            mnt.track[num].V = (float)Math.PI;
            // The medium mount is deprecated after registration, and so is the large one below.
            addModule(cellData, mnt);
            deprecate(cellData);

            cellData.G = 224;
            tileData = buildMod(cellData, modsData);
            mnt = new PoweredTurretMount(tileData);
            mnt.track = new TurretTrackLocator[t25CostPerTile];
            mnt.cost = 120;
            // The large mount has rate 44, pivot (2, 10) and offset (2, 10), so here the pivot and
            // the offset point are the same.
            mnt.rate = 44;
            mnt.pivotX = 2;
            mnt.pivotY = 10;
            mnt.offset = new Vector2(2, 10);
            mnt.usesAmmo = false;
            mnt.tileSheet = 0;
            mnt.mountType = MountType.l_e;
            descript = new ToolTip();
            descript.tip = "Large Energy Mount";
            // techLevel is written between two descript lines, but the order has no effect because
            // descript does not read it.
            mnt.techLevel = 2;
            descript.description = "A rotating mount point for large turrets. This one has charging facilities for weapons that consume " +
                "pure plasma energy. Contains the actuator for rotation, but needs additional tracks to operate.";
            descript.cost = mnt.cost.ToString();
            mnt.tip = descript;
            num = 0;
            mnt.track[num] = new TurretTrackLocator();
            // The large loop's extreme points are (19, 10) and (19, 11), (3, 27) and (2, 27), and
            // (-14, 11) and (-14, 10). It runs from (3, -6) back to (2, -6).
            mnt.track[num].X = 3;
            mnt.track[num].Y = -6;
            mnt.track[num].Sequence = 0;
            mnt.track[num].U = -(float)Math.PI;
            mnt.track[num].V = -(float)Math.PI * 7 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 14;
            mnt.track[num].Y = -2;
            mnt.track[num].Sequence = 1;
            mnt.track[num].U = -(float)Math.PI * 7 / 8;
            mnt.track[num].V = -(float)Math.PI * 3 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 15;
            mnt.track[num].Y = -1;
            mnt.track[num].Sequence = 2;
            mnt.track[num].U = -(float)Math.PI * 3 / 4;
            mnt.track[num].V = -(float)Math.PI * 5 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 19;
            mnt.track[num].Y = 10;
            mnt.track[num].Sequence = 3;
            mnt.track[num].U = -(float)Math.PI * 5 / 8;
            mnt.track[num].V = -(float)Math.PI * 1 / 2;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 19;
            mnt.track[num].Y = 11;
            mnt.track[num].Sequence = 4;
            mnt.track[num].U = -(float)Math.PI * 1 / 2;
            mnt.track[num].V = -(float)Math.PI * 3 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 15;
            mnt.track[num].Y = 22;
            mnt.track[num].Sequence = 5;
            mnt.track[num].U = -(float)Math.PI * 3 / 8;
            mnt.track[num].V = -(float)Math.PI * 1 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 14;
            mnt.track[num].Y = 23;
            mnt.track[num].Sequence = 6;
            mnt.track[num].U = -(float)Math.PI * 1 / 4;
            mnt.track[num].V = -(float)Math.PI * 1 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 3;
            mnt.track[num].Y = 27;
            mnt.track[num].Sequence = 7;
            mnt.track[num].U = -(float)Math.PI * 1 / 8;
            mnt.track[num].V = 0f;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 2;
            mnt.track[num].Y = 27;
            mnt.track[num].Sequence = 8;
            mnt.track[num].U = 0;
            mnt.track[num].V = (float)Math.PI * 1 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -9;
            mnt.track[num].Y = 23;
            mnt.track[num].Sequence = 9;
            mnt.track[num].U = (float)Math.PI * 1 / 8;
            mnt.track[num].V = (float)Math.PI * 1 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -10;
            mnt.track[num].Y = 22;
            mnt.track[num].Sequence = 10;
            mnt.track[num].U = (float)Math.PI * 1 / 4;
            mnt.track[num].V = (float)Math.PI * 3 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -14;
            mnt.track[num].Y = 11;
            mnt.track[num].Sequence = 11;
            mnt.track[num].U = (float)Math.PI * 3 / 8;
            mnt.track[num].V = (float)Math.PI * 1 / 2;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -14;
            mnt.track[num].Y = 10;
            mnt.track[num].Sequence = 12;
            mnt.track[num].U = (float)Math.PI * 1 / 2;
            mnt.track[num].V = (float)Math.PI * 5 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -10;
            mnt.track[num].Y = -1;
            mnt.track[num].Sequence = 13;
            mnt.track[num].U = (float)Math.PI * 5 / 8;
            mnt.track[num].V = (float)Math.PI * 3 / 4;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = -9;
            mnt.track[num].Y = -2;
            mnt.track[num].Sequence = 14;
            mnt.track[num].U = (float)Math.PI * 3 / 4;
            mnt.track[num].V = (float)Math.PI * 7 / 8;
            num++;
            mnt.track[num] = new TurretTrackLocator();
            mnt.track[num].X = 2;
            mnt.track[num].Y = -6;
            mnt.track[num].Sequence = 15;
            mnt.track[num].U = (float)Math.PI * 7 / 8;
            mnt.track[num].V = (float)Math.PI;
            addModule(cellData, mnt);
            deprecate(cellData);
            #endregion

            #region Tier 2.5 Structures (Powered)
            // The Tier 2.5 powered structures continue under B = 25 with G from 225. Each set
            // moves celld2 to its first key.
            cellData.G = 225;
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            EnergyUseActivate crt = new EnergyUseActivate(tileData);
            // dg still refers to the last Diggable built above. Its tiles.Length therefore sets
            // the price here and in the later cost formulas that read dg.tiles.Length.
            crt.cost = 90 * dg.tiles.Length;
            crt.toolTip = "Distrotion field";
            crt.tileSheet = 0;
            // animIndex 23 is set on all four distortion pieces. The base piece sets it before
            // rate and the others after, which makes no difference.
            crt.animIndex = 23;
            // rate takes tier1EngineOutputTechRatio instead of a literal value.
            crt.rate = tier1EngineOutputTechRatio;
            crt.capacity = 100;
            // capacity and useCost are both 100, so one activation spends the full store.
            crt.useCost = 100;
            crt.techLevel = 2;
            // spellID 30 is shared by the whole distortion set, so all four pieces carry the same
            // spell number.
            crt.spellID = 30;
            descript = new ToolTip();
            descript.tip = "Distrotion field generator";
            descript.description = "Because we live our entire lives in a 2 dimensional world it can be very difficult to " +
                "imagine the implications of movement in a 3rd spatial dimension, however our best scientists assure us that a 3rd dimension does indeed exist. In fact, to prove it, " +
                "they invented this fabulous device which can move your ship slightly into or out of what they refer to as the Z dimension. " +
                "The practical application, as it turns out, is that while the thing is active incoming bullets will sometimes pass directly through you, as if you had moved out of the way in a direction that nobody can perceive.";
            // The duration and charge stats are fixed strings and are not computed from rate,
            // capacity or useCost.
            descript.addStat("Dodge aura duration", "10 sec", false);
            descript.addStat("Stored charges", "1", false);
            descript.cost = crt.cost.ToString();
            // botRightText and tierIcontype are set together here: "Tier 2" with TierIcon.tier2.
            descript.botRightText = "Tier 2";
            descript.tierIcontype = TierIcon.tier2;
            crt.tip = descript;
            addModule(cellData, celld2, crt);

            cellData.G = 226;
            tileData = buildMod(celld2, modsData);
            crt = new EnergyUseActivate(tileData);
            crt.cost = 90 * dg.tiles.Length;
            crt.toolTip = "Distrotion";
            crt.tileSheet = 0;
            crt.rate = tier1EngineOutputTechRatio;
            crt.capacity = 100;
            crt.useCost = 100;
            crt.animIndex = 23;
            crt.techLevel = 2;
            crt.spellID = 30;
            // The follow-up distortion pieces repeat every gameplay field of the base piece but
            // set no tip.
            addModule(cellData, celld2, crt, 1);

            cellData.G = 227;
            tileData = buildMod(celld2, modsData);
            crt = new EnergyUseActivate(tileData);
            crt.cost = 90 * dg.tiles.Length;
            crt.toolTip = "Distrotion";
            crt.tileSheet = 0;
            crt.rate = tier1EngineOutputTechRatio;
            crt.capacity = 100;
            crt.animIndex = 23;
            crt.useCost = 100;
            crt.techLevel = 2;
            crt.spellID = 30;
            addModule(cellData, celld2, crt, 2);

            cellData.G = 228;
            tileData = buildMod(celld2, modsData);
            crt = new EnergyUseActivate(tileData);
            crt.cost = 90 * dg.tiles.Length;
            crt.toolTip = "Distrotion";
            crt.tileSheet = 0;
            crt.rate = tier1EngineOutputTechRatio;
            crt.capacity = 100;
            crt.animIndex = 23;
            crt.useCost = 100;
            crt.techLevel = 2;
            crt.spellID = 30;
            addModule(cellData, celld2, crt, 3);

            cellData.G = 229;
            // celld2 moves to G = 229 for the retargeting pair.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            EnergyUseActivate torp = new EnergyUseActivate(tileData);
            torp.cost = 90 * dg.tiles.Length;
            torp.tileSheet = 0;
            torp.spellID = 19;
            // useCost and capacity are both 200, so a single activation uses the whole store.
            torp.useCost = 200;
            torp.capacity = 200;
            torp.techLevel = 2;
            torp.rate = 25;
            torp.toolTip = "Retargeting array";
            descript = new ToolTip();
            descript.tip = "Missile control";
            descript.description = "System that can retarget missiles mid flight, use mouse over activation to pick new target";
            descript.cost = torp.cost.ToString();
            // The cooldown is read from the static RetargetSpell.cooldownTime when the catalogue
            // loads.
            descript.addStat("Cooldown", RetargetSpell.cooldownTime.ToString() + "/s", false);
            torp.tip = descript;
            addModule(cellData, celld2, torp);
            cellData.G = 230;
            tileData = buildMod(celld2, modsData);
            torp = new EnergyUseActivate(tileData);
            torp.cost = 90 * dg.tiles.Length;
            torp.tileSheet = 0;
            torp.spellID = 19;
            torp.useCost = 200;
            torp.capacity = 200;
            torp.techLevel = 2;
            torp.rate = 25;
            torp.toolTip = "Retargeting";
            // The follow-up retargeting piece copies every field except the tooltip text and tip.
            addModule(cellData, celld2, torp, 1);

            cellData.G = 231;
            // celld2 moves to G = 231 for the hadron pair.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            EnergyUseActivate emp = new EnergyUseActivate(tileData);
            // Hadron pieces cost 120 per dg tile, against 90 for distortion and retargeting. For
            // example, a 10-tile dg makes them 1200 and 900.
            emp.cost = 120 * dg.tiles.Length;
            emp.tileSheet = 0;
            emp.animIndex = 22;
            emp.spellID = 16;
            // capacity 4000 holds two activations at useCost 2000.
            emp.useCost = 2000;
            emp.capacity = 4000;
            emp.techLevel = 3;
            emp.rate = 15;
            emp.toolTip = "Hadron teleport";
            descript = new ToolTip();
            descript.tip = "Hadron convertor";
            descript.description = "To Do";
            // This tooltip shows dg.cost, which is 0 from the ore blocks, and not emp.cost.
            descript.cost = dg.cost.ToString();
            // The activation cost shown is half the storage. For example, 4000 / 2 = 2000, which
            // matches useCost.
            descript.addStat("Activation cost", (emp.capacity / 2).ToString(), false);
            descript.addStat("Storage", emp.capacity.ToString(), false);
            emp.tip = descript;
            addModule(cellData, celld2, emp);
            cellData.G = 232;
            tileData = buildMod(celld2, modsData);
            emp = new EnergyUseActivate(tileData);
            emp.cost = 120 * dg.tiles.Length;
            emp.tileSheet = 0;
            emp.animIndex = 22;
            emp.spellID = 16;
            emp.useCost = 2000;
            emp.capacity = 4000;
            emp.techLevel = 3;
            emp.rate = 15;
            emp.toolTip = "Hadron convertor";
            addModule(cellData, celld2, emp, 1);

            cellData.G = 233;
            celld2 = cellData;
            // buildMod is passed cellData here instead of celld2, but both hold G = 233 after the
            // assignment above, so the tiles are the same.
            tileData = buildMod(cellData, modsData);
            DistantAoE area = new DistantAoE(tileData);
            // The price is 30 per dg tile, a quarter of the hadron rate. For example, 10 dg tiles
            // cost 300.
            area.cost = 30 * dg.tiles.Length;
            area.tileSheet = 0;
            area.toolTip = "Tachyon Burst ECM";
            area.rate = 12;
            area.capacity = 2250;
            // A single use drains the whole store. At rate 12 the tooltip reports 60 per second,
            // so an empty store takes 2250 / 60 = 37.5 seconds to refill.
            area.useCost = area.capacity;
            area.techLevel = 2;
            area.spellID = 25;
            descript = new ToolTip();
            descript.tip = "Tachyon Burst ECM";
            descript.description = "Named after the hypothetical particle that always moves faster than the speed of light, the Tachyon brand burst-flavor ECM doesn't do anything of the sort. Using informational wave packets which travel entirely slower than the speed of light, this device can cause any targeting computer to be temporarily distracted by the smooth refreshing flavor of Burst brand chewing gum for robots. The Burst of flavor that no AI can resist! Robots love it, targeting computers do not.";
            descript.cost = area.cost.ToString();
            // Jamming strength, range and delay are literal text. Only the use cost, recharge and
            // capacity stats come from fields.
            descript.addStat("Jamming strength", "250 000", true);
            descript.addStat("Range", "1200m", false);
            descript.addStat("Delay", "3s", false);
            descript.addStat("Use Cost", area.useCost.ToString(), false);
            descript.addStat("Recharge rate", (area.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", area.capacity.ToString(), false);
            // The "Use Cost" stat is also added six lines earlier, so the tooltip will list it
            // twice.
            descript.addStat("Use Cost", area.useCost.ToString(), false);
            area.tip = descript;
            addModule(cellData, celld2, area);
            // Tachyon Burst is a single key. No follow-up pieces are registered with G = 233 as
            // their base.
            deprecate(cellData);

            // Torpedos
            float torpStoreIncTemp = 200;
            // The key jumps from G = 233 to 237. Nothing in this method is registered under G =
            // 234 to 236 with B = 25.
            cellData.G = 237;
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            FissionTorpedos habs = new FissionTorpedos(tileData);
            habs.cost = 120 * dg.tiles.Length;
            habs.tileSheet = 0;
            habs.toolTip = "Fusion Torpedo Launcher";
            habs.rate = 20;
            habs.capacity = torpStoreIncTemp;
            // useCost equals capacity, so one launch drains 200. At the recharge shown as 20 * 5 =
            // 100/s, an empty store refills in 2 seconds.
            habs.useCost = habs.capacity;
            habs.techLevel = 2;
            habs.spellID = 18;
            descript = new ToolTip();
            descript.tip = "Fusion Torpedo Launcher";
            descript.description = "";
            descript.cost = habs.cost.ToString();
            // The range is written as the sum 1200 + 1000, which displays as "2200m".
            descript.addStat("Range", (1200 + 1000).ToString() + "m", true);
            // This addStat call takes a fourth boolean argument. No other call in the method does.
            descript.addStat("Arming time", "3s", false, true);
            descript.addStat("Recharge rate", (habs.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", habs.capacity.ToString(), false);
            descript.addStat("Use Cost", habs.useCost.ToString(), false);
            habs.tip = descript;
            // The base torpedo is registered under G = 237 with celld2 as its base key. No
            // deprecate follows any of the four torpedo pieces.
            addModule(cellData, celld2, habs);

            cellData.G = 238;
            tileData = buildMod(celld2, modsData);
            habs = new FissionTorpedos(tileData);
            habs.cost = 120 * dg.tiles.Length;
            habs.tileSheet = 0;
            // The follow-up torpedo pieces use spellID 26, while the base piece uses 18.
            habs.spellID = 26;
            habs.rate = 20;
            habs.capacity = torpStoreIncTemp;
            habs.useCost = habs.capacity;
            habs.techLevel = 2;
            habs.toolTip = "Fusion Torpedo Launcher";
            addModule(cellData, celld2, habs, 1);

            cellData.G = 239;
            tileData = buildMod(celld2, modsData);
            habs = new FissionTorpedos(tileData);
            habs.cost = 120 * dg.tiles.Length;
            habs.tileSheet = 0;
            habs.spellID = 26;
            habs.rate = 20;
            habs.capacity = torpStoreIncTemp;
            habs.useCost = habs.capacity;
            habs.techLevel = 2;
            habs.toolTip = "Fusion Torpedo Launcher";
            addModule(cellData, celld2, habs, 2);

            cellData.G = 240;
            tileData = buildMod(celld2, modsData);
            habs = new FissionTorpedos(tileData);
            habs.cost = 120 * dg.tiles.Length;
            habs.tileSheet = 0;
            habs.spellID = 26;
            habs.rate = 20;
            habs.capacity = torpStoreIncTemp;
            habs.useCost = habs.capacity;
            habs.techLevel = 2;
            habs.toolTip = "Fusion Torpedo Launcher";
            addModule(cellData, celld2, habs, 3);

            // LRD
            cellData.G = 241;
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            LRDSystem blast = new LRDSystem(tileData);
            blast.cost = 30 * dg.tiles.Length;
            blast.tileSheet = 0;
            blast.toolTip = "LRDS - Fusion charge";
            // The recharge shows as 40 * 5 = 200/s, so the store of 200 refills in 1 second after
            // a use that spends all of it.
            blast.rate = 40;
            blast.capacity = 200;
            blast.useCost = blast.capacity;
            blast.techLevel = 2;
            // The two LRD pieces differ in spell number: 17 for the fusion charge and 22 for the
            // mines.
            blast.spellID = 17;
            descript = new ToolTip();
            descript.tip = "LRDS - Fusion charge";
            descript.description = "The long range delivery subsystem was originally designed for the modern spacefaring consumer who owns their " +
                                    "own spaceship and has a need for flinging all manner of things out of it. " +
                                    "This specialized version of the LRDS has been customized to fling fusion charged canisters which detonate " +
                                    "into spectacular fireballs after reaching their destination. Their area of effect " +
                                    "makes them excellent for removing paint from larger ships, or reminding smaller ships " +
                                    "that you would like them to go away now.";
            descript.addStat("Payload", "Fusion warhead", false);
            descript.addStat("Recharge rate", (blast.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", blast.capacity.ToString(), false);
            descript.addStat("Use Cost", blast.useCost.ToString(), false);
            descript.cost = blast.cost.ToString();
            blast.tip = descript;
            // This uses the two-argument addModule even though celld2 was set. This LRD piece and
            // the next are registered as standalone modules, not as a base and its follow-up
            // pieces.
            addModule(cellData, blast);
            deprecate(cellData);

            cellData.G = 242;
            // The tiles come from celld2 (G=241), and the key is G=242.
            tileData = buildMod(celld2, modsData);
            blast = new LRDSystem(tileData);
            blast.cost = 30 * dg.tiles.Length;
            blast.tileSheet = 0;
            blast.toolTip = "LRDS - Remote mines";
            blast.rate = 40;
            // The mine store is ten times the charge store, 2000 against 200, so at the same 200/s
            // it takes 10 seconds to refill.
            blast.capacity = 2000;
            blast.useCost = blast.capacity;
            blast.techLevel = 2;
            blast.spellID = 22;
            descript = new ToolTip();
            descript.tip = "LRDS - Remote mines";
            descript.description = "";
            descript.addStat("Payload", "Mine field", false);
            descript.addStat("Recharge rate", (blast.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", blast.capacity.ToString(), false);
            descript.addStat("Use Cost", blast.useCost.ToString(), false);
            descript.cost = blast.cost.ToString();
            blast.tip = descript;
            addModule(cellData, blast);
            deprecate(cellData);

            cellData.G = 244;
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            // grav is a new variable here and is reused later for the mining tractors.
            ChanneledDebuff grav = new ChanneledDebuff(tileData);
            grav.cost = 30 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Graviton Web G-46";
            // The tooltip shows a recharge of 4 * 5 = 20/s and a use cost of 2/s. Capacity 20 is
            // listed as is.
            grav.rate = 4;
            grav.capacity = 20;
            grav.useCost = 2;
            grav.techLevel = 2;
            grav.spellID = 40;
            descript = new ToolTip();
            descript.tip = "Graviton Web G-46";
            // Concatenating 850 with "m" gives the string "850m". The range is not taken from any
            // field.
            descript.addStat("Range", 850 + "m", true);
            descript.addStat("Speed multi", "0.9", false);
            descript.addStat("Recharge rate", (grav.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", grav.capacity.ToString(), false);
            descript.addStat("Use Cost", grav.useCost.ToString() + "/s", false);
            descript.description = "Have you noticed your bones not being crushed under the high g-forces of " +
                "modern interstellar travel? Then your ship is probably equipped with modules using Graviton brand " +
                "inertial dampening subsystems! Ever willing to capitalize on the shortcomings of their top earning " +
                "product, Graviton Inc also sells the \"Web\" line of inertial dampening jammers to their partners in " +
                "the law enforcement, military, and freelance annoying jerks industries. " +
                "Remember: disabled inertial dampeners means disabled travel drive.";
            descript.cost = grav.cost.ToString();
            grav.tip = descript;
            // Graviton Web is registered with celld2 as its base but has no follow-up pieces, and
            // it is deprecated right after.
            addModule(cellData, celld2, grav);
            deprecate(cellData);
            #endregion

            #region Tier 2.5
            cellData.G = 245;
            // The ion controller set spans G = 245 to 248 under B = 25.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            cont = new BeamController(tileData);
            cont.tileSheet = 0;
            cont.fireType = FireType.ion;
            cont.toolTip = "beam controller";
            // All four ion controllers cost 200000 and use animIndex 25 and techLevel 3.
            cont.cost = 200000;
            cont.animIndex = 25;
            cont.techLevel = 3;
            // Unlike the other sets, every ion piece builds its own detailed ToolTip. The base has
            // 140 damage, 700 m and energy arcs; the first follow-up has 90, 740 m and none; the
            // last two have 140, 700 m and lightning arcs.
            descript = new ToolTip();
            descript.tip = "Ion Beam Controller";
            descript.botRightText = "Tier 2.5";
            descript.tierIcontype = TierIcon.tier25;
            descript.botLeftText = "SSC Cult of Eclipse";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.cost = cont.cost.ToString();
            descript.addStat("Damage", "140", true);
            descript.addStat("Range", "700 m", false);
            descript.addStat("Energy Cost", "High", false);
            descript.addStat("Secondary effect", "Energy arcs", false);
            cont.tip = descript;
            addModule(cellData, celld2, cont);

            cellData.G = 246;
            tileData = buildMod(celld2, modsData);
            cont = new BeamController(tileData);
            cont.tileSheet = 0;
            cont.fireType = FireType.ion;
            cont.toolTip = "beam controller";
            cont.cost = 200000;
            cont.animIndex = 25;
            cont.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Ion Beam Controller";
            descript.botRightText = "Tier 2.5";
            descript.tierIcontype = TierIcon.tier25;
            descript.botLeftText = "SSC Cult of Eclipse";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.cost = cont.cost.ToString();
            descript.addStat("Damage", "90", true);
            descript.addStat("Range", "740 m", false);
            descript.addStat("Energy Cost", "High", false);
            descript.addStat("Secondary effect", "None", false);
            cont.tip = descript;
            addModule(cellData, celld2, cont, 1);

            cellData.G = 247;
            tileData = buildMod(celld2, modsData);
            cont = new BeamController(tileData);
            cont.tileSheet = 0;
            cont.fireType = FireType.ion;
            cont.toolTip = "beam controller";
            cont.cost = 200000;
            cont.animIndex = 25;
            cont.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Ion Beam Controller";
            descript.botRightText = "Tier 2.5";
            descript.tierIcontype = TierIcon.tier25;
            descript.botLeftText = "SSC Cult of Eclipse";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.cost = cont.cost.ToString();
            descript.addStat("Damage", "140", true);
            descript.addStat("Range", "700 m", false);
            descript.addStat("Energy Cost", "High", false);
            descript.addStat("Secondary effect", "Lightning arcs", false);
            cont.tip = descript;
            addModule(cellData, celld2, cont, 2);

            cellData.G = 248;
            tileData = buildMod(celld2, modsData);
            cont = new BeamController(tileData);
            cont.tileSheet = 0;
            cont.fireType = FireType.ion;
            cont.toolTip = "beam controller";
            cont.cost = 200000;
            cont.animIndex = 25;
            cont.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Ion Beam Controller";
            descript.botRightText = "Tier 2.5";
            descript.tierIcontype = TierIcon.tier25;
            descript.botLeftText = "SSC Cult of Eclipse";
            descript.description = "This is a beam controller, think of it as a computer " +
                "that allows you to fire a specific beam type from your emitters. You can place console connectors " +
                "next to it to assign this beam type to a console, but in order to actually fire the beam you will " +
                "need emitters with sufficient energy.";
            descript.cost = cont.cost.ToString();
            descript.addStat("Damage", "140", true);
            descript.addStat("Range", "700 m", false);
            descript.addStat("Energy Cost", "High", false);
            descript.addStat("Secondary effect", "Lightning arcs", false);
            cont.tip = descript;
            // cont is left pointing at the G = 248 controller after this call.
            addModule(cellData, celld2, cont, 3);
            #endregion

            //CoOp cloning
            cellData.G = 249;
            // celld2 is set to the vat's key, but buildMod reads cellData, which holds the same
            // colour.
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            CloningVat tmp = new CloningVat(tileData);
            // spawnOffset (16, 179) is the only spawnOffset set in this method.
            tmp.spawnOffset = new Vector2(16, 179);
            // The cost is 8 per tile of the vat's own footprint, and not of dg.
            tmp.cost = 8 * tileData.Length;
            tmp.toolTip = "Cloning vat.";
            tmp.tileSheet = 0;
            tmp.animIndex = 26;
            addModule(cellData, celld2, tmp);

            //CoOp Miner ship
            cellData.B = 26; cellData.G = 0;
            // The miner-ship modules start a new family, B = 26, with G counting from 0.
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            Anchor mine = new Anchor(tileData);
            // Anchors cost 8 per tile of their own footprint, like the cloning vat. For example,
            // 20 tiles cost 160.
            mine.cost = 8 * tileData.Length;
            mine.toolTip = "Mining Anchorn";
            mine.tileSheet = 0;
            mine.animIndex = 27;
            // The mining anchor uses spellID 43 and animIndex 27, and the siege anchor uses 44 and
            // 28.
            mine.spellID = 43;
            descript = new ToolTip();
            descript.tip = "Mining Anchorn";
            descript.botRightText = "Tier 2";
            descript.tierIcontype = TierIcon.tier25;
            descript.botLeftText = "Goliath Industeries";
            descript.description = "Activated module designed to improve mining yield while immobilizing the ship.";
            // The displayed cost is taken from cont, the last ion beam controller, and not from
            // mine.
            descript.cost = cont.cost.ToString();
            // Both anchors list "Enables siege" first with the flag true. The stats after it are
            // flagged false.
            descript.addStat("Enables siege", "True", true);
            descript.addStat("Yield bonus", "20", false);
            mine.tip = descript;
            addModule(cellData, celld2, mine);

            cellData.G = 1;
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            mine = new Anchor(tileData);
            mine.cost = 8 * tileData.Length;
            mine.toolTip = "Siege Anchorn";
            mine.tileSheet = 0;
            mine.animIndex = 28;
            mine.spellID = 44;
            descript = new ToolTip();
            descript.tip = "Siege Anchorn";
            descript.botRightText = "Tier 2";
            descript.tierIcontype = TierIcon.tier25;
            descript.botLeftText = "SSC Spearhead";
            descript.description = "Activated module designed to improve weapon parameters while immobilizing the ship.";
            descript.cost = cont.cost.ToString();
            descript.addStat("Enables siege", "True", true);
            descript.addStat("Range multiplier", "1.2x", false);
            descript.addStat("Spread multiplier", "0.8x", false);
            mine.tip = descript;
            // Each anchor is its own base: celld2 is reset for each one, and neither has follow-up
            // pieces.
            addModule(cellData, celld2, mine);

            cellData.G = 2;
            celld2 = cellData;
            // One Storage of 8*4 = 32 is created here and assigned to all four cargo bay pieces.
            // They all share the same object, so any change through one is seen by all four.
            Storage inv = new Storage(8*4, 8, 4);
            tileData = buildMod(celld2, modsData);
            CargoBay cogo = new CargoBay(tileData);
            // Cargo bays cost 10 per dg tile and not per tile of their own footprint.
            cogo.cost = 10 * dg.tiles.Length;
            cogo.tileSheet = 0;
            cogo.storage = inv;
            cogo.toolTip = "Large Cargo Bay";
            // miningBonus 0.05 is set on all four cargo pieces.
            cogo.miningBonus = 0.05f;
            descript = new ToolTip();
            descript.tip = "Large Cargo Bay";
            descript.description = "A room for storing all of your stuff. Can also be used for storing other people's stuff.";
            descript.cost = cogo.cost.ToString();
            cogo.tip = descript;
            cogo.techLevel = 2;
            // Only the base cargo bay gets a detailed tooltip. The three follow-ups, G = 3 to 5,
            // share its tiles through celld2.
            addModule(cellData, celld2, cogo);

            cellData.G = 3;
            tileData = buildMod(celld2, modsData);
            cogo = new CargoBay(tileData);
            cogo.cost = 10 * dg.tiles.Length;
            cogo.tileSheet = 0;
            cogo.storage = inv;
            cogo.toolTip = "Large Cargo Bay";
            cogo.miningBonus = 0.05f;
            cogo.techLevel = 2;
            addModule(cellData, celld2, cogo, 1);

            cellData.G = 4;
            tileData = buildMod(celld2, modsData);
            cogo = new CargoBay(tileData);
            cogo.cost = 10 * dg.tiles.Length;
            cogo.tileSheet = 0;
            cogo.storage = inv;
            cogo.toolTip = "Large Cargo Bay";
            cogo.miningBonus = 0.05f;
            cogo.techLevel = 2;
            addModule(cellData, celld2, cogo, 2);

            cellData.G = 5;
            tileData = buildMod(celld2, modsData);
            cogo = new CargoBay(tileData);
            cogo.cost = 10 * dg.tiles.Length;
            cogo.tileSheet = 0;
            cogo.storage = inv;
            cogo.toolTip = "Large Cargo Bay";
            cogo.miningBonus = 0.05f;
            cogo.techLevel = 2;
            addModule(cellData, celld2, cogo, 3);
            //Mining tractors
            cellData.G = 8;
            // celld2 moves to G = 8 for the large tractor set, which covers G = 8 to 11.
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            grav = new ChanneledDebuff(tileData);
            // The base tractor costs 30 per dg tile and each follow-up 10, so a 10-tile dg makes
            // them 300 and 100.
            grav.cost = 30 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            // The recharge shows as 8 * 5 = 40/s, equal to capacity 40, and the use cost as 4.
            grav.rate = 8;
            grav.capacity = 40;
            grav.useCost = 4;
            grav.techLevel = 2;
            // spellID 42 is set on the large base tractor only. The small set's base uses 41.
            grav.spellID = 42;
            descript = new ToolTip();
            descript.tip = "Tractor Field large";
            descript.description = "";
            descript.addStat("Range", 850 + "m", true);
            descript.addStat("Recharge rate", (grav.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", grav.capacity.ToString(), false);
            descript.addStat("Use Cost", grav.useCost.ToString(), false);
            descript.cost = grav.cost.ToString();
            grav.tip = descript;
            addModule(cellData, celld2, grav);

            cellData.G = 9;
            tileData = buildMod(celld2, modsData);
            grav = new ChanneledDebuff(tileData);
            // The follow-up tractor pieces set only cost, tileSheet, toolTip and techLevel. rate,
            // capacity, useCost and spellID keep whatever ChanneledDebuff gives them by default.
            grav.cost = 10 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            grav.techLevel = 2;
            addModule(cellData, celld2, grav, 1);

            cellData.G = 10;
            tileData = buildMod(celld2, modsData);
            grav = new ChanneledDebuff(tileData);
            grav.cost = 10 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            grav.techLevel = 2;
            addModule(cellData, celld2, grav, 2);

            cellData.G = 11;
            tileData = buildMod(celld2, modsData);
            grav = new ChanneledDebuff(tileData);
            grav.cost = 10 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            grav.techLevel = 2;
            addModule(cellData, celld2, grav, 3);

            cellData.G = 14;
            // celld2 moves to G = 14 for the small tractor set.
            celld2 = cellData;
            tileData = buildMod(cellData, modsData);
            grav = new ChanneledDebuff(tileData);
            grav.cost = 30 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field small";
            grav.rate = 8;
            grav.capacity = 40;
            grav.useCost = 4;
            grav.techLevel = 2;
            // The small tractor copies the large one's rate, capacity and useCost and differs only
            // in spellID, 41 instead of 42.
            grav.spellID = 41;
            descript = new ToolTip();
            descript.tip = "Tractor Field large";
            descript.description = "";
            descript.addStat("Range", 850 + "m", true);
            descript.addStat("Recharge rate", (grav.rate * 5).ToString() + "/s", false);
            descript.addStat("Capacity", grav.capacity.ToString(), false);
            descript.addStat("Use Cost", grav.useCost.ToString(), false);
            descript.cost = grav.cost.ToString();
            grav.tip = descript;
            addModule(cellData, celld2, grav);

            cellData.G = 15;
            tileData = buildMod(celld2, modsData);
            grav = new ChanneledDebuff(tileData);
            grav.cost = 10 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            grav.techLevel = 2;
            addModule(cellData, celld2, grav, 1);

            // G comes from t25CostPerTile and not from a literal. The piece is registered under
            // whatever G that gives, with the trailing number 2 in the small tractor set.
            cellData.G = t25CostPerTile;
            tileData = buildMod(celld2, modsData);
            grav = new ChanneledDebuff(tileData);
            grav.cost = 10 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            grav.techLevel = 2;
            addModule(cellData, celld2, grav, 2);

            cellData.G = 17;
            tileData = buildMod(celld2, modsData);
            grav = new ChanneledDebuff(tileData);
            grav.cost = 10 * dg.tiles.Length;
            grav.tileSheet = 0;
            grav.toolTip = "Tractor Field large";
            grav.techLevel = 2;
            addModule(cellData, celld2, grav, 3);

            // G comes from t3CostPerTile and not from a literal. This gives the first Tier 2.5
            // structure key, which is its own base.
            cellData.G = t3CostPerTile;
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            struc = new Structure(tileData);
            // The integrity grows with the square of the footprint. For example, 10 tiles give (25
            // + 10) * 10 = 350.
            struc.integrityAdded = (uint)((25 + tileData.Length) * tileData.Length);
            // The plain toolTip is built after integrityAdded is set, so it shows the computed
            // value.
            struc.toolTip = "Provides " + struc.integrityAdded + " structural integrity.";
            // The cost is 6 per tile. For example, 10 tiles cost 60 for 350 integrity.
            struc.cost = 6 * tileData.Length;
            struc.tileSheet = 0;
            descript = new ToolTip();
            descript.tip = "Structure";
            descript.description = "";
            descript.cost = struc.cost.ToString();
            descript.addStat("Added Integrity", struc.integrityAdded.ToString(), true);
            struc.tip = descript;
            addModule(cellData, celld2, struc);
            deprecate(cellData);
            // The key is added to spDelSpecial after it has been registered and deprecated.
            spDelSpecial.Add(cellData);

            // A second structure at G = 21 uses the same formulas, so its integrity and price
            // follow its own tile count.
            cellData.G = 21;
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            struc = new Structure(tileData);
            struc.integrityAdded = (uint)((25 + tileData.Length) * tileData.Length);
            struc.toolTip = "Provides " + struc.integrityAdded + " structural integrity.";
            struc.cost = 6 * tileData.Length;
            struc.tileSheet = 0;
            descript = new ToolTip();
            descript.tip = "Structure";
            descript.description = "";
            descript.cost = struc.cost.ToString();
            descript.addStat("Added Integrity", struc.integrityAdded.ToString(), true);
            struc.tip = descript;
            addModule(cellData, celld2, struc);
            deprecate(cellData);
            // Both structure keys end up in spDelSpecial. The shield keys that follow are not
            // added.
            spDelSpecial.Add(cellData);
            #region Shields
            // These three locals hold the "Restorer" shield values. They are reassigned after G=25
            // for the "Bulwark" shield.
            float shieldCap = 4000;
            float shieldRegen = 20;
            float shieldUsePer = 0.1f;

            cellData.G = 22;
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            // The emitter reads the shared locals, so the four Restorer pieces get 20 regen, 4000
            // storage and 0.1 per pixel.
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.homeOffset = new Vector2(1.5f, 3);
            // The base shield costs 6 per tile of its own footprint. For example, 30 tiles cost
            // 180.
            shield.cost = 6 * tileData.Length;
            shield.tileSheet = 0;
            shield.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Shield Emitter \"Restorer\"";
            descript.botLeftText = "SSC Eclipse";
            descript.description = "Uses energy to regenerate shield points.";
            descript.cost = shield.cost.ToString();
            // For example, 20 * 5 / 0.1 / 255 comes to about 3.92 pixels per second.
            descript.addStat("Pixels Per Second", (shield.conversionRate * 5 / shield.costPerAlpha / 255).ToString(), true);
            descript.addStat("Shield storage", shield.shieldStorage.ToString(), false);
            // For example, 20 * 5 = 100 energy per second and 0.1 * 255 = 25.5 energy per pixel,
            // and 100 / 25.5 gives the 3.92 above.
            descript.addStat("Energy Per Second", (shield.conversionRate * 5).ToString(), false);
            descript.addStat("Energy Per Pixel", (shield.costPerAlpha * 255).ToString(), false);
            shield.tip = descript;
            addModule(cellData, celld2, shield);

            cellData.G = 23;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.tileSheet = 0;
            shield.techLevel = 25;
            shield.homeOffset = new Vector2(1.5f, 3);
            // The follow-up pieces use a flat cost of 784 and techLevel 25. The base piece is
            // priced per tile and uses techLevel 3.
            shield.cost = 28 * 28;
            // The follow-up shields get no tooltip object, only the fields copied from the shared
            // locals.
            addModule(cellData, celld2, shield, 1);

            cellData.G = 24;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.tileSheet = 0;
            shield.techLevel = 25;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 28 * 28;
            addModule(cellData, celld2, shield, 2);

            cellData.G = 25;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.tileSheet = 0;
            shield.techLevel = 25;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 28 * 28;
            addModule(cellData, celld2, shield, 3);

            // The Bulwark values double the storage to 8000 and drop regen to 5, while the cost
            // per pixel stays 0.1.
            shieldCap = 8000;
            shieldRegen = 5;
            shieldUsePer = 0.1f;

            cellData.G = 26;
            // celld2 moves to G = 26, so the Bulwark pieces G = 27 to 29 take its tiles.
            celld2 = cellData;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 6 * tileData.Length;
            shield.tileSheet = 0;
            shield.techLevel = 3;
            descript = new ToolTip();
            descript.tip = "Shield Emitter \"Bulwark\"";
            descript.botLeftText = "SSC Eclipse";
            descript.description = "Uses energy to regenerate shield points.";
            descript.cost = shield.cost.ToString();
            // For example, 5 * 5 / 0.1 / 255 comes to about 0.98 pixels per second, a quarter of
            // the Restorer's 3.92.
            descript.addStat("Pixels Per Second", (shield.conversionRate * 5 / shield.costPerAlpha / 255).ToString(), true);
            descript.addStat("Shield storage", shield.shieldStorage.ToString(), false);
            // Energy per second shows as 5 * 5 = 25, against 100 for the Restorer.
            descript.addStat("Energy Per Second", (shield.conversionRate * 5).ToString(), false);
            descript.addStat("Energy Per Pixel", (shield.costPerAlpha * 255).ToString(), false);
            shield.tip = descript;
            addModule(cellData, celld2, shield);

            cellData.G = 27;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.tileSheet = 0;
            shield.techLevel = 25;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 28 * 28;
            addModule(cellData, celld2, shield, 1);

            cellData.G = 28;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.tileSheet = 0;
            shield.techLevel = 25;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 28 * 28;
            addModule(cellData, celld2, shield, 2);

            cellData.G = 29;
            tileData = buildMod(celld2, modsData);
            shield = new ShieldEmitter(tileData);
            shield.capacity = 10;
            shield.conversionRate = shieldRegen;
            shield.shieldStorage = shieldCap;
            shield.costPerAlpha = shieldUsePer;
            shield.tileSheet = 0;
            shield.techLevel = 25;
            shield.homeOffset = new Vector2(1.5f, 3);
            shield.cost = 28 * 28;
            addModule(cellData, celld2, shield, 3);
            #endregion

            #region Domination World
            // The Domination World launchers start at G = 30. Each of the two is its own base key
            // through cellData3.
            cellData.G = 30;
            cellData3 = cellData;
            // buildMod reads cellData directly, so these launchers use their own sprites and not
            // those of droneCell.
            tileData = buildMod(cellData, modsData);
            droneToubes = new DroneLauncher(tileData);
            // The array is allocated but never filled. Every entry stays as a default Rectangle,
            // with all values zero.
            droneToubes.loadedAnim = new Rectangle[tileData.Length];
            droneToubes.cost = 2000;
            droneToubes.tileSheet = 0;
            droneToubes.capacity = 30;
            droneToubes.rate = 6;
            droneToubes.batterySize = 200;
            droneToubes.buildCost = 800;
            droneToubes.buildRate = 20;
            droneToubes.chargeRate = 30;
            droneToubes.lifeDuration = 130;
            droneToubes.techLevel = 3;
            // This launcher uses spellID 45 with animIndex 31, and the second uses 46 with 32.
            droneToubes.spellID = 45;
            droneToubes.animIndex = 31;
            // trailDist is shared by the launch points of both launchers.
            float trailDist = 12;
            // Eight launch points in two columns at ±trailDist, spaced 12 apart along Y. For
            // example, trailDist = 12 gives X = ±12 and Y = 18, 6, -6, -18.
            droneToubes.launchPoints = new Vector2[8]
            {
                new Vector2(trailDist, 18),
                new Vector2(trailDist, 6),
                new Vector2(trailDist, -6),
                new Vector2(trailDist, -18),
                new Vector2(-trailDist, 18),
                new Vector2(-trailDist, 6),
                new Vector2(-trailDist, -6),
                new Vector2(-trailDist, -18)
            };
            descript = new ToolTip();
            descript.tip = "Goliath Heavy Fighters";
            descript.botLeftText = "Goliath Industries";
            descript.description = "";
            descript.cost = droneToubes.cost.ToString();
            droneToubes.tip = descript;
            // Neither Domination World launcher is deprecated.
            addModule(cellData, cellData3, droneToubes);

            cellData.G = 31;
            cellData3 = cellData;
            tileData = buildMod(cellData, modsData);
            droneToubes = new DroneLauncher(tileData);
            // As for the first launcher, loadedAnim is allocated at the tile count but no loop
            // fills it.
            droneToubes.loadedAnim = new Rectangle[tileData.Length];
            droneToubes.cost = 2000;
            droneToubes.tileSheet = 0;
            droneToubes.capacity = 30;
            droneToubes.rate = 6;
            droneToubes.batterySize = 200;
            droneToubes.buildCost = 800;
            droneToubes.buildRate = 20;
            droneToubes.chargeRate = 30;
            droneToubes.lifeDuration = 130;
            droneToubes.spellID = 46;
            droneToubes.techLevel = 3;
            droneToubes.animIndex = 32;
            // With trailDist = 12, the two launch points lie on the X axis at (12, 0) and (-12,
            // 0).
            droneToubes.launchPoints = new Vector2[2]
            {
                new Vector2(trailDist, 0),
                new Vector2(-trailDist, 0)
            };
            descript = new ToolTip();
            descript.tip = "Goliath Web Fighters";
            descript.botLeftText = "Goliath Industries";
            descript.description = "";
            descript.cost = droneToubes.cost.ToString();
            droneToubes.tip = descript;
            addModule(cellData, cellData3, droneToubes);
            #endregion
        }
    }
}
