/*
 * Lists enemy affixes as ushort values numbered by position, starting with reduced_damage at 0.
 */
namespace CoOpSpRpG
{
  public enum EnemyAffix : ushort
  {
    reduced_damage,
    bonus_damage,
    randomly_explodes,
    dodges,
    no_shields,
    fast,
    sniper,
    shielded,
    resistant,
  }
}
