/*
 * Each time the timer reaches 1, the effect may spawn blue AmbientFirefly flashes on terrain near
 * its position when the player is close, and may fire a blue_spore missile at one nearby ship.
 * lifeDuration counts down separately and hides the effect at 0.
 */
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace CoOpSpRpG
{
    public class AsteroidInfestationBlue : Animation
    {
        float timer = 0;
        Vector2 position;
        float lifeDuration = 120;
        public AsteroidInfestationBlue( Vector2 pos, Point g)
        {
            position = pos;
            grid = g;
            visible = true;
        }
        public override void step( float elapsed, BattleSession session )
        {
            timer += elapsed;
            if (timer >= 1)
            {
                timer = 0;
                if (grid == PLAYER.currentSession.grid)
                {
                    // Spawning also runs when the player has no ship; otherwise the ship must be
                    // within 5000 units.
                    if (PLAYER.currentShip == null || Vector2.Distance(PLAYER.currentShip.position, position) < 5000)
                    {
                        if (RANDOM.chance( 0.2 ))
                        {
                            var pos = position + RANDOM.squareVector( 200 );

                            // A flash only appears where the terrain collision test hits, so
                            // points that miss the terrain produce nothing.
                            if (session.terrain != null && session.terrain.highLevelCollideTest( pos ) )
                            {
                                AmbientFirefly.flash( new Color( 90, 90, 255, 255 ), pos, grid );
                            }
                            // Sometimes the timer restarts at 0.6 instead of 0, so the next tick
                            // comes after 0.4 instead of 1.
                            if (RANDOM.chance( 0.2 ))
                                timer = 0.6f;
                        }
                    }



                }
                // This runs whatever the player checks gave: at 5% per tick, ships are scanned and
                // each living one within 2000 units has a 20% chance to be targeted; the first hit
                // fires and ends the scan, so there is at most one missile per tick.
                if (RANDOM.chance( 0.05 ))
                {
                    foreach (var ship in session.allShips.Values)
                    {
                        if (ship.faction != CONFIG.deadShipFaction && Vector2.Distance(ship.position, position) < 2000 )
                        {
                            if (RANDOM.chance( 0.2 ))
                            {
                                var m = MISSILEBAG.createMissile( MissileType.blue_spore );


                                m.target = ship;
                                m.position = position;
                                m.grid = grid;
                                m.rotationAngle = SCREEN_MANAGER.VectorToAngle( ship.position - position );
                                m.sourceFaction = 666;
                                session.localFireShot( m );
                                break;
                            }
                        }
                    }
                }
            }
 
            lifeDuration -= elapsed;
            if (lifeDuration <= 0 )
            {
                visible = false;
            }
        }
    }
}
