using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Draws arcs (turret cones, beam emitter arcs, backdrop rings) as quads for the arc shader.
    /// Each quad spans the arc's circle, turned so that its +X axis points along the arc's centre
    /// angle; the shader cuts the arc out of it from the corner UV (-1 to 1), the arc width in
    /// radians and radius (Size) and the further values (Parameters, and UV z/w).
    /// </summary>
    public class ArcBatch : TexturedQuadBatch<ArcVertex>
    {
        public ArcBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        protected override VertexDeclaration Declaration
        {
            get { return ArcVertex.VertexDeclaration; }
        }

        /// <summary>
        /// An arc of the given width (radians) centred on angle, out to radius, line thickness
        /// thickness.
        /// </summary>
        public void Draw(Texture2D texture, Vector3 position, Color color, float angle, float arcWidth, float radius, float thickness)
        {
            addArc(texture, position, color, angle, arcWidth, radius, new Vector3(thickness, 0, 0), Vector2.Zero);
        }

        /// <summary>
        /// An arc with up to five shape values for the shader's current technique.
        /// </summary>
        public void Draw(Texture2D texture, Vector3 position, Color color, float angle, float arcWidth, float radius,
            float paramA, float paramB, float paramC, float paramD = 0, float paramE = 0)
        {
            addArc(texture, position, color, angle, arcWidth, radius, new Vector3(paramA, paramB, paramC), new Vector2(paramD, paramE));
        }

        /// <summary>
        /// A beam emitter arc filled to energy out of maxStored, marking maxShotEnergy; the
        /// neighbour values join it to the arcs beside it and path picks path (1) or circuit (0).
        /// </summary>
        public void Draw(Texture2D texture, Vector3 position, Color color, float angle, float arcWidth, float radius,
            float energy, float maxShotEnergy, float maxStored, float neighborA, float neighborB, float path)
        {
            float stored = maxStored > 0 ? energy / maxStored : 0;
            float shot = maxStored > 0 ? maxShotEnergy / maxStored : 0;
            addArc(texture, position, color, angle, arcWidth, radius, new Vector3(stored, shot, path), new Vector2(neighborA, neighborB));
        }

        void addArc(Texture2D texture, Vector3 position, Color color, float angle, float arcWidth, float radius, Vector3 parameters, Vector2 extra)
        {
            Vector2 axis = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;
            Vector2 side = new Vector2(-axis.Y, axis.X);
            corner(position, color, arcWidth, radius, parameters, extra, axis, side, out ArcVertex tl, -1, -1);
            corner(position, color, arcWidth, radius, parameters, extra, axis, side, out ArcVertex tr, 1, -1);
            corner(position, color, arcWidth, radius, parameters, extra, axis, side, out ArcVertex bl, -1, 1);
            corner(position, color, arcWidth, radius, parameters, extra, axis, side, out ArcVertex br, 1, 1);
            AddQuad(texture, tl, tr, bl, br);
        }

        static void corner(Vector3 position, Color color, float arcWidth, float radius, Vector3 parameters, Vector2 extra,
            Vector2 axis, Vector2 side, out ArcVertex vertex, float u, float v)
        {
            vertex = new ArcVertex();
            vertex.Position = position + new Vector3(axis * u + side * v, 0);
            vertex.TextureCoordinate = new Vector4(u, v, extra.X, extra.Y);
            vertex.Size = new Vector2(arcWidth, radius);
            vertex.Color = color;
            vertex.Parameters = parameters;
        }
    }
}
