/*
 * Defines interfaces for objects that crew activate or trip within a MicroCosm, and for heat
 * removers that link reactors and report a float from removeHeat.
 */
using CoOpSpRpG.Actors;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
  public interface Activateable
  {
    void activate(Crew crew, MicroCosm cosm, Vector2 target);
    string getTip();
    void trip(ShipActor crew, MicroCosm cosm);
    void setActiveTiles(MicroCosm cosm);
  }
  public interface HeatRemover
  {
    void linkReactors();
    float removeHeat();
  }
}
