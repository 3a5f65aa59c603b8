/*
 * Tags manage messages with byte codes, coversation_data as 0 through disconnect as 8.
 */
namespace CoOpSpRpG
{
    public enum ManageMessageType : byte
    {
        coversation_data,
        request_conversation,
        request_referral,
        referral,
        Who_Am_I,
        ports_hail,
        connection_to_perform,
        spawn_at,
        disconnect
    }
}
