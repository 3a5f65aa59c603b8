/*
 * Slows a ship's turning by a multiplier, with duration set to 5 and update returning whatever
 * maintain returns; 0.5 halves tempTurn on each update.
 */
namespace CoOpSpRpG
{
    public class RotationSlowBulletProcEffect : StatusEffect
    {
        public float multiplier;

        public RotationSlowBulletProcEffect(float m)
        {
            this.multiplier = m;
            this.duration = 5;
        }

        public override bool update(Ship ship, BattleSession session, float elapsed)
        {
            ship.tempTurn *= multiplier;
            return maintain(elapsed, ship);
        }
    }
}
