/*
 * Declares a callback signature taking only an untyped sender.
 */
namespace CoOpSpRpG
{
    public delegate void TriggerRoomEntered(object sender);
}
