/*
 * Declares a callback receiving the StatsType group that changed.
 */
namespace CoOpSpRpG
{
    public delegate void StatsUpdatedDelegate(StatsType UpdatedType);
}
