/*
 * Carries a path end point and four movement flags; Init sets the can-see and can-follow flags
 * true and the other two false, leaving PathEnd unchanged.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    internal struct MovementUpdateData
    {
        internal Vector2 PathEnd;

        internal bool bCanSeeDestination;

        internal bool bCanFollowPath;

        internal bool bIsOnPath;

        internal bool bInDesiredRange;

        internal void Init()
        {
            bCanSeeDestination = true;
            bCanFollowPath = true;
            bIsOnPath = false;
            bInDesiredRange = false;
        }
    }
}
