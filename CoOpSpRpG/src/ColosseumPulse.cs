/*
 * Declares ColosseumPulse, a SystemSpell subclass holding a range, a shard count and a color, plus
 * an origin-effect method that returns when rendering is off.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG {
    public class ColosseumPulse : SystemSpell{
        const float range = 1400;
        const int shardCount = 12;
        Color baseColor = new Color(110,252,255);

        void originEffect(Vector2 origin, Vector2 target){
            if(!CONFIG.rendering){
                return;
            }
        }
    }
}
