/*
 * Lists languages, where english, the only member, is 0.
 */
namespace CoOpSpRpG
{
  public enum HumanLanguage : uint
  {
    english,
  }
}
