/*
 * Trigger event whose test always returns false, so it never advances.
 */
namespace CoOpSpRpG
{
    public class IdleConversationQuest : TriggerEvent
    {
        public override bool test(float elapsed)
        {
            return false;
        }
    }
}
