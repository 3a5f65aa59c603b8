/*
 * Collects textured quads and draws them as indexed triangle lists through a caller-supplied
 * effect. Begin stores the effect; each Draw or DrawPoint takes a QuadItem from a free pool or
 * allocates one, fills its four corner vertices and appends it to a pending list. End or DrawBatch
 * copies the vertices into one shared array in call order, draws whenever the texture changes and
 * returns items to the pool. Begin must come first because OnScreen reads the stored effect.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CoOpSpRpG
{
    public class QuadBatch
    {
		Effect effect;

		public GraphicsDevice graphicsDevice;

        /// <summary>
        /// 5461 quads need 21,844 vertices and 32,766 index entries; the highest vertex number,
        /// 21,843, still fits in the short index array.
        /// </summary>
        private const int MaxBatchSize = 5461;
        private const int InitialVertexArraySize = 256;
        private const int InitialBatchSize = 256;
        private VertexPositionColorTexture[] vertexArray;
        /// <summary>
        /// Items come back here after being drawn, so later Draw calls reuse them instead of
        /// allocating.
        /// </summary>
        readonly Queue<QuadItem> freeBatchItemQueue;
        /// <summary>
        /// Six entries per quad; it grows but keeps its existing prefix, since every run reuses the
        /// same pattern from the start.
        /// </summary>
        short[] index;
        /// <summary>
        /// Pending items in submission order; consecutive items sharing a texture end up in one
        /// draw call.
        /// </summary>
        List<QuadItem> batchItemList;

        public QuadBatch(GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
            batchItemList = new List<QuadItem>(InitialBatchSize);
            freeBatchItemQueue = new Queue<QuadItem>(InitialBatchSize);

            EnsureArrayCapacity(InitialVertexArraySize);
        }

        private QuadItem AddItem() {
            QuadItem result;
            if (freeBatchItemQueue.Count > 0) {
                result = freeBatchItemQueue.Dequeue();
            } else {
                result = new QuadItem();
            }
            batchItemList.Add(result);
            return result;
        }

		/// <summary>
		/// Only records the effect; items queued earlier stay pending and are drawn with it at End.
		/// </summary>
		public void Begin(Effect effectO)
		{
			effect = effectO;
		}

		public void End()
		{
			DrawBatch();
		}
        
        /// <summary>
        /// Rotation is in radians and is converted to sine and cosine once here; the quad size
        /// comes from the texture's pixel size times scale.
        /// </summary>
        public void Draw(Texture2D texture, Vector3 originPosition, Color color, float rotation, float scale) {
            QuadItem item = AddItem();
            item.Texture = texture;
            item.Set(originPosition.X, originPosition.Y, originPosition.Z,
                (float)Math.Sin(rotation),
                (float)Math.Cos(rotation),
                color, scale);
        }

		/// <summary>
		/// Puts all four corners at one point and stores scale only in the texture coordinates.
		/// </summary>
		public void DrawPoint(Texture2D texture, Vector3 originPosition, Color color, float scale)
		{
			QuadItem item = AddItem();
			item.Texture = texture;
			item.Set(originPosition, color, scale);
		}

		public void Draw(Texture2D texture, Vector3 originPosition, Color color, float rotation, float scale, float width, float height)
		{
			QuadItem item = AddItem();
			item.Texture = texture;
			item.Set(width, height, originPosition.X, originPosition.Y, originPosition.Z,
				(float)Math.Sin(rotation),
				(float)Math.Cos(rotation),
				color, scale);
		}

        public void DrawBatch() {
            if (batchItemList.Count == 0) {
                return;
            }

            int currentPos = 0;
            int batchesToDraw = batchItemList.Count;
            // Works in chunks of at most MaxBatchSize items; 6,000 pending items are drawn as
            // 5,461 then 539.
            while (batchesToDraw > 0) {
                int start = 0; // Vertex Start Location
                int end = 0; // Vertex end location
                Texture2D setTexture = null;

                // Calculate the amount of objects we can render in this batch
                int sizeOfBatch = batchesToDraw;
                if (sizeOfBatch > MaxBatchSize) {
                    sizeOfBatch = MaxBatchSize;
                }

                // Any growth replaces vertexArray before this chunk writes to it.
                EnsureArrayCapacity(sizeOfBatch);

                // Lets fill in our index and texture array
                for (int i = 0; i < sizeOfBatch; i++) {
                    QuadItem item = batchItemList[currentPos];

                    // If our texture has changed, then render what we have and
                    // switch the setTexture.
                    if (item.Texture != setTexture) {
                        OnScreen(start, end, setTexture);

                        setTexture = item.Texture;
                        start = end = 0;

                        graphicsDevice.Textures[0] = setTexture;
                    }

                    vertexArray[end++] = item.vertexTL;
                    vertexArray[end++] = item.vertexTR;
                    vertexArray[end++] = item.vertexBL;
                    vertexArray[end++] = item.vertexBR;

                    item.Texture = null;
                    freeBatchItemQueue.Enqueue(item);

                    currentPos++;
                }

                // Draw it all as one mesh
                OnScreen(start, end, setTexture);
                // Remaining items form the next chunk, which begins again at vertex 0 with no
                // texture set.
                batchesToDraw -= sizeOfBatch;
            }
            batchItemList.Clear();
        }

        private void EnsureArrayCapacity(int numBatchItems) {
            int neededCapacity = 6 * numBatchItems;

            // The early return also skips vertexArray, which was sized from the same count.
            if (index != null && neededCapacity <= index.Length) {
                // Already have enough space
                return;
            }

            // index is just the pattern 0, 1, 2, 1, 3, 2
            var newIndex = new short[6 * numBatchItems];
            int start = 0;
            if (index != null) {
                index.CopyTo(newIndex, 0);
                // Only quads past the old length get new entries; copied ones already hold the
                // right values.
                start = index.Length / 6;
            }
            for (int i = start; i < numBatchItems; i++) {
                // Quad i uses vertices 4i to 4i+3 in TL, TR, BL, BR order, split into triangles
                // TL-TR-BL and TR-BR-BL; for i = 1 the entries are 4, 5, 6, 5, 7, 6.
                newIndex[i * 6 + 0] = (short)(i * 4 + 0);
                newIndex[i * 6 + 1] = (short)(i * 4 + 1);
                newIndex[i * 6 + 2] = (short)(i * 4 + 2);
                newIndex[i * 6 + 3] = (short)(i * 4 + 1);
                newIndex[i * 6 + 4] = (short)(i * 4 + 3);
                newIndex[i * 6 + 5] = (short)(i * 4 + 2);
            }
            index = newIndex;

            // Create a new vertex array
            vertexArray = new VertexPositionColorTexture[4 * numBatchItems];
        }

        /// <summary>
        /// Draws vertices from 0 up to end with the current effect, once per pass; DrawBatch always
        /// passes start 0.
        /// </summary>
        public void OnScreen(int start, int end, Texture texture) {
            if (start == end) {
                return;
            }

            // Re-calc end
            int primCount = end - start;
            // Loop for number of passes
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                // Apply the pass, and draw the prims!
                pass.Apply();

                // Set the Texture
                graphicsDevice.Textures[0] = texture;

                // Here primCount is a vertex count: 3 quads give 12 vertices and 12 / 4 * 2 = 6
                // triangles, reading the first 18 indices.
                graphicsDevice.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    vertexArray, 0, primCount,
                    index, 0, primCount / 4 * 2,
                    VertexPositionColorTexture.VertexDeclaration);
            }
        }
    }

    internal class QuadItem {
        /// <summary>
        /// The rotated Draw assigns this before Set because the texture-sized Set reads its Width
        /// and Height.
        /// </summary>
        public Texture2D Texture;

        public VertexPositionColorTexture vertexTL;
        public VertexPositionColorTexture vertexTR;
        public VertexPositionColorTexture vertexBL;
        public VertexPositionColorTexture vertexBR;

        public QuadItem() {
            vertexTL = new VertexPositionColorTexture();
            vertexTR = new VertexPositionColorTexture();
            vertexBL = new VertexPositionColorTexture();
            vertexBR = new VertexPositionColorTexture();
        }

        /// <summary>
        /// Corners are the half-size offset rotated about (x, y). With a 64x32 texture, scale 2 and
        /// rotation 0, the offset is (-64, -32), giving TL (x-64, y-32), TR (x+64, y-32), BL (x-64,
        /// y+32) and BR (x+64, y+32).
        /// </summary>
        public void Set(float x, float y, float z, float sin, float cos, Color color, float scale) {
            // Find the top left texture left of center
            float topLeftTexX = (-Texture.Width / 2) * scale;
            // Width and Height are ints, so halving truncates before scaling: a width of 33 gives
            // -16, not -16.5.
            float topLeftTexY = (-Texture.Height / 2) * scale;

            // Rotate that position with cos, sin (2D rotation)
            vertexTL.Position = new Vector3(
                x + (topLeftTexX * cos - topLeftTexY * sin),
                y + (topLeftTexX * sin + topLeftTexY * cos),
                z);
            vertexTL.Color = color;
            vertexTL.TextureCoordinate = new Vector2(0, 0);

            // The top-right is simply the negation of the top-left,
            // we have to only rotate it for height and width.
            vertexTR.Position = new Vector3(
                x - (topLeftTexX * cos) - (topLeftTexY * sin),
                y - (topLeftTexX * sin) + (topLeftTexY * cos),
                z);
            vertexTR.Color = color;
            vertexTR.TextureCoordinate = new Vector2(1, 0);

            // The bottom-left is the negation of the top-right
            vertexBL.Position = new Vector3(
                x + (topLeftTexX * cos) + (topLeftTexY * sin),
                y + (topLeftTexX * sin) - (topLeftTexY * cos),
                z);
            vertexBL.Color = color;
            vertexBL.TextureCoordinate = new Vector2(0, 1);

            // The bottom right is the negation of the top left.
            vertexBR.Position = new Vector3(
                x - (topLeftTexX * cos) + (topLeftTexY * sin),
                y - (topLeftTexX * sin) - (topLeftTexY * cos),
                z);
            vertexBR.Color = color;
            vertexBR.TextureCoordinate = new Vector2(1, 1);
        }

		/// <summary>
		/// Same corner math with float sizes, so there is no truncation and Texture is not read;
		/// sizeX 10 at scale 1 puts corners 5 units each side of x before rotation.
		/// </summary>
		public void Set(float sizeX, float sizeY, float x, float y, float z, float sin, float cos, Color color, float scale)
		{
			// Find the top left texture left of center
			float topLeftTexX = (-sizeX / 2) * scale;
			float topLeftTexY = (-sizeY / 2) * scale;

			// Rotate that position with cos, sin (2D rotation)
			vertexTL.Position = new Vector3(
				x + (topLeftTexX * cos - topLeftTexY * sin),
				y + (topLeftTexX * sin + topLeftTexY * cos),
				z);
			vertexTL.Color = color;
			vertexTL.TextureCoordinate = new Vector2(0, 0);

			// The top-right is simply the negation of the top-left,
			// we have to only rotate it for height and width.
			vertexTR.Position = new Vector3(
				x - (topLeftTexX * cos) - (topLeftTexY * sin),
				y - (topLeftTexX * sin) + (topLeftTexY * cos),
				z);
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(1, 0);

			// The bottom-left is the negation of the top-right
			vertexBL.Position = new Vector3(
				x + (topLeftTexX * cos) + (topLeftTexY * sin),
				y + (topLeftTexX * sin) - (topLeftTexY * cos),
				z);
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(0, 1);

			// The bottom right is the negation of the top left.
			vertexBR.Position = new Vector3(
				x - (topLeftTexX * cos) + (topLeftTexY * sin),
				y - (topLeftTexX * sin) - (topLeftTexY * cos),
				z);
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(1, 1);
		}

		/// <summary>
		/// Corners share one position, so the quad's extent lives only in texture coordinates of
		/// plus or minus scale: scale 0.5 gives TL (-0.5, -0.5) and BR (0.5, 0.5).
		/// </summary>
		public void Set(Microsoft.Xna.Framework.Vector3 position, Microsoft.Xna.Framework.Color color, float scale)
		{
			vertexTL.Position = position;
			vertexTL.Color = color;
			vertexTL.TextureCoordinate = new Vector2(-scale, -scale);

			vertexTR.Position = position;
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(scale, -scale);

			vertexBL.Position = position;
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(-scale, scale);

			vertexBR.Position = position;
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(scale, scale);

		}
    }    
}
