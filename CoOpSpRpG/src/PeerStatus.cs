/*
 * Lists peer status codes as bytes: disconnect 0, is_new_host 1.
 */
namespace CoOpSpRpG
{
    public enum PeerStatus : byte
    {
        disconnect,
        is_new_host,
    }
}
