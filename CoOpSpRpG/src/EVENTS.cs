/*
 * Acts as a static broadcast hub. Code that detects something in the game calls one of the report
 * or action methods, and every handler other classes have attached to the matching static event
 * runs synchronously on the caller's thread, in the order it was added. Publishers and subscribers
 * refer only to this class, never to each other, so either side can change without touching the
 * other. When nobody has subscribed, the event field is null and the call does nothing. An
 * exception thrown by a handler propagates back to the reporting method's caller and skips the
 * handlers after it.
 */
using Microsoft.Xna.Framework;
using System;
using WaywardExtensions;

//This static class allows for disconnected classes to hook onto eachothers
// events (like in the Observer pattern).
// EVENTS throws the proper event after checking to make sure it's not null (meaning no one is listening to it)

namespace CoOpSpRpG
{
    public static class EVENTS
    {

        public static event CosmInit cosmInit;
        /// <summary>
        /// Handlers get the MicroCosm instance itself, so any change one handler makes to it is
        /// seen by later handlers and by the caller.
        /// </summary>
        public static void initCosm(MicroCosm cosm)
        {
            if (cosmInit != null)
            {
                cosmInit(cosm);
            }
        }
        public static event ChangingShip changingShip;
        public static void reportChangingShip(Ship ship)
        {
            if (changingShip != null)
            {
                changingShip(ship);
            }
        }
        public static event TrackShip trackShip;
        public static void track(Puppet ship)
        {
            if (trackShip != null)
            {
                trackShip(ship);
            }
        }

        public static event OverlayPopUp overlayPopUp;
        public static void reportOverlay(ScreenOverlay overlay)
        {
            if (overlayPopUp != null)
            {
                overlayPopUp(overlay);
            }
        }

        public static event DockStatusChanged dockStatusChanged;
        /// <summary>
        /// The same event covers both docking and undocking, so handlers must read docked to tell
        /// which happened; parent and child are always passed in that order.
        /// </summary>
        public static void reportDock(bool docked, Ship parent, Ship child)
        {
            if (dockStatusChanged != null)
            {
                dockStatusChanged(docked, parent, child);
            }
        }

        public static event ShipDied shipDied;
        public static void reportShipDeath(Ship ship)
        {
            if (shipDied != null)
            {
                shipDied(ship);
            }
        }
        public static event ResearchItemCompleted researchItemCompleted;
        public static void researchCompleted(ResearchProgress item)
        {
            if (researchItemCompleted != null)
            {
                researchItemCompleted(item);
            }
        }

        public static event CrewItemUse crewItemUse;
        /// <summary>
        /// payload is passed by reference, so every handler sees the same byte array, and a handler
        /// that writes into it changes what later handlers and the caller read.
        /// </summary>
        public static void reportItemUse(Crew source, MicroCosm cosm, Vector2 target, byte[] payload)
        {
            if (crewItemUse != null)
            {
                crewItemUse(source, cosm, target, payload);
            }
        }

        public static event MissileFired missileFired;
        public static void reportMissile(Ship ship, Missile m)
        {
            if (missileFired != null)
            {
                missileFired(ship, m);
            }
        }

        public static event MissileExplode missileExplode;
        public static void reportMissileHit(Actor hit, Missile m)
        {
            if (missileExplode != null)
            {
                missileExplode(hit, m);
            }
        }

        public static event BeamFired beamFired;
        /// <summary>
        /// All six arguments are forwarded unchanged; direction and index are bytes, so callers
        /// must keep them within 0 to 255.
        /// </summary>
        public static void reportBeamActive(byte direction, byte index, Vector2 end, Ship origin, Ship hit, BeamParticleRev3 particle)
        {
            if (beamFired != null)
            {
                beamFired(direction,index,end,origin,hit,particle);
            }
        }
        public static event BulletCreated bulletCreated;
        public static void reportBulletCreated(Bullet bullet)
        {
            if (bulletCreated != null)
            {
                bulletCreated(bullet);
            }
        }
        public static event BulletFired bulletFired;
        /// <summary>
        /// isBeam lets one event serve both projectile and beam turrets; handlers receive the
        /// bullet and the aim vector exactly as the caller built them.
        /// </summary>
        public static void reportTurretFired(Ship ship, Turret turret, Bullet bullet, Vector2 aim, bool isBeam)
        {
            if (bulletFired != null)
            {
                bulletFired(ship, turret, bullet,aim,isBeam);
            }
        }

        /// <summary>
        /// SimpleEvent carries no arguments and is shared by inventoryOpened, resourcesChanged and
        /// blockadeBust, so one parameterless handler method can be attached to any of them.
        /// </summary>
        public static event SimpleEvent inventoryOpened;
        public static void inventoryOpen()
        {
            if (inventoryOpened != null)
            {
                inventoryOpened();
            }
        }
        public static event SimpleEvent resourcesChanged;
        public static void resourceChange()
        {
            if (resourcesChanged != null)
            {
                resourcesChanged();
            }
        }

