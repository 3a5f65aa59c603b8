/*
 * Fixes quest reward kinds to explicit int codes 0 to 3.
 */
namespace CoOpSpRpG
{
    public enum QuestRewardType : int
    {
        credits = 0,
        mastery_point = 1,
        item = 2,
        code = 3
    }
}
