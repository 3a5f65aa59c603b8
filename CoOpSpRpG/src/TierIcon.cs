/*
 * Lists tier icons as ushort values; tier25 sits between tier2 and tier3.
 */
namespace CoOpSpRpG
{
    public enum TierIcon : ushort
    {
        none,        
        tier1,
        tier2,
        tier25,
        tier3,
        tier4,
        resource
    }
}
