/*
 * Declares a three-way horizontal alignment and a callback type that takes a gate name.
 */
namespace CoOpSpRpG
{
  public enum HorizontalAlignment : ushort
  {
    left,
    center,
    right,
  }
  public delegate void HoverGateIcon(string gateName);
}
