/*
 * Builds, charges, launches and recalls a fixed number of drones. An interior side spends the
 * module's power and goo per slot, and an exterior side fires drone missiles and tracks their
 * controllers. The two sides exchange byte messages led by a code. Inward, 10 launches or
 * retargets toward a ship, 20 recalls, and 30, 40 and 50 mark a slot as destroyed, returned or
 * launched; the interior echoes 10 and 20 back out. Outward, 30 carries per-slot progress and 40
 * marks a slot ready. The slot index ties the module's arrays to the exterior's drone, controller
 * and ready arrays.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace CoOpSpRpG
{
    public class DroneLaunchSpell : SystemSpell
    {
        Rectangle icon;
        /// <summary>
        /// Missile type created for each ready slot; the constructor also uses it to pick the
        /// tuning overrides.
        /// </summary>
        MissileType type;

        /// <summary>
        /// True until the first status tick, which then resends code 40 for every fully built and
        /// charged slot so the exterior learns which drones are already ready.
        /// </summary>
        bool dataRequested = true;

        /// <summary>
        /// Accumulates elapsed time in interiorUpdate; a status message goes out each time it
        /// reaches 1.
        /// </summary>
        float statusTimer = 0;

        /// <summary>
        /// Slot count fixed by the constructor; it sizes the exterior arrays here and the module's
        /// arrays when they are first created.
        /// </summary>
        int droneCount = 0;

        /// <summary>
        /// Per-slot exterior state: the controller of a launched drone, the built but unlaunched
        /// missile, whether the slot was reported ready, and the last progress value received for
        /// the icon bars.
        /// </summary>
        DroneControlAnim[] controllers;
        Missile[] drones;
        bool[] ready;
        float[] constructionDisplay;

        /// <summary>
        /// Time the key has been held. A value between 0 and .25 at release counts as a tap, and a
        /// value above recallHoldDuration triggers a recall. After a recall it is parked at -90000
        /// so neither fires again until a release resets it.
        /// </summary>
        float recallTimer = 0;
        bool activationRequested = false;

        /// <summary>
        /// Tuning values that the constructor sets again and then partly overrides per missile
        /// type; interiorUpdate divides by batterySize and buildCost to turn power spent into
        /// progress.
        /// </summary>
        public float batterySize = 200;
        public float chargeRate = 30;
        public float buildRate = 20;
        public float lifeDuration = 130;
        public float buildCost = 200;

        /// <summary>
        /// Goo spent per full build or per full charge, scaled by the fraction of progress made in
        /// an update.
        /// </summary>
        public float gooBuildCost = 1;
        public float gooChargeCost = .2f;

        /// <summary>
        /// Hold time, in the same units as elapsed, after which a held key recalls all drones.
        /// </summary>
        const float recallHoldDuration = 1;

        public DroneLaunchSpell(MissileType t, int quantity, Rectangle art)
            : base()
        {

            // These defaults remain for any missile type the switch below does not list, which
            // keeps batterySize 200 and chargeRate 30.
            typeFlag = SpellTypeFlag.repair_drone;
            batterySize = 200;
            buildCost = 200;
            gooBuildCost = 1;
            gooChargeCost = .2f;
            buildRate = 20;
            chargeRate = 30;
            lifeDuration = 130;

            droneCount = quantity;
            type = t;
            controllers = new DroneControlAnim[quantity];
            drones = new Missile[quantity];
            ready = new bool[quantity];
            constructionDisplay = new float[quantity];
            for (int i = 0; i < quantity; i++)
            {
                constructionDisplay[i] = 0;
                ready[i] = false;
            }

            icon = art;

            switch (t)
            {
                case MissileType.repair_drone_t1:
                    typeFlag = SpellTypeFlag.repair_drone;
                    batterySize = 30;
                    buildCost = 200;
                    buildRate = 20;
                    chargeRate = 15;
                    lifeDuration = 130;
                    break;
                case MissileType.antimatter_drone_t2:
                    typeFlag = SpellTypeFlag.attack_drone;
                    batterySize = 30;
                    buildCost = 200;
                    buildRate = 20;
                    chargeRate = 15;
                    lifeDuration = 130;
                    break;
                case MissileType.railarray_drone_t2:
                    typeFlag = SpellTypeFlag.attack_drone;
                    batterySize = 30;
                    buildCost = 200;
                    buildRate = 20;
                    chargeRate = 15;
                    lifeDuration = 130;
                    break;
                case MissileType.locust_drone_t3:
                    typeFlag = SpellTypeFlag.attack_drone;
                    batterySize = 30;
                    // This type builds on a twentieth of the power: buildAmt 20 over buildCost 10
                    // gives 2 construction per unit of elapsed time, finishing after .5 units and
                    // 10 power instead of 10 units and 200 power.
                    buildCost = 10;
                    buildRate = 20;
                    chargeRate = 15;
                    lifeDuration = 130;
                    break;
                default:
                    break;
            }
        }

        public override void setKeyState(bool pressed)
        {
            if (pressed)
            {
                activationRequested = true;
            }
        }

        public override void exteriorUpdate(float elapsed, BattleSession session, Ship source, Console console, byte context)
        {
            byte[] newCommand;
            // At most one message is taken per update. When context is 1 it is still dequeued but
            // not parsed, so it is discarded; parse errors are swallowed.
            if (toExterior.TryDequeue(out newCommand))
            {
                if(context != 1){
                    try
                    {
                        parse(newCommand, session, source, console, context);
                    }
                    catch
                    {

                    }
                }
            }

            // Input is handled in every context; only the drone tracking below is skipped when
            // context is 1.
            handleInput(elapsed, source, session, console);

            if (context != 1)
            {
                for (int i = 0; i < drones.Length; i++)
                {
                    if (controllers[i] != null)
                    {
                        DroneControlAnim anim = controllers[i];
                        // A drone that made it home frees its slot and sends code 40 with the
                        // index, which the interior treats as fully built but needing a recharge.
                        if (anim.returned)
                        {
                            controllers[i] = null;
                            drones[i] = null;
                            ready[i] = false;

                            MemoryStream m = new MemoryStream();
                            using (BinaryWriter w = new BinaryWriter(m))
                            {
                                w.Write((byte)40);
                                w.Write(i);
                            }
                            sendToInterior(m.ToArray(),source,session);
                        }
                        else if (anim.destroyed)
                        {
                            // A destroyed drone frees its slot and sends code 30. The interior
                            // answers by clearing deployed, so the slot rebuilds from the zero
                            // construction set at launch.
                            drones[i] = null;
                            controllers[i] = null;
                            ready[i] = false;

                            MemoryStream m = new MemoryStream();
                            using (BinaryWriter w = new BinaryWriter(m))
                            {
                                w.Write((byte)30);
                                w.Write(i);
                            }
                            sendToInterior(m.ToArray(), source, session);
                        }
                        else
                        {
                            // dogKicked works as a countdown lowered once per update, and the
                            // controller is shut down when it reaches zero; nothing in this class
                            // raises it.
                            anim.dogKicked--;
                            if (anim.dogKicked <= 0)
                            {
                                anim.shutDown();
                            }
                            else if (drones[i] != null)
                            {
                                Missile m = drones[i];
                                if (m.grid == source.grid)
                                {
                                    float m2m = Vector2.Distance(m.position, source.position);
                                    // On the same grid and beyond both the ship's scan range and
                                    // the console's view range, the countdown drops twice per
                                    // update, so it runs out about twice as fast.
                                    if (m2m > source.scanRange && m2m > console.viewRange)
                                    {
                                        anim.dogKicked--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        void handleInput(float elapsed, Ship source, BattleSession session, Console console)
        {
            if (activationRequested)
            {
                // The flag is cleared on each update, so the hold timer keeps growing only while
                // setKeyState(true) is called again every update; an update without that call is
                // treated as a release.
                activationRequested = false;

                // Holding counts only while boostStage is 0; otherwise the press is used up
                // without advancing the timer.
                if (source.boostStage == 0)
                {
                    recallTimer += elapsed;

                    if (recallTimer > recallHoldDuration)
                    {
                        if (CONFIG.sound && console == PLAYER.currentConsole)
                        {
                            SCREEN_MANAGER.GameSounds[1].play();
                        }
                        // Parking the timer far below zero blocks a second recall during the same
                        // hold, and it makes the release below skip the tap branch.
                        recallTimer = -90000;
                        MemoryStream m = new MemoryStream(1);
                        using (BinaryWriter w = new BinaryWriter(m))
                        {
                            w.Write((byte)20);
                        }
                        sendToInterior(m.ToArray(), source, session);
                    }
                }
            }
            else
            {
                // A release after less than .25 of hold time counts as a tap. The drones are
                // launched or sent toward the first ship whose box contains the aim point, or
                // toward the own ship if no box does.
                if (recallTimer > 0 && recallTimer < .25f)
                {
                    Rectangle cursor = new Rectangle((int)console.aim.X, (int)console.aim.Y, 1, 1);
                    Ship t = source;
                    foreach (Ship s in session.allShips.Values)
                    {
                        if (s.bBox.Intersects(cursor))
                        {
                            t = s;
                            break;
                        }
                    }

                    MemoryStream m = new MemoryStream();
                    using (BinaryWriter w = new BinaryWriter(m))
                    {
                        w.Write((byte)10);
                        // t starts as the source ship, so false is written only if that is null;
                        // in parse a false flag sends the drones to the source ship.
                        if (t != null)
                        {
                            w.Write(true);
                            w.Write(t.id);
                        }
                        else
                        {
                            w.Write(false);
                        }
                        
                    }
                    sendToInterior(m.ToArray(), source, session);
                }

                // Any release, tap or not, resets the hold timer to 0.
                recallTimer = 0;
            }
        }

        void parse(byte[] data, BattleSession session, Ship source, Console console, byte context)
        {
            using (MemoryStream m = new MemoryStream(data))
            {
                using (BinaryReader r = new BinaryReader(m))
                {
                    byte dataCode = r.ReadByte();

                    switch (dataCode)
                    {
                        case 10://Recall toggle with target selection
                            if(context!=1){
                                if (r.ReadBoolean()) 
                                {
                                    ulong targetID = r.ReadUInt64();
                                    // An unknown ship id leaves the switch without touching any
                                    // drone.
                                    if (!session.allShips.ContainsKey(targetID))
                                        break;
                                    Ship target = session.allShips[targetID];

                                    for (int q = 0; q < drones.Length; q++)
                                    {
                                        Missile m1 = drones[q];
                                        // A slot launches only when its missile exists, it has no
                                        // controller yet and it has been reported ready; drones
                                        // already out are only given the new target.
                                        if (m1 != null && controllers[q] == null && ready[q])
                                        {
                                            // The drone starts near the ship with an offset from
                                            // RANDOM.squareVector(10) and takes the ship's
                                            // heading, grid and faction.
                                            m1.position = source.position + RANDOM.squareVector(10);

                                            m1.grid = source.grid;

                                            m1.initVelocity(source.rotationAngle);

                                            m1.target = target;

                                            m1.sourceFaction = source.faction;

                                            session.localFireShot(m1);

                                            // The controller, given the ship as home, is what the
                                            // update loop watches for return, destruction and
                                            // timeout.
                                            if (m1.controller != null)
                                            {
                                                DroneControlAnim control = m1.controller as DroneControlAnim;
                                                control.home = source;
                                                controllers[q] = control;
                                            }

                                            MemoryStream m3 = new MemoryStream();
                                            using (BinaryWriter w1 = new BinaryWriter(m3))
                                            {
                                                // Code 50 tells the interior the slot is deployed,
                                                // and the interior then zeroes the slot's
                                                // construction and armament.
                                                w1.Write((byte)50);
                                                w1.Write(q);
                                            }
                                            sendToInterior(m3.ToArray(), source, session);
                                        }
                                        else if (m1 != null)
                                        {
                                            m1.target = target;
                                        }
                                    }
                                }
                                else
                                {
                                    // With no target flag, the same launch and retarget runs with
                                    // the own ship as the target.
                                    for (int q = 0; q < drones.Length; q++)
                                    {
                                        Missile m1 = drones[q];
                                        if (m1 != null && controllers[q] == null && ready[q])
                                        {
                                            m1.position = source.position + RANDOM.squareVector(10);

                                            m1.grid = source.grid;

                                            m1.initVelocity(source.rotationAngle);

                                            m1.target = source;

                                            m1.sourceFaction = source.faction;

                                            session.localFireShot(m1);

                                            if (m1.controller != null)
                                            {
                                                DroneControlAnim control = m1.controller as DroneControlAnim;
                                                control.home = source;
                                                controllers[q] = control;
                                            }

                                            MemoryStream m3 = new MemoryStream();
                                            using (BinaryWriter w1 = new BinaryWriter(m3))
                                            {
                                                w1.Write((byte)50);
                                                w1.Write(q);
                                            }
                                            sendToInterior(m3.ToArray(), source, session);
                                        }
                                        else if (m1 != null)
                                        {
                                            m1.target = source;
                                        }
                                    }
                                }
                            }
                            break;
                        case 20://Recall toggle
                            if (context != 1)
                            {
                                // Recall only sets returnRequested on tracked controllers; the
                                // slots are freed later, when the update loop sees each drone
                                // returned.
                                for (int i = 0; i < drones.Length; i++)
                                {
                                    if (controllers[i] != null)
                                    {
                                        controllers[i].returnRequested = true;
                                    }
                                }
                            }
                            break;
                        case 30:
                            // Reads one float per slot, so the interior's construction array must
                            // have the same length as the slot count or the read runs short or
                            // leaves data unread.
                            for (int i = 0; i < constructionDisplay.Length; i++)
                            {
                                constructionDisplay[i] = r.ReadSingle();
                            }
                            break;
                        case 40:
                            // The index is read in every context, and ready is always set; only
                            // creating the missile is skipped when context is 1.
                            int q1 = r.ReadInt32();
                            if (context != 1)
                            {
                                drones[q1] = MISSILEBAG.createMissile(type);
                            }
                            ready[q1] = true;
                            break;
                        default:
                            break;
                    }

                    
                }
            }
        }

        public override void interiorUpdate(float elapsed, Module module)
        {
            // The module is cast without a check and must be a DroneLauncher.
            DroneLauncher mod = module as DroneLauncher;

            byte[] newCommand;
            if (toInterior.TryDequeue(out newCommand))
            {
                // Codes 10 and 20 need no interior state and are sent straight back out,
                // unchanged, for the exterior to act on.
                byte dataCode = newCommand[0];
                switch (dataCode)
                {
                    case 10://Recall toggle with target selection 
                            sendToExterior(newCommand,module.cosm);
                        break;
                    case 20://Recall toggle
                        sendToExterior(newCommand, module.cosm);
                        break;
                    default:
                        using (MemoryStream m = new MemoryStream(newCommand))
                        {
                            using (BinaryReader r = new BinaryReader(m))
                            {
                                dataCode = r.ReadByte();
                                // Codes 30, 40 and 50 all carry an int slot index after the code
                                // byte.
                                int q = r.ReadInt32();
                                if (dataCode == 30)
                                {
                                    mod.deployed[q] = false;
                                }
                                else if (dataCode == 40)
                                {
                                    // A returned drone counts as fully built but keeps the
                                    // armament zeroed at launch, so the charge loop below
                                    // recharges it before it is reported ready again.
                                    mod.construction[q] = 1;
                                    mod.deployed[q] = false;
                                }
                                else if (dataCode == 50)
                                {
                                    mod.construction[q] = 0;
                                    mod.armament[q] = 0;
                                    mod.deployed[q] = true;
                                }
                            }
                        }

                        break;
                }
            }

            // The module's arrays are created on first use, sized by droneCount, with every slot
            // unbuilt, uncharged and not deployed.
            if (mod.construction == null)
            {
                mod.construction = new float[droneCount];
                mod.armament = new float[droneCount];
                mod.deployed = new bool[droneCount];
                for (int i = 0; i < droneCount; i++)
                {
                    mod.construction[i] = 0;
                    mod.armament[i] = 0;
                    mod.deployed[i] = false;
                }
            }


            // The module counts as loaded only when every slot is fully built and none is
            // deployed; with zero slots it stays loaded.
            mod.loaded = true;
            for (int i = 0; i < mod.construction.Length; i++)
            {
                if (mod.construction[i] < 1 || mod.deployed[i])
                {
                    mod.loaded = false;
                }
            }

            // Each slot that is not deployed either builds until construction reaches 1 or, once
            // built, charges until armament reaches 1. Each step spends power and goo and is
            // skipped entirely if either runs short.
            for (int i = 0; i < mod.construction.Length; i++)
            {
                if (!mod.deployed[i])
                {
                    if (mod.construction[i] < 1)
                    {
                        // With buildRate 20, buildCost 200, gooBuildCost 1 and elapsed 1: buildAmt
                        // is 20 power, progress is 20 / 200 = .1 and goo is .1, so ten such
                        // updates finish a drone.
                        float buildAmt = buildRate * elapsed;
                        float costAmt = buildAmt / buildCost;
                        float gooAmt = gooBuildCost * costAmt;

                        if (mod.goo < gooAmt)
                        {
                            // When goo runs short, one unit is requested from the cosm, and
                            // whatever it returns is added before the check below.
                            mod.goo += mod.cosm.requestTakeGoo(1);
                        }

                        if (mod.currentPower >= buildAmt && mod.goo >= gooAmt)
                        {
                            mod.currentPower -= buildAmt;
                            mod.goo -= gooAmt;
                            mod.construction[i] += (buildAmt / buildCost);
                            if (mod.construction[i] >= 1)
                            {
                                // Finishing construction also fills the armament, so a newly built
                                // drone is reported ready with code 40 at once; only returned
                                // drones go through charging.
                                mod.armament[i] = 1;

                                MemoryStream m = new MemoryStream();
                                using (BinaryWriter w = new BinaryWriter(m))
                                {
                                    w.Write((byte)40);
                                    w.Write(i);
                                }
                                sendToExterior(m.ToArray(), mod.cosm);
                            }
                        }
                    }
                    else if (mod.armament[i] < 1)
                    {
                        // With chargeRate 15, batterySize 30, gooChargeCost .2 and elapsed 1:
                        // chargeAmt is 15 power, progress is 15 / 30 = .5 and goo is .2 x .5 = .1,
                        // so two such updates recharge a drone.
                        float chargeAmt = chargeRate * elapsed;
                        float costAmt = chargeAmt / batterySize;
                        float gooAmt = gooChargeCost * costAmt;

                        if (mod.goo < gooAmt)
                        {
                            mod.goo += mod.cosm.requestTakeGoo(1);
                        }

                        if (mod.currentPower >= chargeAmt && mod.goo >= gooAmt)
                        {
                            mod.currentPower -= chargeAmt;
                            mod.goo -= gooAmt;
                            mod.armament[i] += (chargeAmt / batterySize);
                            if (mod.armament[i] >= 1)
                            {
                                MemoryStream m = new MemoryStream();
                                using (BinaryWriter w = new BinaryWriter(m))
                                {
                                    w.Write((byte)40);
                                    w.Write(i);
                                }
                                sendToExterior(m.ToArray(), mod.cosm);
                            }
                        }
                    }
                }
            }

            // Progress is sent once per unit of accumulated elapsed time, and any excess is
            // discarded.
            statusTimer += elapsed;
            if (statusTimer >= 1)
            {
                statusTimer = 0;
                sendStatus(mod);
                if (dataRequested)
                {
                    dataRequested = false;
                    for (int i = 0; i < mod.construction.Length; i++)
                    {
                        if (mod.construction[i] >= 1 && mod.armament[i] >= 1)
                        {
                            MemoryStream m = new MemoryStream();
                            using (BinaryWriter w = new BinaryWriter(m))
                            {
                                w.Write((byte)40);
                                w.Write(i);
                            }
                            sendToExterior(m.ToArray(), mod.cosm);
                        }
                    }
                }
            }
        }

        void sendStatus(DroneLauncher mod)
        {
            MemoryStream m = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(m))
            {
                w.Write((byte)30);
                // Each slot sends its construction while building and its armament once built, so
                // the exterior bars show build progress and then charge progress on the same 0 to
                // 1 scale.
                for (int i = 0; i < mod.construction.Length; i++)
                {
                    if (mod.construction[i] < 1)
                    {
                        w.Write(mod.construction[i]);
                    }
                    else
                    {
                        w.Write(mod.armament[i]);
                    }
                }
            }
            sendToExterior(m.ToArray(), mod.cosm);
        }

        public override void iconDraw(SpriteBatch batch, Vector2 offset, Color color)
        {
            //Draw the icon row
            batch.Draw(SCREEN_MANAGER.spellTipArt, offset, icon, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);

            Vector2 barLoc = offset;
            // Drone bars start 2 units below the icon and step down 6 units per slot; these
            // offsets are not scaled by uiScale.
            barLoc.Y += 2;

            //Draw the status bar at the bottom
            Rectangle newBar = new Rectangle(0, 0, 0, SCREEN_MANAGER.MenuArt[107].Height);

            for (int i = 0; i < constructionDisplay.Length;i++ )
            {
                newBar.Width = 0;
                // A launched slot shows a full red bar, or, while the key is held, a yellow bar
                // that grows with recallTimer / recallHoldDuration; e.g. .5 held of 1 fills half
                // the width.
                if (controllers[i] != null && drones[i] != null)
                {
                    if (activationRequested)
                    {
                        newBar.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * (recallTimer / recallHoldDuration));
                        batch.Draw(SCREEN_MANAGER.MenuArt[107], barLoc, newBar, Color.Yellow, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                    }
                    else
                    {
                        newBar.Width = SCREEN_MANAGER.MenuArt[107].Width;
                        batch.Draw(SCREEN_MANAGER.MenuArt[107], barLoc, newBar, Color.Red, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                    }
                }
                else if (ready[i])
                {
                    // A ready slot is drawn green and an unready one in the passed color, both
                    // sized by the last progress received; e.g. .4 on a texture 50 wide gives a
                    // bar 20 wide.
                    newBar.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * constructionDisplay[i]);
                    batch.Draw(SCREEN_MANAGER.MenuArt[107], barLoc, newBar, Color.Green, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                }
                else
                {
                    newBar.Width = (int)(SCREEN_MANAGER.MenuArt[107].Width * constructionDisplay[i]);
                    batch.Draw(SCREEN_MANAGER.MenuArt[107], barLoc, newBar, color, 0, Vector2.Zero, CONFIG.uiScale, SpriteEffects.None, 0);
                }

                barLoc.Y += 6;
            }
        }
    }
}
