/*
 * Lists meta node kinds, with none as the zero default.
 */
namespace CoOpSpRpG
{
    public enum MetaNodeType
    {
        none,
        MountMenu,
        TrackIndicator,
    }
}
