using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WaywardExtensions;
using WaywardArtemis;
using Lidgren.Network;

namespace CoOpSpRpG
{
    /**Mostly an anchor point, exists to give ships a place to attach.  Also defines where that
     * point is relative to the host.*/
    public class DockSpot : Animation
    {
        public Ship parent;
        public Airlock airlock;
        public DockSpot docked;
        public Vector2 offset;
        public Vector2 position; //actual world position
        public Vector2 origin;
        public Vector2 internalDestination;
        public float rotationOffset;
        /// <summary>
        /// The sheet holds two 21x56 frames side by side: green at x 0 for an active spot, red at x
        /// 21 otherwise.
        /// </summary>
        Texture2D art;
        public uint pivotTile;
        public ConcurrentQueue<Crew> incomingCrew;

        bool dockSetup;

        /// <summary>
        /// Source rectangles into the dock art; the second frame starts where the first one ends.
        /// </summary>
        static Rectangle green = new Rectangle(0, 0, 21, 56);
        static Rectangle red = new Rectangle(21, 0, 21, 56);
        static Color intensityCol = new Color(64,0,0);

        public bool active;

        /// <summary>
        /// The world position is left at zero until the first step, so a draw before any step lands
        /// at the origin.
        /// </summary>
        public DockSpot(Ship host, Airlock mod, Vector2 whereDraw, float rotate)
        {
            incomingCrew = new ConcurrentQueue<Crew>();

            airlock = mod;
            parent = host;
            offset = whereDraw;
            rotationOffset = rotate;
            origin = new Vector2(10.5f, 14);
            art = SCREEN_MANAGER.GameArt[52];
            visible = true;
        }

        /// <summary>
        /// Hides the spot unless both tiles at pivotTile and pivotTile+1 in the host's bottom layer
        /// have alpha above 200; pivotTile must leave room for that second index.
        /// </summary>
        public void checkHealth()
        {
            if (parent.botD[(int)pivotTile].A > 200
                && parent.botD[(int)pivotTile+1].A > 200)
            {
                visible = true;
            }
            else
            {
                visible = false;
            }
        }

        /// <summary>
        /// Links only this side; the remote spot has to be told separately. Without an airlock
        /// nothing is set up here, and step will keep retrying while docked is set.
        /// </summary>
        public void dockHere(DockSpot remote)
        {
            docked = remote;
            if (airlock != null)
            {
                airlock.dockingSetupNeeded = true;
                dockSetup = true;
            }
        }

        /// <summary>
        /// Only reports whether the link should break; nothing is undocked here, so the caller has
        /// to act on a true result.
        /// </summary>
        public bool stress(float breakChance)
        {
            if (docked != null && RANDOM.chance(breakChance))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Like undock, but also asks our own airlock to be destroyed. Does nothing when not
        /// docked, so an airlock on a free spot is never flagged.
        /// </summary>
        public void destroy()
        {
            if (docked != null)
            {
                // Clear the remote link before our own reference, since docked is still needed to
                // reach the other side.
                docked.docked = null;
                if (docked.airlock != null)
                {
                    docked.airlock.clearDocking = true;
                }
                docked = null;
                if (airlock != null)
                {
                    airlock.destructionRequested = true;
                    airlock.clearDocking = true;
                    dockSetup = false;
                }
            }
        }

        /// <summary>
        /// Breaks the link on both sides and asks both airlocks to clear their docking; calling it
        /// twice is harmless.
        /// </summary>
        public void undock()
        {
            if (docked != null)
            {
                docked.docked = null;
                if (docked.airlock != null)
                {
                    docked.airlock.clearDocking = true;
                }

                docked = null;

                if (airlock != null)
                {
                    airlock.clearDocking = true;
                    dockSetup = false;
                }
            }
        }

        /// <summary>
        /// Position is rebuilt every step from the host's origin and rotation, so offset is in host
        /// art space and must not be changed to world space.
        /// </summary>
        public override void step(float elapsed, BattleSession session)
        {
            //find the offset first!  And convert to the real position
            Matrix rotation = Matrix.CreateRotationZ(parent.rotationAngle);
            position = Vector2.Transform(offset - parent.artOrigin, rotation) + parent.position;

            // Catches links made before an airlock existed, or a link set by the far side's undock
            // path; dockSetup keeps the request to once per link.
            if (docked != null && !dockSetup && airlock != null)
            {
                airlock.dockingSetupNeeded = true;
                dockSetup = true;
            }

            Crew next;
            // Crew queued from other threads are all handed over here; if the link broke meanwhile
            // they become corpses instead of being dropped.
            while (incomingCrew.TryDequeue(out next))
            {
                if (docked != null)
                {
                    docked.receiveCrew(next);
                }
                else
                {
                    //the receiving ship isn't there floating in space?!  Well we should just treat this as death.  The body will still appear (no soul though . . . . . )
                    next.currentCosm = null;
                    parent.newCorpses.Enqueue(next);
                    if (next == PLAYER.avatar)
                    {
                        SCREEN_MANAGER.goto_screen("EVA");
                    }
                }
            }
        }

        /// <summary>
        /// The player is moved by switching ships; anyone else is placed at internalDestination
        /// scaled from tiles to pixels.
        /// </summary>
        public void receiveCrew(Crew c)
        {
            if (c == PLAYER.avatar)
            {
                PLAYER.jumpToShip(parent, this);
            }
            else
            {
                // Uses the airlock's own cosm when one exists. If the airlock is missing or has no
                // cosm, the ship's existing cosm is used, or a fresh one is built for the whole ship
                // when there is none.
                if (parent.cosm != null && airlock != null && airlock.cosm != null)
                {
                    //just get the crew down here, technically we could have the holds from the hosting ship float over!  Just do that
                    c.pendingPosition = internalDestination * WaywardArtemis.Tile.v_dim;
                    airlock.cosm.addCrew(c);
                }
                else if (parent.cosm != null)
                {
                    c.pendingPosition = internalDestination * WaywardArtemis.Tile.v_dim;
                    parent.cosm.addCrew(c);
                }
                else
                {
                    //We need to construct a cosm.  It's cool though, I made a method just for this!  See, planning works sometimes!
                    parent.cosm = new MicroCosm(parent, parent.topD, parent.botD, 0);
                    c.pendingPosition = internalDestination * WaywardArtemis.Tile.v_dim;
                    parent.cosm.addCrew(c);
                    // init runs after addCrew, so the new crew member is already inside when the
                    // cosm starts.
                    parent.cosm.init();
                }
            }
        }

        public void draw(SpriteBatch batch, float scale)
        {
            if (visible)
            {
                if (active)
                {
                    // intensityCol is used as the tint, darkening the sprite to a low red; it is
                    // drawn at half scale.
                    batch.Draw(art, position, green, intensityCol, parent.rotationAngle + rotationOffset, origin, 0.5f, 0, 1f);
                }
                else
                {
                    batch.Draw(art, position, red, intensityCol, parent.rotationAngle + rotationOffset, origin, 0.5f, 0, 1f);
                }
            }
        }
    }
}
