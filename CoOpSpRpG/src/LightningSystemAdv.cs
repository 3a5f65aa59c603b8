using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Lightning bolts as chains of trail segments: a bolt is a jagged line from source to target
    /// whose bends are largest mid-way and vanish at both ends; it fades out over Duration.
    /// </summary>
    public abstract class LightningSystemAdv : TrailSystem
    {
        /// <summary>
        /// Seconds a propagated bolt takes to travel from its source to its target.
        /// </summary>
        protected float PropagationTime = 0.12f;

        static Random random = new Random();

        protected LightningSystemAdv(ContentManager content, GraphicsDevice graphicsDevice)
            : base(content, graphicsDevice)
        {
        }

        /// <summary>
        /// A bolt that appears all at once.
        /// </summary>
        public void CreateBolt(Vector3 source, Vector3 target, float thickness, Color color)
        {
            addBolt(source, target, thickness, color, 0);
        }

        /// <summary>
        /// A bolt whose segments light up one after another from source to target.
        /// </summary>
        public void CreatePropagatedBolt(Vector3 source, Vector3 target, float thickness, Color color)
        {
            addBolt(source, target, thickness, color, PropagationTime);
        }

        void addBolt(Vector3 source, Vector3 target, float thickness, Color color, float propagation)
        {
            Vector3 tangent = target - source;
            float length = tangent.Length();
            if (length <= 0)
            {
                return;
            }
            Vector3 normal = Vector3.Normalize(new Vector3(-tangent.Y, tangent.X, 0));
            int segments = Math.Max(2, (int)(length / 16));
            Vector3 previous = source;
            for (int i = 1; i <= segments; i++)
            {
                float along = i / (float)segments;
                float envelope = 4 * along * (1 - along);
                Vector3 point = source + tangent * along + normal * ((float)(random.NextDouble() * 2 - 1) * length * 0.08f * envelope);
                Vector3 step = point - previous;
                float rotation = (float)Math.Atan2(step.Y, step.X);
                activeTrails.Add(new TrailItem(currentTime + propagation * along, previous, point, rotation, thickness, color, thickness, thickness, 1, step.Length()));
                previous = point;
            }
        }
    }
}
