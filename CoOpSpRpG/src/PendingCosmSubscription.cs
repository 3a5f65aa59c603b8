/*
 * Plain data linking offered crew and a position to a requested MicroCosm.
 */
using System;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class PendingCosmSubscription
    { 
    public UInt32 id;
    public Crew offered;
    public Vector2 position;
    public MicroCosm requested;
    public PendingSubscriptionStatus status;
}
}
