/*
 * Lists session entry modes as bytes, flyin 0 through warpin 6.
 */
namespace CoOpSpRpG
{
    public enum SessionEntry : byte
    {
      flyin,
      spawn,
      preexisting,
      hidden,
      unhide,
      flyin_randomize,
      warpin,
    }
}
