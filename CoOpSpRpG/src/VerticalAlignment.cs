/*
 * Lists vertical alignments as ushort values: top 0, center 1, bottom 2.
 */
namespace CoOpSpRpG
{
    public enum VerticalAlignment : ushort
    {
        top,
        center,
        bottom,
    }
}
