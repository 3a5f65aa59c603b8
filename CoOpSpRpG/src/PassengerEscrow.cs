/*
 * Keeps a taxi passenger job alive as a quest, with a green arrow and tooltip for the destination.
 * The job is dropped when the stay timer runs out, the player is no longer in the ship they had at
 * pickup, or the active quest count changes. It is built either from a GenericPassenger at pickup
 * or from saved data, and both paths set up the same arrow and tooltip.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class PassengerEscrow : TriggerEvent
    {
        /// <summary>
        /// Id of the ship at pickup; being in any other ship, or none, ends the job.
        /// </summary>
        ulong sid;
        /// <summary>
        /// Size the active quest list should have while this escrow is in it. Because it is set to
        /// the current count plus one, the caller has to add the escrow to that list right after
        /// building it.
        /// </summary>
        int qCount;
        Vector2 dest;
        Point grid;
        TaxiRewardType type;
        int credits;
        float duration;
        /// <summary>
        /// Seconds elapsed; saved so a reload continues the countdown, and it starts at 0 for a new
        /// passenger.
        /// </summary>
        float timer;

        /// <summary>
        /// The read order must match writeData exactly.
        /// </summary>
        public PassengerEscrow(BinaryReader r)
        {
            sid = r.ReadUInt64();
            qCount = r.ReadInt32();
            dest = new Vector2 (r.ReadSingle(), r.ReadSingle());
            grid = new Point (r.ReadInt32(), r.ReadInt32());
            type = (TaxiRewardType) r.ReadInt32();
            credits = r.ReadInt32();
            duration = r.ReadSingle();
            timer = r.ReadSingle();
            name = "Passenger destination";
            PLAYER.addGreenArrow(name, grid, dest, this);
            tip = new ToolTip();
            tip.tip = name;
            tip.setDescription("Passenger wants transport to this location.");
            tip.addStat("Reward", type.ToString(), true);
            if (type == TaxiRewardType.credits)
            {
                tip.cost = SCREEN_MANAGER.formatCreditString(credits);
            }
        }

        public override void writeData(BinaryWriter w)
        {
            w.Write(sid);
            w.Write(qCount);
            w.Write(dest.X);
            w.Write(dest.Y);
            w.Write(grid.X);
            w.Write(grid.Y);
            w.Write((int)type);
            w.Write(credits);
            w.Write(duration);
            w.Write(timer);
        }

        public PassengerEscrow(GenericPassenger source)
        {
            name = "Passenger destination";
            sid = PLAYER.currentShip.id;
            qCount = PLAYER.currentGame.activeQuests.Count + 1;
            dest = source.destinationLocation;
            grid = source.destinationGrid;
            type = source.rewardType;
            credits = source.creditValue;
            duration = source.stayDuration;
            PLAYER.addGreenArrow(name, grid, dest, this);
            tip = new ToolTip();
            tip.tip = name;
            tip.setDescription("Passenger wants transport to this location.");
            tip.addStat("Reward", type.ToString(), true);
            if (type == TaxiRewardType.credits)
            {
                tip.cost = SCREEN_MANAGER.formatCreditString(credits);
            }
        }

        /// <summary>
        /// With a duration of 60, the quest ends on the first call where the accumulated timer
        /// exceeds 60. Any quest added or removed elsewhere also ends it, because the count no
        /// longer equals qCount.
        /// </summary>
        public override bool test(float elapsed)
        {
            timer += elapsed;
            if (timer > duration || PLAYER.currentShip == null || PLAYER.currentShip.id != sid || PLAYER.currentGame.activeQuests.Count != qCount)
            {
                PLAYER.currentGame.activeQuests.Remove(this);
                PLAYER.removeGreenArrow(name);
                return true;
            }
            return false;
        }
    }
}
