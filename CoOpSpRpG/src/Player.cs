/*
 * Holds the local player's game-wide state in static fields: the loaded profile, the ship and cosm
 * the avatar is in, the session, world and game file, and camera-pan requests. lookAt and
 * resetLook only write a pan target and duration for camera code to read. enterShip builds a ship
 * from the profile and makes its key-0 crew member the avatar. The jumpToShip overloads move the
 * avatar out of PROCESS_REGISTER.currentCosm into another ship's cosm, building that cosm when the
 * ship has none. clear shuts the session down and resets fields, and canUnlockModule and
 * unlockModule spend CHARACTER_DATA core nodes on modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CoOpSpRpG
{
    public static class PLAYER
    {
        public static Profile profile; //! Profile of current player

        public static bool sessionEnding = false; //! Flag to indicate return to main menu
        public static bool goInside = false; //! Flag to indicate cosm jump

        public static Ship currentShip;//! The Ship the player is currently on (may be in a cosm)
        public static Crew avatar;//! Player's character in the game
        public static BattleSession currentSession;//! The session object. Changes based on game mode and context.
        public static Console currentConsole;//! The IC terminal the player is logged in to
        public static GameFile currentGame; //! Tracks a host's position in the story and flags.
        public static CosmTranfer pendingTransfer; //! Currently transitioning ship/cosm. null is no pending change
        public static World currentWorld;//! World the player is exploring
        public static CrystalBranch genome;//! Crystal character progression
        public static Storage currentStorage;//! Storage the character is on. Usually null.

        public static string currentlyEditing;//! Name of ship file being edited
        public static string currentlyEditingDesign;//! name of the file for a ship design

        //combat variables
        public static uint budget = 0; //! The summed cost of ship's components
        /// <summary>
        /// Turned back off by clear.
        /// </summary>
        public static bool debugMode = false;
        public static bool dockAssist = true;
        /// <summary>
        /// One shared instance: enterShip assigns this same object to every crew member, and clear
        /// does not replace it.
        /// </summary>
        public static CrewTeam currentTeam = new CrewTeam(); //! Sides for battle mode

        //map variables
        public static bool animateRespawn = false;
        /// <summary>
        /// Keyed by arrow name. addGreenArrow overwrites an entry with the same name, and clear
        /// empties this dictionary without replacing it.
        /// </summary>
        public static Dictionary<string, GreenArrow> greenArrows = new Dictionary<string, GreenArrow>(); //! Links to other locations, warps, and respawns in world mode
        public static Rectangle viewableArea; //! Camera bounds. Recalculate when camera position is altered
        public static Vector3 panCamSpot; //! Input for lookAt function
        /// <summary>
        /// The sign carries meaning: the lookAt methods store a positive duration and resetLook a
        /// negative one.
        /// </summary>
        public static float panCamDuration; //! Duration for recentering camera on player
        public static int shake = 0;

        //cosm system
        public static bool panMap;

        //looting
        public static float looting = 0; //! 0 to 1 value for the "snatching it up" animation
        public static string looted = ""; //! Text on the floating looting animation
        public static bool newLoot = false; //! Flag for new loot messages

        //conversation
        public static bool requestingConversation = false; //! Press the open conversation keybinding

        //talents
        public static Talents talents = new Talents();

        //world mode nav
        public static string nearWarp = null; //! Flag when next to a world gate

        public static bool unfocus = false;

        /// <summary>
        /// Positions the camera on spot
        /// </summary>
        /// <param name="spot"></param>
        public static void lookAt(Vector2 spot)
        {
            // A 2D spot is lifted to z = 1500 and the pan takes duration 1; panMap is cleared so
            // this counts as a normal pan.
            panMap = false;
            panCamDuration = 1;
            panCamSpot = new Vector3(spot, 1500f);
        }

        public static void lookAt(Vector3 spot)
        {
            panMap = false;
            panCamDuration = 1;
            panCamSpot = spot;
        }

        /// <summary>
        /// Positions the camera on spot
        /// </summary>
        /// <param name="spot"></param>
        public static void lookAt(Vector2 spot, float duration)
        {
            panMap = false;
            panCamDuration = duration;
            panCamSpot = new Vector3(spot, 1500f);
        }

        public static void lookAt(Vector3 spot, float duration)
        {
            panMap = false;
            panCamDuration = duration;
            panCamSpot = spot;
        }

        public static void lookAtMap(Vector3 spot, float duration)
        {
            // The only method here that sets panMap to true; every lookAt overload clears it.
            panMap = true;
            panCamDuration = duration;
            panCamSpot = spot;
        }

        public static bool CheckNearGate()
        {
            // Null is checked first, so no nearby gate returns false instead of throwing. Any name
            // containing "_active", such as "gateA_active", counts.
            if (nearWarp != null && nearWarp.Contains("_active"))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the camera to the player's character
        /// </summary>
        public static void resetLook()
        {
            // A negative duration marks a return-to-player request; -1 mirrors the default lookAt
            // duration of 1.
            panCamDuration = -1;
        }

        public static void resetLook(float duration)
        {
            // Stores the negated duration, e.g. resetLook(2) gives -2. Zero or negative input
            // falls back to -0.5, so the stored value is always negative.
            if (duration > 0)
                panCamDuration = -duration;
            else
                panCamDuration = -0.5f;
        }

        public static bool canSee(Ship s)
        {
            // The result is only as current as the last recalculation of viewableArea; a null ship
            // throws.
            return s.bBox.Intersects(PLAYER.viewableArea);
        }

        /// <summary>
        /// Place a temporary navigation aid in world mode.
        /// </summary>
        /// <param name="name">Identifier of the arrow</param>
        /// <param name="grid">Position of the arrow</param>
        /// <param name="location">Destination of the link, in grid units</param>
        /// <param name="t">TriggerEvent that called this</param>
        public static void addGreenArrow(string name, Point grid, Vector2 location, TriggerEvent t)
        {
            // The arrow is filled in starting from default(GreenArrow). location goes into
            // position and grid into grid, and the indexer replaces any arrow under the same name
            // instead of throwing as Add would.
            GreenArrow a = default(GreenArrow);
            a.position = location;
            a.grid = grid;
            a.source = t;
            greenArrows[name] = a;
        }

        /// <summary>
        /// Remove a temporary navigation aid in world mode.
        /// </summary>
        /// <param name="name">Identifier of the arrow</param>
        public static void removeGreenArrow(string name)
        {
            // Remove returns false for an unknown name, and the empty catch also swallows whatever
            // a null name raises, so this call does not throw.
            try
            {
                greenArrows.Remove(name);
            }
            catch { }
        }

        /// <summary>
        /// Calling this means leaving the game and returning to the main menu.
        /// </summary>
        public static void clear()
        {
            // profile, currentTeam, budget, dockAssist and the camera fields are not touched here,
            // so they carry over into the next session.
            SCREEN_MANAGER.toolTip = null;
            if (currentWorld != null)
            {
                // Exact type match: a subclass of WorldRev3 takes the plain shutdown branch
                // instead.
                if (currentWorld.GetType() == typeof(WorldRev3))
                {
                    WorldRev3 trueCopyE = currentWorld as WorldRev3;
                    // The database reference is read before shutdown so it can still be polled
                    // afterwards.
                    WorldDatabase base1 = trueCopyE.database;
                    trueCopyE.shutdown();
                    if (base1 != null)
                    {
                        // Blocks the calling thread, sleeping one second per pass and running
                        // PROCESS_REGISTER.update(1) each time, until the database reports
                        // finalized. This all happens before PROCESS_REGISTER.stop at the end of
                        // this method.
                        while (!base1.finalized)
                        {
                            System.Threading.Thread.Sleep(1000);
                            PROCESS_REGISTER.update(1);
                        }
                    }
                }
                else
                    currentWorld.shutdown();
            }
            currentWorld = null;
            if (currentGame != null)
                currentGame.cleanUpQuests();
            currentGame = null;
            if (currentSession != null)
                currentSession.shutDown();
            currentSession = null;
            currentConsole = null;
            pendingTransfer = null;
            if (SCREEN_MANAGER.widgetParty != null)
                SCREEN_MANAGER.widgetParty.Reset();
            if (SCREEN_MANAGER.widgetPrompt != null)
                SCREEN_MANAGER.widgetPrompt.ClosePrompot();
            // Talents gets a fresh instance rather than null, so code reading PLAYER.talents after
            // clear still finds an object.
            talents = new Talents();
            currentShip = null;
            greenArrows.Clear();
            avatar = null;
            sessionEnding = false;
            goInside = false;
            debugMode = false;
            newLoot = false;
            // Beyond PLAYER's own fields, clear also resets shared state elsewhere: music and
            // session audio, SCREEN_MANAGER.bulletTime, registered events, the art thread flush
            // flag and the process register.
            SOUND.stopMusic();
            SOUND.killSessionAudio();
            SCREEN_MANAGER.bulletTime = 1;
            EVENTS.cleanEvents();
            currentShip = null;
            sessionEnding = false;
            genome = null;
            ART_THREAD.flushit = true;
            PROCESS_REGISTER.stop();
        }

        public static bool enterShip()
        {
            // Fails early with a debug1 message when there is no profile or its top and bottom
            // maps differ in size, e.g. a 40x30 top with a 40x31 bottom.
            if (profile == null || profile.top.Width != profile.bot.Width || profile.top.Height != profile.bot.Height)
            {
                SCREEN_MANAGER.debug1 = "Your profile is corrupt, make sure the top and bottom of your ship profile are the same size";
                return false;
            }

            Ship shipe;
            // With CONFIG.debugProfiles set, makeShip runs outside a try, so any exception reaches
            // the caller. Otherwise any exception becomes an alert and a false return.
            if (CONFIG.debugProfiles)
            {
                // A profile with crew 0 calls the makeShip overload with an extra argument of 1.
                if (profile.crew == 0)
                    shipe = SHIPBAG.makeShip(profile, 1);
                else
                    shipe = SHIPBAG.makeShip(profile);
            }
            else
            {
                try
                {
                    if (profile.crew == 0)
                        shipe = SHIPBAG.makeShip(profile, 1);
                    else
                        shipe = SHIPBAG.makeShip(profile);
                }
                catch
                {
                    SCREEN_MANAGER.alerts.Enqueue("Ship profile is corrupt. Check that all image maps are the correct format.");
                    return false;
                }
            }

            // currentShip and the active cosm are assigned before the crew check, so they stay
            // assigned even on the two false returns below.
            currentShip = shipe;
            PROCESS_REGISTER.currentCosm = shipe.cosm;

            // crew is looked up by key: the avatar is the entry with key 0, not whichever entry
            // enumerates first.
            if (shipe.cosm.crew.Count() > 0)
            {
                avatar = shipe.cosm.crew[0];
                shipe.cosm.crew[0].isPlayer = true;

                // Every crew member, avatar included, gets a gun in its first slot, the shared
                // currentTeam and faction 2.
                foreach (Crew c in shipe.cosm.crew.Values)
                {
                    c.placeInFirstSlot(new Gun(RANDOM.Next(10, 29), GunSpawnFlags.no_oneshot));
                    c.team = currentTeam;
                    c.faction = 2;
                }
                return true;
            }

            // Crew were requested but none exist, so none could be placed; a profile with crew 0
            // reaching this point gets the separate message below.
            if (profile.crew > 0)
            {
                SCREEN_MANAGER.debug1 = "This ship has no open space to spawn crewmembers into";
                return false;
            }

            SCREEN_MANAGER.debug1 = "Your ship includes no crewmembers, this should never happen, are you messing with game files?";
            return false;
        }

        /// <summary>
        /// Moves the avatar to the dock spot's internal destination scaled by 16, so (3, 5) becomes
        /// (48, 80). The cases, in order: target is already the current ship; target has a cosm to
        /// join; target is a session ship or station without a cosm, so one is built. Otherwise
        /// only debug1 is set and goInside stays unchanged.
        /// </summary>
        public static void jumpToShip(Ship target, DockSpot where) //for stations
        {
            // Reported before any case is tested, so it is reported even when the ship turns out
            // to be unknown.
            EVENTS.reportChangingShip(target);
            if (target == currentShip)
            {
                // The avatar stays in the same cosm, so position is set directly instead of
                // pendingPosition.
                avatar.position = where.internalDestination * 16f;
                goInside = true;
                return;
            }
            else if (target.cosm != null)
            {
                avatar.pendingPosition = where.internalDestination * 16f;
                Crew g;
                // The avatar is removed from the current cosm by id before it is added to the
                // target.
                PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                target.cosm.addCrew(avatar);
                // The target takes the avatar's faction only when its cosm is not alive or reports
                // no crew.
                if (!target.cosm.alive || target.cosm.crew.Count == 0)
                    target.updateFaction(avatar.faction);
                currentShip = target;
                PROCESS_REGISTER.currentCosm = target.cosm;
                target.cosm.init();
                goInside = true;
                return;
            }
            else if (currentSession.allShips.Values.Contains(target))
            {
                Crew g;
                PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                // A ship without a cosm gets a new MicroCosm built from topD and botD, and always
                // takes the avatar's faction.
                MicroCosm newCosm = new MicroCosm(target, target.topD, target.botD, 0);
                avatar.pendingPosition = where.internalDestination * 16f;
                target.cosm = newCosm;
                target.updateFaction(avatar.faction);
                target.cosm.addCrew(avatar);
                currentShip = target;
                PROCESS_REGISTER.currentCosm = target.cosm;
                newCosm.init();
                goInside = true;
                return;
            }
            else if (currentSession.stations.Contains(target))
            {
                Crew g;
                PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                MicroCosm newCosm = new MicroCosm(target, target.topD, target.botD, 0);
                avatar.pendingPosition = where.internalDestination * 16f;
                target.cosm = newCosm;
                target.updateFaction(avatar.faction);
                target.cosm.addCrew(avatar);
                currentShip = target;
                PROCESS_REGISTER.currentCosm = target.cosm;
                newCosm.init();
                goInside = true;
                return;
            }
            else
                SCREEN_MANAGER.debug1 = "ship not found";
        }

        /// <summary>
        /// Same cases as the DockSpot overload, with where scaled by 16. Removal from
        /// PROCESS_REGISTER.currentCosm is skipped when that is null, so this works while the
        /// avatar is in no cosm.
        /// </summary>
        public static void jumpToShip(Ship target, Vector2 where) //for stations
        {
            EVENTS.reportChangingShip(target);
            if (target == currentShip)
            {
                avatar.position = where * 16f;
                goInside = true;
                return;
            }
            else if (target.cosm != null)
            {
                avatar.pendingPosition = where * 16f;
                if (PROCESS_REGISTER.currentCosm != null)
                {
                    Crew g;
                    PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                }
                target.cosm.addCrew(avatar);
                if (!target.cosm.alive || target.cosm.crew.Count == 0)
                    target.updateFaction(avatar.faction);
                // Here the target cosm is initialized before currentShip and currentCosm switch,
                // the reverse of the DockSpot overload.
                target.cosm.init();
                currentShip = target;
                PROCESS_REGISTER.currentCosm = target.cosm;
                goInside = true;
                return;
            }
            else if (currentSession.allShips.Values.Contains(target))
            {
                avatar.pendingPosition = where * 16f;
                Crew g;
                if (PROCESS_REGISTER.currentCosm != null)
                {
                   PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                }
                MicroCosm newCosm = new MicroCosm(target, target.topD, target.botD, 0);
                target.cosm = newCosm;
                target.updateFaction(avatar.faction);
                target.cosm.addCrew(avatar);
                currentShip = target;
                PROCESS_REGISTER.currentCosm = target.cosm;
                newCosm.init();
                goInside = true;
                return;
            }
            else if (currentSession.stations.Contains(target))
            {
                Crew g;
                if (PROCESS_REGISTER.currentCosm != null)
                {
                    PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                }
                MicroCosm newCosm = new MicroCosm(target, target.topD, target.botD, 0);
                avatar.pendingPosition = where * 16f;
                target.cosm = newCosm;
                target.updateFaction(avatar.faction);
                target.cosm.addCrew(avatar);
                currentShip = target;
                PROCESS_REGISTER.currentCosm = target.cosm;
                newCosm.init();
                goInside = true;
                return;
            }
            else
                SCREEN_MANAGER.debug1 = "ship not found";
        }

        /// <summary>
        /// Sends the avatar to a cell index of the target cosm and returns whether it got there.
        /// The index is split row-major by the cosm width and scaled by 16: with where 130 and
        /// width 50, x = 130 % 50 * 16 = 480 and y = 130 / 50 * 16 = 32 in integer math. Failures
        /// are reported through SCREEN_MANAGER.alerts.
        /// </summary>
        public static bool jumpToShip(Ship target, int where) //ships send crew in
        {
            // Runs ahead of the null checks, so EVENTS hears of the change even when the method
            // then returns false.
            EVENTS.reportChangingShip(target);
            if (target == null)
            {
                SCREEN_MANAGER.alerts.Enqueue("ship not found");
                return false;
            }
            if (avatar == null)
            {
                SCREEN_MANAGER.alerts.Enqueue("avatar not found");
                return false;
            }
            // The shortcut also needs the active cosm to belong to target; otherwise the session
            // branch below re-enters it.
            if (target == currentShip && PROCESS_REGISTER.currentCosm != null && PROCESS_REGISTER.currentCosm.ship == target)
            {
                Vector2 destination2 = new Vector2((float)(where % PROCESS_REGISTER.currentCosm.width * 16), (float)(where / PROCESS_REGISTER.currentCosm.width * 16));
                avatar.position = destination2;
                goInside = true;
            }
            else if (currentSession != null)
            {
                if (target.cosm != null)
                {
                    // Width comes from the existing cosm here. The branches that build a cosm read
                    // it from the new one, so the MicroCosm is constructed before the position is
                    // computed.
                    Vector2 destination = new Vector2((float)(where % target.cosm.width * 16), (float)(where / target.cosm.width * 16));
                    avatar.pendingPosition = destination;
                    if (PROCESS_REGISTER.currentCosm != null && PROCESS_REGISTER.currentCosm.crew != null)
                    {
                        Crew g;
                        PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                    }
                    target.cosm.addCrew(avatar);
                    if (!target.cosm.alive || target.cosm.crew.Count == 0)
                        target.updateFaction(avatar.faction);
                    target.cosm.init();
                    currentShip = target;
                    PROCESS_REGISTER.currentCosm = target.cosm;
                    goInside = true;
                }
                else if (currentSession.allShips.Values.Contains(target))
                {
                    Crew g;
                    if (PROCESS_REGISTER.currentCosm != null && PROCESS_REGISTER.currentCosm.crew != null)
                    {
                        PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                    }
                    MicroCosm newCosm = new MicroCosm(target, target.topD, target.botD, 0);
                    Vector2 destination2 = new Vector2((float)(where % newCosm.width * 16), (float)(where / newCosm.width * 16));
                    avatar.pendingPosition = destination2;
                    target.cosm = newCosm;
                    target.updateFaction(avatar.faction);
                    target.cosm.addCrew(avatar);
                    currentShip = target;
                    PROCESS_REGISTER.currentCosm = target.cosm;
                    newCosm.init();
                    goInside = true;
                }
                else if (currentSession.stations.Contains(target))
                {
                    Crew g;
                    if (PROCESS_REGISTER.currentCosm != null)
                    {
                        PROCESS_REGISTER.currentCosm.crew.TryRemove(avatar.id, out g);
                    }
                    MicroCosm newCosm = new MicroCosm(target, target.topD, target.botD, 0);
                    Vector2 destination2 = new Vector2((float)(where % newCosm.width * 16), (float)(where / newCosm.width * 16));
                    avatar.pendingPosition = destination2;
                    target.cosm = newCosm;
                    target.updateFaction(avatar.faction);
                    target.cosm.addCrew(avatar);
                    currentShip = target;
                    PROCESS_REGISTER.currentCosm = target.cosm;
                    newCosm.init();
                    goInside = true;
                }
                else
                {
                    SCREEN_MANAGER.alerts.Enqueue("ship not found");
                    return false;
                }
            }
            else
            {
                // No session means no ship or station list to search, so the jump fails.
                SCREEN_MANAGER.alerts.Enqueue("How the hell is your session missing?");
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only while a game file is loaded and all of these hold for the color reduced to its
        /// base rotation. It is not zero in every channel and is not an empty, shield or T1 armor
        /// tile. TILEBAG allows unlocking it, at least one core node is left, and CHARACTER_DATA
        /// does not already have it. The ref argument is left unchanged.
        /// </summary>
        public static bool canUnlockModule(ref Color moduleColorKey)
        {
            if (currentGame != null)
            {
                Color colorKey = TILEBAG.getBaseRotationColor(moduleColorKey);
                bool relevant = !(colorKey.R == 0 && colorKey.G == 0 && colorKey.B == 0 && colorKey.A == 0);
                bool isModule = !TILEBAG.isEmptyTileColor(ref colorKey) && !TILEBAG.isShieldTileColor(ref colorKey) && !TILEBAG.isT1ArmorTileColor(ref colorKey);
                bool canUnlock = TILEBAG.canUnlockModule(colorKey);
                bool hasNodes = CHARACTER_DATA.coreNodes > 0;
                if (relevant && canUnlock && hasNodes && isModule && !CHARACTER_DATA.hasModule(colorKey))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlocks every non-transparent color in the base color's rotation group, so all rotations
        /// of a module open together, or only the base color when it has no group. One core node is
        /// spent either way.
        /// </summary>
        public static bool unlockModule(ref Color moduleColorKey)
        {
            if (canUnlockModule(ref moduleColorKey))
            {
                Color colorKey = TILEBAG.getBaseRotationColor(moduleColorKey);
                if (TILEBAG.rotationGroups.ContainsKey(colorKey))
                {
                    foreach (Color c in TILEBAG.rotationGroups[colorKey])
                    {
                        if (c != Color.Transparent)
                            CHARACTER_DATA.unlockModule(c);
                    }
                }
                else
                    CHARACTER_DATA.unlockModule(colorKey);
                CHARACTER_DATA.coreNodes--;
                return true;
            }
            return false;
        }
    }
}
