/*
 * Lists power connection states as bytes, no_tile being 0.
 */
namespace CoOpSpRpG
{
    public enum PowerConnectTracker : byte
    {
        no_tile,
        no_use,
        no_power,
        share_power,
        has_power,
        creates_power,
        unprocessed_mover,
    }
}
