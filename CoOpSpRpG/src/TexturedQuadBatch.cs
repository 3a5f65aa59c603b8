/*
 * Queues textured quads between Begin and End and draws them as indexed triangle lists through the
 * caller's effect. Subclasses supply the vertex type and its declaration and queue quads through
 * AddQuad. Flush cuts the queue into runs of neighbouring quads that share a texture, and drawRun
 * issues one draw per effect pass for each run. Begin must have set an effect before a non-empty
 * queue is flushed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Common part of ArcBatch and SectorBatch: quads of four vertices (TL, TR, BL, BR) queued with
    /// their texture between Begin and End, drawn through the given effect in runs that share a
    /// texture (bound to sampler 0).
    /// </summary>
    public abstract class TexturedQuadBatch<TVertex> where TVertex : struct
    {
        /// <summary>
        /// 5461 quads at most per draw: their 21844 vertices stay below short.MaxValue, so every
        /// 16-bit index fits.
        /// </summary>
        const int MaxBatchSize = short.MaxValue / 6;

        protected GraphicsDevice graphicsDevice;
        Effect effect;
        /// <summary>
        /// Four entries for each entry in textures; quad n owns vertices 4n to 4n+3, which Flush
        /// and drawRun rely on.
        /// </summary>
        readonly List<TVertex> vertices = new List<TVertex>();
        readonly List<Texture2D> textures = new List<Texture2D>();
        /// <summary>
        /// Only ever grown, with index rebuilt alongside it; both start empty, so the first run
        /// allocates them.
        /// </summary>
        TVertex[] vertexArray = new TVertex[0];
        short[] index = new short[0];

        protected TexturedQuadBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        protected abstract VertexDeclaration Declaration { get; }

        public void Begin(Effect effect)
        {
            this.effect = effect;
        }

        public void End()
        {
            Flush();
        }

        protected void AddQuad(Texture2D texture, TVertex topLeft, TVertex topRight, TVertex bottomLeft, TVertex bottomRight)
        {
            textures.Add(texture);
            vertices.Add(topLeft);
            vertices.Add(topRight);
            vertices.Add(bottomLeft);
            vertices.Add(bottomRight);
        }

        /// <summary>
        /// Draws everything queued so far, in queue order.
        /// </summary>
        public void Flush()
        {
            int quad = 0;
            while (quad < textures.Count)
            {
                Texture2D texture = textures[quad];
                int count = 1;
                // Only neighbours are merged, which keeps queue order: textures A, A, B, A give
                // the runs (A, 0, 2), (B, 2, 1) and (A, 3, 1).
                while (quad + count < textures.Count && textures[quad + count] == texture && count < MaxBatchSize)
                {
                    count++;
                }
                drawRun(texture, quad, count);
                quad += count;
            }
            vertices.Clear();
            textures.Clear();
        }

        void drawRun(Texture2D texture, int firstQuad, int count)
        {
            if (vertexArray.Length < count * 4)
            {
                vertexArray = new TVertex[count * 4];
                index = new short[count * 6];
                for (int i = 0; i < count; i++)
                {
                    // Two triangles per quad, TL-TR-BL and TR-BR-BL; the pattern depends only on
                    // i, so arrays built for a larger run still serve smaller ones.
                    index[i * 6 + 0] = (short)(i * 4 + 0);
                    index[i * 6 + 1] = (short)(i * 4 + 1);
                    index[i * 6 + 2] = (short)(i * 4 + 2);
                    index[i * 6 + 3] = (short)(i * 4 + 1);
                    index[i * 6 + 4] = (short)(i * 4 + 3);
                    index[i * 6 + 5] = (short)(i * 4 + 2);
                }
            }
            vertices.CopyTo(firstQuad * 4, vertexArray, 0, count * 4);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Set after Apply, which may bind the effect's own textures, so this run's texture
                // is what sampler 0 holds during the draw.
                graphicsDevice.Textures[0] = texture;
                graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexArray, 0, count * 4, index, 0, count * 2, Declaration);
            }
        }
    }
}
