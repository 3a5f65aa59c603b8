using System;
using Microsoft.Xna.Framework;
using WaywardExtensions;

namespace CoOpSpRpG
{
    /// <summary>
    /// Use this stage when we need to check to see if we've entered a station
    /// </summary>
    public class EntersStationStage : QuestStage
    {
        /// <summary>
        /// lastTested starts at zero, so a ship whose id is zero is never checked; any other id is
        /// checked once per change of ship.
        /// </summary>
        UInt64 target;
        UInt64 lastTested;
        string interestPoint;

        /// <summary>
        /// Used when we need to track an enter event on a known station
        /// </summary>
        /// <param name="uid">The UID of that station</param>
        public EntersStationStage(UInt64 uid)
        {
            target = uid;
            // A stage that points at itself stays active; setting nextStage to null is what ends
            // it.
            nextStage = this;
        }

        /// <summary>
        /// Used when we need to track an enter event based on the area a station was in, regardless of what iuts UID is
        /// </summary>
        public EntersStationStage(string pointOfInterest)
        {
            interestPoint = pointOfInterest;
            nextStage = this;
        }

        /// <summary>
        /// Always returns false; completion is signalled only through nextStage becoming null.
        /// </summary>
        public override bool test(float elapsed)
        {
            // Only re-checks when the player moves to a different ship, so staying aboard the same
            // station costs nothing per frame.
            if (PLAYER.currentShip != null && PLAYER.currentShip.id != lastTested)
            {
                lastTested = PLAYER.currentShip.id;
                // With the string constructor target stays zero, so this match applies only to the
                // UID constructor.
                if (PLAYER.currentShip.id == target)
                {
                    this.nextStage = null;
                }
                else if (interestPoint != null && PLAYER.currentShip.GetType() == typeof(Station) && PLAYER.currentSession.pointsOfInterest != null)
                {
                    for (int i = 0; i < PLAYER.currentSession.pointsOfInterest.Length;i++)
                    {
                        // valuesOfInterest is indexed with the same i as pointsOfInterest, so both
                        // arrays must be at least as long as pointsOfInterest.
                        if (Vector2.Distance(PLAYER.currentSession.pointsOfInterest[i], PLAYER.currentShip.position) < 200 &&
                            PLAYER.currentSession.valuesOfInterest[i] == interestPoint)
                        {
                            this.nextStage = null;
                        }
                    }
                }
            }

            return false;
        }
    }
}
