/*
 * Tracks a pathing request's progress; Waiting is 0, the default.
 */
namespace CoOpSpRpG
{
    public enum PathingRequestState : byte
    {
        Waiting,
        Calculating,
        NoPathFound,
        PartialPathFound,
        PathFound,
    }
}
