/*
 * Automatic door whose two leaves are tiles[1] and tiles[2]. setActiveTiles registers the trigger
 * tiles, and trip unblocks both leaves and sets the animation's target. animate re-seals the air
 * once the animation is back at step 0, checking every 0.2 seconds, and keeps both leaves fully
 * blocked while the door is locked. activate does nothing, so only trip opens the door.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class Door : Module, Activateable
    {
        const float checkDur = 0.2f;
        float checkTimer;
        public bool open = true, locked = false;
        public int animState = 0;

        public Door(ModTile[] list)
            : base(list)
        {
            type = ModuleType.door;
            active = true;
            animIndex = 1;
        }
        public Door()
        {
            type = ModuleType.door;
            active = true;
            animIndex = 1;
        }

        /// <summary>
        /// While locked, the leaves stay blocked, yet open and animState are still set; the next
        /// animate call re-blocks both tiles.
        /// </summary>
        public void trip(ShipActor crew, MicroCosm cosm)
        {
            if (!locked && animation != null)
            {
                (animation as ModDoorAnim).setTarget(crew);
            }
            if (!open && !locked)
            {
                tiles[1].airBlocking = false;
                tiles[1].blocking = false;
                tiles[2].airBlocking = false;
                tiles[2].blocking = false;
            }
            open = true;
            animState = 2;
        }

        public override void animate(float elapsed)
        {
            if (locked)
            {
                tiles[1].airBlocking = true;
                tiles[1].blocking = true;
                tiles[2].airBlocking = true;
                tiles[2].blocking = true;
            }
            else if (open)
            {
                // Checks run every 0.2 seconds of elapsed time: with 0.15 per frame, the second
                // frame (0.30) checks and resets the timer.
                checkTimer += elapsed;
                if (checkTimer > checkDur)
                {
                    checkTimer = 0;
                    if (animation == null)
                    {
                        // Closing restores only airBlocking and leaves blocking false, so once
                        // opened, the leaves remain passable and only the air is sealed.
                        tiles[1].airBlocking = true;
                        tiles[2].airBlocking = true;
                        open = false;
                    }
                    else if ((animation as ModDoorAnim).step == 0)
                    {
                        tiles[1].airBlocking = true;
                        tiles[2].airBlocking = true;
                        open = false;
                    }
                }
            }
            // animState counts down once per animate call, so after a trip it stays positive for
            // two calls.
            if (animState > 0)
            {
                animState--;
            }
        }

        public void activate(Crew crew, MicroCosm cosm, Vector2 target)
        {
        }

        /// <summary>
        /// The tip appears only when a ModDoorAnim has its toggle set; otherwise the tip is null.
        /// </summary>
        public string getTip()
        {
            if (animation != null && (animation as ModDoorAnim).toggle)
            {
                return "Door is locked open";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rotation 0 registers both leaves plus up to two tiles outward through neighbor slots 1
        /// and 6, and rotation 1 uses slots 3 and 4. Any other rotation registers nothing. Each
        /// chain stops at the first null neighbour, so at most ten registrations are made.
        /// </summary>
        public void  setActiveTiles(MicroCosm cosm)
        {
 	        switch(rotation)
            {
                case 0:
                    tiles[2].setTrigger(this);
                    if (tiles[2].neighbors[1] != null)
                    {
                        tiles[2].neighbors[1].setTrigger(this);
                        if (tiles[2].neighbors[1].neighbors[1] != null)
                        {
                            tiles[2].neighbors[1].neighbors[1].setTrigger(this);
                        }
                    }
                    if (tiles[2].neighbors[6] != null)
                    {
                        tiles[2].neighbors[6].setTrigger(this);
                        if (tiles[2].neighbors[6].neighbors[6] != null)
                        {
                            tiles[2].neighbors[6].neighbors[6].setTrigger(this);
                        }
                    }
                    tiles[1].setTrigger(this);
                    if (tiles[1].neighbors[1] != null)
                    {
                        tiles[1].neighbors[1].setTrigger(this);
                        if (tiles[1].neighbors[1].neighbors[1] != null)
                        {
                            tiles[1].neighbors[1].neighbors[1].setTrigger(this);
                        }
                    }
                    if(tiles[1].neighbors[6]!=null)
                    {
                        tiles[1].neighbors[6].setTrigger(this);
                        if(tiles[1].neighbors[6].neighbors[6]!=null)
                        {
                            tiles[1].neighbors[6].neighbors[6].setTrigger(this);
                        }
                    }
                    break;
                case 1:
                    //up and down
                    tiles[2].setTrigger(this);
                    if (tiles[2].neighbors[3] != null)
                    {
                        tiles[2].neighbors[3].setTrigger(this);
                        if (tiles[2].neighbors[3].neighbors[3] != null)
                        {
                            tiles[2].neighbors[3].neighbors[3].setTrigger(this);
                        }
                    }
                    if (tiles[2].neighbors[4] != null)
                    {
                        tiles[2].neighbors[4].setTrigger(this);
                        if (tiles[2].neighbors[4].neighbors[4] != null)
                        {
                            tiles[2].neighbors[4].neighbors[4].setTrigger(this);
                        }
                    }
                    tiles[1].setTrigger(this);
                    if (tiles[1].neighbors[3] != null)
                    {
                        tiles[1].neighbors[3].setTrigger(this);
                        if (tiles[1].neighbors[3].neighbors[3] != null)
                        {
                            tiles[1].neighbors[3].neighbors[3].setTrigger(this);
                        }
                    }
                    if (tiles[1].neighbors[4] != null)
                    {
                        tiles[1].neighbors[4].setTrigger(this);
                        if (tiles[1].neighbors[4].neighbors[4] != null)
                        {
                            tiles[1].neighbors[4].neighbors[4].setTrigger(this);
                        }
                    }
                    break;
            }
        }
    }
}
