/*
 * Lists text input modes as ushort values, digits 0 to nonUTFchars 5.
 */
namespace CoOpSpRpG
{
    public enum TextInputType : ushort
    {
        digits,
        textNW,
        textFull,
        resolution,
        chars,
        nonUTFchars
    }
}
