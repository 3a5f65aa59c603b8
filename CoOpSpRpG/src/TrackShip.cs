/*
 * Declares a callback signature that receives a Puppet ship.
 */
namespace CoOpSpRpG
{
    public delegate void TrackShip(Puppet ship);
}
