/*
 * Lists station requests as bytes: request_scrap 0, request_repair 1.
 */
namespace CoOpSpRpG
{
    public enum StationInteractionType : byte
    {
        request_scrap,
        request_repair,
    }
}