        public static event RelayStationDeath relayStationDeath;
        public static void reportRelayDeath(UInt64 id)
        {
            if (relayStationDeath != null)
            {
                relayStationDeath(id);
            }
        }

        public static event TargetSelected targetSelected;
        public static void reportTargetSelected(UInt64 id)
        {
            if (targetSelected != null)
            {
                targetSelected(id);
            }
        }

        public static event TargetLocked targetLocked;
        public static void reportTargetLocked(UInt64 id)
        {
            if (targetLocked != null)
            {
                targetLocked(id);
            }
        }

        /// <summary>
        /// goodsSold and goodsPurchased take the same arguments; quantity is a signed int while
        /// price is unsigned, and both are forwarded without any check.
        /// </summary>
        public static event GoodsSold goodsSold;
        public static void reportGoodsSold(InventoryItemType type, int quantity, UInt32 price)
        {
            if (goodsSold != null)
            {
                goodsSold(type, quantity, price);
            }
        }

        public static event GoodsPurchased goodsPurchased;
        public static void reportGoodsPurchased(InventoryItemType type, int quantity, UInt32 price)
        {
            if (goodsPurchased != null)
            {
                goodsPurchased(type, quantity, price);
            }
        }

        public static event BigPirateDeath bigPirateDeath;
        public static void reportBigPirateDeath(UInt64 id)
        {
            if (bigPirateDeath != null)
            {
                bigPirateDeath(id);
            }
        }

        public static event PirateStationDeath pirateStationDeath;
        public static void reportPirateStationDeath(UInt64 id, int howManyLost)
        {
            if (pirateStationDeath != null)
            {
                pirateStationDeath(id, howManyLost);
            }
        }

        public static event SmallPirateDeath smallPirateDeath;
        public static void reportSmallPirateDeath(UInt64 id)
        {
            if (smallPirateDeath != null)
            {
                smallPirateDeath(id);
            }
        }

        public static event SectorChange sectorChange;
        /// <summary>
        /// Both the previous and the new sector grid are sent together, so handlers see the move as
        /// one old/new pair.
        /// </summary>
        public static void reportChangeSector(Point oldGrid, Point newGrid)
        {
            if (sectorChange != null)
            {
                sectorChange(oldGrid, newGrid);
            }
        }

        public static event CrewDied crewDied;
        public static void reportCrewDeath(Crew c)
        {
            if (crewDied != null)
            {
                crewDied(c);
            }
        }

        public static event ScreeSwitchModActivate screenSwitched;
        public static void activateScreenRoom(string name)
        {
            if (screenSwitched != null)
            {
                screenSwitched(name);
            }
        }

        public static event IconScannedEvent iconScanned;
        public static void scanIcon(POEIcon s, Point grid)
        {
            if (iconScanned != null)
            {
                iconScanned(s, grid);
            }
        }

        public static event ResearchUnlockEvent lootUnlocked;
        /// <summary>
        /// The event field is named lootUnlocked while the method and delegate type speak of
        /// research; subscribe to lootUnlocked to receive these ids.
        /// </summary>
        public static void unlockResearch(UInt32 id)
        {
            if (lootUnlocked != null)
            {
                lootUnlocked(id);
            }
        }

        public static event TriggerRoomEntered triggerRoomEntered;
        /// <summary>
        /// Removes every handler attached to triggerRoomEntered in one step and touches no other
        /// event. Assigning null is allowed here only because the event is declared in this class.
        /// After this, enterTriggerRoom does nothing until something subscribes again.
        /// </summary>
        public static void cleanEvents()
        {
            triggerRoomEntered = null;
        }
        public static void enterTriggerRoom(object sender)
        {
            if (triggerRoomEntered != null)
            {
                triggerRoomEntered(sender);
            }
        }

        public static event SimpleEvent blockadeBust;
        public static void bustBlockade()
        {
            if (blockadeBust != null)
            {
                blockadeBust();
            }
        }

        public static event HoverGateIcon hoveredAGate;
        public static void hoveredOverGate(string gateName)
        {
            if (hoveredAGate != null)
            {
                hoveredAGate(gateName);
            }
        }

        public static event PlayerDeath playerDeath;
        public static void reportPlayerDeath(object sender)
        {
            if (playerDeath != null)
            {
                // Handlers use the sender-plus-arguments shape, but the arguments are always
                // EventArgs.Empty, so the sender is the only data they get.
                playerDeath(sender, EventArgs.Empty);
            }
        }

        public static event StationDungeonGeneration dungeonGeneration;
        public static void reportGeneratedDungeon(Station generated)
        {
            if (dungeonGeneration != null)
            {
                dungeonGeneration(generated);
            }
        }
    }
}
