/*
 * Lists fire modes. none is 7, so the default value is guns_only.
 */
namespace CoOpSpRpG
{
  public enum FireType : byte
  {
    guns_only,
    laser,
    cyan_beam,
    big_red,
    huge_red,
    quark,
    ion,
    none,
    beam,
  }
}
