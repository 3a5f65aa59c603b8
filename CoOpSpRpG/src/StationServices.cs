/*
 * Lists station services; repair is the only member, value 0.
 */
namespace CoOpSpRpG
{
    public enum StationServices
    {
        repair,
    }
}
