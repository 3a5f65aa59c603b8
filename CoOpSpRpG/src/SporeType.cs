/*
 * Lists spore colours as bytes: red 0, green 1, blue 2.
 */
namespace CoOpSpRpG
{
    public enum SporeType : byte
    {
        red, green, blue,
    }
}
