/*
 * Lists window modes as ushort values: fullscreen 0, borderless 1, windowed 2.
 */
namespace CoOpSpRpG
{
    public enum WindowMode : ushort
    {
        fullscreen,
        borderless,
        windowed,
    }
}
