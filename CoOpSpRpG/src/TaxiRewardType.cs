/*
 * Fixes taxi reward kinds to explicit int codes 0 to 2.
 */
namespace CoOpSpRpG
{
    public enum TaxiRewardType : int
    {
        credits = 0,
        blueprints = 1,
        item = 2,
    }
}
