/*
 * Lists sort directions as ushort values; none is last, at 2.
 */
namespace CoOpSpRpG
{
    public enum SortType : ushort
    {
        horizontal, 
        vertical,
        none
    }
}
