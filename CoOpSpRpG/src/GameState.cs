/*
 * Lists game run states, with stopped at 0 as the default.
 */
namespace CoOpSpRpG
{
  public enum GameState : uint
  {
    stopped,
    running,
    paused,
    saving,
  }
}
