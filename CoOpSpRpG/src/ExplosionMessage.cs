/*
 * Carries a 64-bit id, a location value and an ExplosionType.
 */
namespace CoOpSpRpG
{
  public struct ExplosionMessage
  {
    public ulong id;
    public uint location;
    public ExplosionType type;
  }
}
