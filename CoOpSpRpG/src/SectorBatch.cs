using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Draws the map's sector sprites: quads of width by height times scale, turned by rotation,
    /// whose corners carry the UVs of up to four source rectangles of one sheet for the map
    /// effect to layer.
    /// </summary>
    public class SectorBatch : TexturedQuadBatch<SectorVertex>
    {
        public SectorBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        protected override VertexDeclaration Declaration
        {
            get { return SectorVertex.VertexDeclaration; }
        }

        /// <summary>
        /// The whole sheet as one sprite, pushed depth units back from position.
        /// </summary>
        public void Draw(Texture2D sheet, Vector3 position, float rotation, float scale, float width, float height, float depth)
        {
            Rectangle all = new Rectangle(0, 0, sheet.Width, sheet.Height);
            addSprite(sheet, position - new Vector3(0, 0, depth), rotation, scale, width, height, all, all, all, all);
        }

        /// <summary>
        /// A sprite layering the given source rectangles of the sheet; Rectangle.Empty leaves a
        /// layer out.
        /// </summary>
        public void Draw(Texture2D sheet, Vector3 position, float rotation, float scale, float width, float height,
            Rectangle layerA, Rectangle layerB, Rectangle layerC, Rectangle layerD)
        {
            addSprite(sheet, position, rotation, scale, width, height, layerA, layerB, layerC, layerD);
        }

        void addSprite(Texture2D sheet, Vector3 position, float rotation, float scale, float width, float height,
            Rectangle layerA, Rectangle layerB, Rectangle layerC, Rectangle layerD)
        {
            SectorVertex[] corners = new SectorVertex[4];
            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            for (int i = 0; i < 4; i++)
            {
                float u = i % 2;
                float v = i / 2;
                float x = (u - 0.5f) * width * scale;
                float y = (v - 0.5f) * height * scale;
                corners[i].Position = position + new Vector3(x * cos - y * sin, x * sin + y * cos, 0);
                Vector2 a = uv(sheet, layerA, u, v);
                Vector2 b = uv(sheet, layerB, u, v);
                corners[i].TexCoord0 = new Vector4(a, b.X, b.Y);
                corners[i].TexCoord1 = uv(sheet, layerC, u, v);
                corners[i].TexCoord2 = uv(sheet, layerD, u, v);
                corners[i].TexCoord3 = Vector2.One;
                corners[i].ScaleRot = new Vector2(scale, rotation);
            }
            AddQuad(sheet, corners[0], corners[1], corners[2], corners[3]);
        }

        static Vector2 uv(Texture2D sheet, Rectangle source, float u, float v)
        {
            return new Vector2((source.X + u * source.Width) / sheet.Width, (source.Y + v * source.Height) / sheet.Height);
        }
    }
}
