/*
 * StatusEffect subclass that ConcealmentEffect derives from; it adds only a private CloudType.
 */
using Microsoft.Xna.Framework;


namespace CoOpSpRpG
{
    public class CloudEffect : StatusEffect
    {
        private CloudType type;

    }
}
