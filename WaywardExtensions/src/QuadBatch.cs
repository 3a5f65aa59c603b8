/*
 * Queues textured quads and renders them with a caller-supplied effect as indexed triangle lists.
 * Each Draw or DrawPoint call takes a pooled QuadItem, sets its texture and hands the geometry to
 * a QuadItem.Set overload, which fills the item's four corner vertices. On End, DrawBatch copies
 * those vertices into a shared vertex array in chunks of at most MaxBatchSize quads. It issues one
 * draw per run of items sharing a texture and returns each item to the free queue for reuse. Begin
 * must supply an effect before End, because OnScreen applies that effect's passes.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
    public class QuadBatch
    {
        /// <summary>
        /// Set by Begin and read by every OnScreen call.
        /// </summary>
        private Effect effect;
        public GraphicsDevice graphicsDevice;

        #region Const Fields
        /// <summary>
        /// 32767 / 6 = 5461 quads, giving 32766 indices and 21844 vertices, so every vertex index
        /// fits in a short.
        /// </summary>
        private const int MaxBatchSize = short.MaxValue / 6; // 6 indices per quad
        private const int InitialVertexArraySize = 256;
        private const int InitialBatchSize = 256;
        #endregion

        #region Fields
        /// <summary>
        /// Holds a h/w accelerated vertex array
        /// </summary>
        private QuadVertex[] vertexArray;

        /// <summary>
        /// Reusable queue of batch items to save reallocs
        /// </summary>
        private readonly Queue<QuadItem> freeBatchItemQueue;

        /// <summary>
        /// Vertices are z buffered automatically. index draws them in order.
        /// </summary>
        private short[] index;

        /// <summary>
        /// Items to be drawn in the current frame
        /// </summary>
        private List<QuadItem> batchItemList;
        #endregion

        /// <summary>
        /// Index data for the first 256 quads is generated here, so small batches never reallocate.
        /// </summary>
        public QuadBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // create various buffers

            batchItemList = new List<QuadItem>(InitialBatchSize);
            freeBatchItemQueue = new Queue<QuadItem>(InitialBatchSize);
            EnsureArrayCapacity(InitialVertexArraySize);
        }
        /// <summary>
        /// Queues an item for drawing
        /// </summary>
        /// <returns>Sorted Queued Batch Item</returns>
        private QuadItem AddItem()
        {
            QuadItem item;
            // Items drawn in an earlier batch are reused before new ones are allocated.
            if (freeBatchItemQueue.Count > 0)
                item = freeBatchItemQueue.Dequeue();
            else
                item = new QuadItem();

            batchItemList.Add(item);

            return item;
        }

        public void Begin(Effect effectO)
        {
            this.effect = effectO;
        }

        public void End()
        {
            DrawBatch();
        }

        public void Draw(Texture2D texture, Vector3 originPosition, Color color, float rotation, float scale)
        {
            QuadItem batchItem = AddItem();
            batchItem.Texture = texture;

            // Sine and cosine are computed once here and passed along with the rotation itself.
            batchItem.Set(originPosition.X, originPosition.Y, originPosition.Z, (float)Math.Sin(rotation), (float)Math.Cos(rotation), color, scale, rotation);
        }

        public void Draw(Texture2D texture, Rectangle sourceRectangle, Vector3 originPosition, Color color, float rotation, float scale)
        {
            QuadItem batchItem = AddItem();
            batchItem.Texture = texture;

            batchItem.Set(originPosition.X, originPosition.Y, originPosition.Z, (float)Math.Sin(rotation), (float)Math.Cos(rotation), color, scale, rotation, sourceRectangle, new Vector2(texture.Width, texture.Height));
        }

        public void DrawPoint(Texture2D texture, Vector3 originPosition, Color color, float scale)
        {
            QuadItem batchItem = AddItem();
            batchItem.Texture = texture;

            batchItem.Set(originPosition, color, scale);
        }
        public void DrawPoint(Texture2D texture, Vector3 originPosition, Color color, float rotation, float scale)
        {
            QuadItem batchItem = AddItem();
            batchItem.Texture = texture;

            batchItem.Set(originPosition, color, scale, rotation);
        }
        public void DrawPoint(Texture2D texture, Vector3 originPosition, int sliceNumber, Color color, float scale)
        {
            QuadItem batchItem = AddItem();
            batchItem.Texture = texture;

            batchItem.Set(originPosition, color, scale, sliceNumber);
        }
        public void Draw(Texture2D texture, Vector3 originPosition, Color color, float rotation, Vector2 dimensions, float scale)
        {
            QuadItem batchItem = AddItem();
            batchItem.Texture = texture;

            batchItem.Set(originPosition.X, originPosition.Y, originPosition.Z, (float)Math.Sin(rotation), (float)Math.Cos(rotation), color, dimensions, scale);
        }

        public void DrawBatch()
        {
            // An empty batch issues no draw calls.
            if (this.batchItemList.Count == 0)
                return;

            int start = 0;
            int batchItemCount = batchItemList.Count;

            // Items are drawn in chunks, e.g. 6000 queued items run as 5461 then 539.
            while (batchItemCount > 0)
            {
                int startVert = 0;
                int thisVert = 0;
                Texture2D curtexture = null;

                int batchSize = batchItemCount;
                if (batchSize > MaxBatchSize)
                    batchSize = MaxBatchSize;

                // Grows the index and vertex arrays only when a chunk needs more quads than they
                // hold.
                EnsureArrayCapacity(batchSize);

                for (int i = 0; i < batchSize; i++, start++)
                {
                    QuadItem item = batchItemList[start];
                    // if the texture changed, we need to flush and bind the new texture
                    if (item.Texture != curtexture)
                    {
                        // For the first item curtexture is null and nothing has been copied, so
                        // OnScreen returns at once; later it draws the finished run, and resetting
                        // thisVert to 0 lets the new run overwrite the array from its start.
                        OnScreen(startVert, thisVert, curtexture);
                        curtexture = item.Texture;
                        startVert = thisVert = 0;
                        graphicsDevice.Textures[0] = curtexture;
                    }
                    // store the SpriteBatchItem data in our vertexArray
                    vertexArray[thisVert++] = item.vertexTL;
                    vertexArray[thisVert++] = item.vertexTR;
                    vertexArray[thisVert++] = item.vertexBL;
                    vertexArray[thisVert++] = item.vertexBR;
                    // The texture reference is cleared before the item is pooled, so a pooled item
                    // holds no texture.
                    item.Texture = null;
                    freeBatchItemQueue.Enqueue(item);
                }
                // flush the remaining vertexArray data
                OnScreen(startVert, thisVert, curtexture);
                // start keeps advancing across chunks, so the next chunk continues in
                // batchItemList where this one ended.
                batchItemCount -= batchSize;
            }
            // Every item is already in the free queue, so only the list is cleared.
            batchItemList.Clear();
        }

        /// <summary>
        /// Make sure the 2 pre-allocated resizable arrays are big enough to
        /// hold the requested number of items.  If more space is required,
        /// the arrays are reallocated to the requested size.
        /// </summary>
        /// <param name="numBatchItems">The number of items to store in the arrays.</param>
        private void EnsureArrayCapacity(int numBatchItems)
        {
            // Each quad needs six indices, two triangles of three.
            int neededCapacity = 6 * numBatchItems;
            if (index != null && neededCapacity <= index.Length)
            {
                // Already have enough capacity.
                return;
            }

            // Reallocate the array.
            short[] newIndex = new short[6 * numBatchItems];

            int start = 0;
            if (index != null)
            {
                // Preserve the old array contents.
                index.CopyTo(newIndex, 0);
                // Old indices are copied, and generation resumes at the first quad they did not
                // cover.
                start = index.Length / 6;
            }
            // Generate the appropriate index array.
            for (int i = start; i < numBatchItems; i++)
            {
                // Quad i uses vertices 4i to 4i+3, stored by DrawBatch as TL, TR, BL, BR, forming
                // triangles (TL, TR, BL) and (TR, BR, BL), e.g. quad 1 gives 4,5,6,5,7,6.
                newIndex[i * 6 + 0] = (short)(i * 4 + 0);
                newIndex[i * 6 + 1] = (short)(i * 4 + 1);
                newIndex[i * 6 + 2] = (short)(i * 4 + 2);
                newIndex[i * 6 + 3] = (short)(i * 4 + 1);
                newIndex[i * 6 + 4] = (short)(i * 4 + 3);
                newIndex[i * 6 + 5] = (short)(i * 4 + 2);
            }
            index = newIndex;
            // The vertex array is reallocated without copying, since DrawBatch refills it for
            // every chunk.
            vertexArray = new QuadVertex[4 * numBatchItems];
        }
        /// <summary>
        /// Draws end minus start vertices read from index 0 of vertexArray, which matches the
        /// callers, who always pass start 0; equal bounds mean an empty run and draw nothing.
        /// </summary>
        public void OnScreen(int start, int end, Texture texture)
        {
            if (start == end)
                return;

            int verticeCount = end - start;

            // The texture is rebound after each Apply, so slot 0 holds this run's texture when the
            // draw is issued.
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.Textures[0] = texture;
                // Four vertices per quad become two triangles, e.g. 12 vertices give 3 quads and 6
                // primitives.
                graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                    vertexArray, 0, verticeCount,
                    index, 0, verticeCount / 4 * 2, QuadVertex.VertexDeclaration);
            }
        }
    }
}
