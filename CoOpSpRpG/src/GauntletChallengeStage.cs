/*
 * Declares the gauntlet's stage, threat and zone-effect enums. Stage values follow declaration
 * order, so idle is 0 and the default, and the blank lines only group members without affecting
 * numbering.
 */
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
  public enum GauntletChallengeStage : int
  {
    idle,
    awaiting_entry,

    hazard_dialogue,
    spawn_boss,
    boss_battle,

    spawn_enemies,
    fighting_enemies,

    drop_reward,

    displaying_reward_beacon,

    next_stage_dialogue,

    spawn_artillery,
    waiting_4_seconds,

    offer_next_stage,

    boss_dialogue,
    setup_shop,

    repair_visitors,
    setup_repair,

    completed_icon,
    waiting_5_seconds,
    waiting_10_seconds,
    targeting_10,
    boarding_beam_activation,
    check_artillery,
  }
  /// <summary>
  /// Threat kinds, with battle at 0 as the default value.
  /// </summary>
  public enum GauntletChallengeThreatType : int
  {
    battle,
    missile_barrage,
    drone_swarm,
    turrets,
    boarding_pod,
    fire_start,
    mine_field,
    shield_disable,
  }
  public enum GauntletZoneEffect : int
  {
    locked_in,
    shields_disabled,
    no_boost,
    artillery_barrage,
  }
}
