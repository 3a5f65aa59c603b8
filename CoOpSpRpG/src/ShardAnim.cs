using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// State of one charging shard of a shard beam: its offset from the source and charge timer.
    /// </summary>
    public class ShardAnim
    {
        public bool isActive;
        public bool fired;
        public float timer;
        public Vector2 offest;
    }
}
