/*
 * Enumerates challenge dialogue kinds, reward kinds and challenge kinds. The reward and challenge
 * enums start with none, so none is their default value.
 */
namespace CoOpSpRpG
{
  public enum ChallengeDialogueType : int
  {
    simple_fight,
    risk_v_reward,
    cloning_vat,
  }
  public enum ChallengeRewardType : int
  {
    none,
    tuning_kit,
    grey_goo,
    consumables,
    boss_rewards,
    gauntlet_modifier,
    junk,
  }
  public enum ChallengeType : int
  {
    none,
    initialSpawn,
    boss_battle,
    clear_enemies,
    free_loot,
    resurrect,
    visible_mines,
    invisible_mines,
    shop,
    repair,
    artillery_lock,
  }
}
