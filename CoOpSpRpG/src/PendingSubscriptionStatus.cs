/*
 * Lists subscription outcomes; pending is 0, so a default value reads pending.
 */
namespace CoOpSpRpG
{
    public enum PendingSubscriptionStatus : byte
    {
        pending,
        subscribed_successfully,
        connection_rejected,
        position_invalid,
        position_causes_death,
    }



}
