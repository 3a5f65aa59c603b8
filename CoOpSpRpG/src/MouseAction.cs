/*
 * Names mouse actions as ushort values, none being the zero default.
 */
namespace CoOpSpRpG
{
    public enum MouseAction : ushort
    {
        none,
        leftClick,
        rightClick,
        leftDrag,
        rightDrag,
        leftRelease,
        shiftLeftClick,
        middleDrag,
    }
}
