using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
    /// <summary>
    /// Queues thick line segments as quads and draws them in chunks through the effect given to
    /// Begin. Each quad uses 4 vertices and 6 indices.
    /// </summary>
    public class LineBatch
    {
        private Effect effect;
        
        /// <summary>
        /// Gets the associated graphics device.
        /// </summary>
        public  GraphicsDevice graphicsDevice;
        /// <summary>
        /// The maximum number of sprites to draw in a single Flush/DrawUserIndexedPrimitives call.
        /// you shouldn't change this value. It is defined to match Microsoft's SpriteBatch.
        /// </summary>
        const int MaxBatchSize = 5461;

        /// <summary>
        /// The default initial array allocation size.
        /// </summary>
        const int InitialVertexArraySize = 256;

        /// <summary>
        /// The default initial queue allocation size
        /// </summary>
        const int InitialBatchSize = 256;

        /// <summary>
        /// Stores all of the vertices for a flush in a single contiguous array of vertices
        /// </summary>
        private LineVertex[] vertexArray;

        /// <summary>
        /// Pool of free line items. When the batch needs a LineItem,
        /// it takes it from this pool or constructs a new one if the pool is empty.
        /// Drawn items are returned to this pool.
        /// </summary>
        readonly Queue<LineItem> freeBatchItemQueue;

        /// <summary>
        /// Stores the index buffer for the line batch. The index buffer grows as needed,
        /// six indices per item.
        /// </summary>
        private short[] index;

        /// <summary>
        /// List of batch items ready to be flushed to the GPU.
        /// </summary>
        private List<LineItem> batchItemList;


        public LineBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            // Create spritebatch related stuff
            batchItemList = new List<LineItem>(InitialBatchSize);
           
            freeBatchItemQueue = new Queue<LineItem>(InitialBatchSize);

            // Builds the index and vertex arrays for 256 quads up front.
            EnsureArrayCapacity(InitialVertexArraySize);
        }

        /// <summary>
        /// Adds an item to the batchItemList.
        /// </summary>
        /// <returns>A LineItem.</returns>
        private LineItem AddItem()
        {
            LineItem item;
            // Get a LineItem from the pool.
            if (freeBatchItemQueue.Count > 0)
            {
                // take one existing in the pool if we have one
                item = freeBatchItemQueue.Dequeue();
            }
            else
            {
                // otherwise allocate a new one
                item = new LineItem();
            }

            batchItemList.Add(item);

            return item;
        }
        /// <summary>
        /// The effect is only stored here; its current technique's passes run in OnScreen, so Begin
        /// must come before End or Flush.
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
        /// Draws a polyline with mitred joins. At each point the join normal is the perpendicular
        /// of the average of the incoming and outgoing directions, scaled by 1 / dot(segment
        /// normal, join normal) so the edge stays width away from the segment. For example, a 90
        /// degree turn gives a dot of about 0.707 and a scale of about 1.414. A segment is emitted
        /// only once its end point is reached, so n points give n - 1 quads. At the first point
        /// lastLine is zero, so the join is the first segment's own normal; at the last point
        /// nextLine repeats lastLine. Repeated points or a 180 degree reversal normalize a zero
        /// vector, giving NaN.
        /// </summary>
        public void Draw(Vector2[] points, Color color,float width)
        {
            Vector2 prevLine = Vector2.Zero;
            Vector2 nextLine = Vector2.Zero;
            Vector2 lastLine = Vector2.Zero;
            Vector2 normal;
            Vector2 lastNormal=Vector2.Zero;
            Vector2 startNormal = Vector2.Zero;
            for (int i = 0; i < points.Length; i++)
            {
                if (i<points.Length-1)
                {
                    nextLine = Vector2.Normalize(points[i + 1] - points[i]);
                } 
                else
                {
                    nextLine = lastLine;
                }
                normal =Vector2.Normalize((nextLine + lastLine)/2);
                prevLine = new Vector2(-nextLine.Y, nextLine.X);
                lastNormal  = new Vector2(-normal.Y, normal.X);
                float temp = Vector2.Dot(prevLine, lastNormal);
                // width cancels in the next line, so length is just 1 / temp.
                float temp2 = width/temp;
                float length = temp2 / width;
                lastNormal = length*lastNormal;
                if (i>0)
                {
                    AddItem().Set(points[i-1], points[i], startNormal, lastNormal, color, width, 1f, 1f);
                }   
                lastLine = nextLine;
                startNormal = lastNormal;
            }
        }
        /// <summary>
        /// Uses fixed normals and lays the quad out vertically with an offset of width; only the Y
        /// of the normals moves the vertices.
        /// </summary>
        public void DrawSegment(Vector2[] twoPoints, Color color, float width, float fadeContrast)
        {
            AddItem().Set(twoPoints[0], twoPoints[1], new Vector2(1, 1),new Vector2(1,-1), color, width, fadeContrast);
        }
        /// <summary>
        /// Unlike Draw, this uses one normal for both ends, so there is no mitre.
        /// </summary>
        public void DrawSegment(Vector2 origin,Vector2 target,Color color,float width)
        {
            LineItem item = AddItem();
            Vector2 nextLine = target - origin;
            nextLine = new Vector2(-nextLine.Y, nextLine.X);
            item.Set(origin, target, Vector2.Normalize(nextLine), color, width);
        }
        public void Flush()
        {
            DrawBatch();
        }

        /// <summary>
        /// Sends all queued quads in chunks of at most MaxBatchSize, cut again wherever the texture
        /// changes, then returns every item to the pool.
        /// </summary>
        public void DrawBatch()
        {
            // nothing to do
            if (batchItemList.Count == 0)
                return;


            // fill the vertex array.
            int vertexArrayIndex = 0;

            // setup to iterate
            int numBatchesToProcess = batchItemList.Count;



            // iterate through the batches, doing at most MaxBatchSize items at a time.
            while (numBatchesToProcess > 0)
            {
                int numBatchesToDraw = 0;

                // This local hides the index field; here it counts vertices written into
                // vertexArray for the current draw.
                int startIndex = 0, index = 0;

                // setup a new texture.
                Texture2D tex = null;

                numBatchesToDraw = numBatchesToProcess;
                if (numBatchesToDraw > MaxBatchSize)
                    numBatchesToDraw = MaxBatchSize;
                

                // May reallocate vertexArray; that is harmless here because it happens before this
                // chunk is written.
                EnsureArrayCapacity(numBatchesToDraw);

                for (int i = 0; i < numBatchesToDraw; i++,  vertexArrayIndex++)
                {
                    

                    LineItem item = batchItemList[vertexArrayIndex];

                    // if the texture changed, we need to flush and bind the new texture.
                    if (item.Texture != tex)
                    {
                        // Sends the vertices gathered for the previous texture before binding the
                        // next one. The first call has start == end and returns at once.
                        OnScreen(startIndex, index, tex);
                        tex = item.Texture;
                        startIndex = index = 0;
                        graphicsDevice.Textures[0] = tex;

                    }

                    // store the LineItem data in our vertexArray

                    vertexArray[index++] = item.vertexTL;
                    vertexArray[index++] = item.vertexTR;
                    vertexArray[index++] = item.vertexBL;
                    vertexArray[index++] = item.vertexBR;

                    // The item is done. Null out item.Texture so that it can be freed by the GC
                    item.Texture = null;

                    // And return the object to the free pool
                    freeBatchItemQueue.Enqueue(item);
                }
                // flush the remaining vertexArray data
                OnScreen(startIndex, index, tex);
                // Update our batch count to continue the process of culling down
                // large batches
                numBatchesToProcess -= numBatchesToDraw;
            }

            // return items to the pool.
            batchItemList.Clear();
        }
        /// <summary>
        /// Grows the index array to 6 indices per quad and reallocates vertexArray to 4 vertices
        /// per quad. Existing indices are copied and only the new slots are filled. It never
        /// shrinks.
        /// </summary>
        private void EnsureArrayCapacity(int numBatchItems)
        {
            int neededCapacity = 6 * numBatchItems;
            if (index != null && neededCapacity <= index.Length)
            {
                // Already have the buffer size
                return;
            }

            // Recreate the buffers.
            var newIndex = new short[6 * numBatchItems];
            int startIndex = 0;

            if (index != null)
            {
                index.CopyTo(newIndex, 0);
                startIndex = index.Length / 6;
            }

            // Initialize newly allocated space
            for (int i = startIndex; i < numBatchItems; i++)
            {
                // Two triangles per quad, (TL,TR,BL) and (TR,BR,BL), offset by 4 vertices for each
                // quad. Quad 1 gives 4,5,6,5,7,6.
                newIndex[i * 6 + 0] = (short)(i * 4);
                newIndex[i * 6 + 1] = (short)(i * 4 + 1);
                newIndex[i * 6 + 2] = (short)(i * 4 + 2);
                newIndex[i * 6 + 3] = (short)(i * 4 + 1);
                newIndex[i * 6 + 4] = (short)(i * 4 + 3);
                newIndex[i * 6 + 5] = (short)(i * 4 + 2);
            }

            // Assign the new buffers
            index = newIndex;
            // Made fresh instead of copied, because vertex data is rebuilt on each draw anyway.
            vertexArray = new LineVertex[4 * numBatchItems];
        }

        /// <summary>
        /// start is always 0 where DrawBatch calls this, and both start and end count vertices.
        /// Each 4 vertices make 2 triangles, so 8 vertices draw 4 triangles.
        /// </summary>
        public void OnScreen(int start, int end, Texture texture)
        {
            // batch everything for this texture.
            

            if (start == end) // nothing to do
                return;
            

            int count = end - start;


            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexArray, 0, count, index, 0, count/4 * 2, LineVertex.VertexDeclaration);
            }
        }

    }




    /// <summary>
    /// One pooled quad. Its four vertices sit on the two end points of the segment, and the normal
    /// and width carry the thickness for the shader to apply.
    /// </summary>
    internal class LineItem
    {
        /// <summary>
        /// Reference to the texture that we'll be using for this quad.
        /// </summary>
        public Texture2D Texture;

        /// <summary>
        /// Vertex data of a quad. Contains position, texture, and color information.
        /// </summary>
        public LineVertex vertexTL, vertexTR, vertexBL, vertexBR;



        /// <summary>
        /// Constructor for a LineItem. Over time, this object will be reused to avoid
        /// extra allocation cycles.
        /// </summary>
        public LineItem()
        {
            vertexTL = new LineVertex();
            vertexTR = new LineVertex();
            vertexBL = new LineVertex();
            vertexBR = new LineVertex();
        }
        /// <summary>
        /// Texture coordinate Y is -correction at the top and +correction at the bottom; the bottom
        /// vertices get the negated normal so the two sides spread apart.
        /// </summary>
        public void Set(Vector2 start, Vector2 end, Vector2 startNormal, Vector2 endNormal, Color color, float width, float startCorrection,float endCorrection)
        {
            vertexTL.Position.X = start.X;
            vertexTL.Position.Y = start.Y;
            vertexTL.Color = color;
            vertexTL.TextureCoordinate.X = -1;
            vertexTL.TextureCoordinate.Y = -startCorrection;
            vertexTL.Width = width;
            vertexTL.Normal = startNormal;
            // Top right
            
            vertexTR.Position.X =end.X;
            vertexTR.Position.Y = end.Y;
            vertexTR.Color = color;
            vertexTR.TextureCoordinate.X = 1;
            vertexTR.TextureCoordinate.Y = -endCorrection;
            vertexTR.Width = width;
            vertexTR.Normal = endNormal;
            // Bottom left
            
            
            vertexBL.Position.X = start.X;
            vertexBL.Position.Y = start.Y;
            vertexBL.Color = color;
            vertexBL.TextureCoordinate.X = -1;
            vertexBL.TextureCoordinate.Y = startCorrection;
            vertexBL.Width = width;
            vertexBL.Normal = startNormal*-1;
            // Bottom right
            
            
            vertexBR.Position.X = end.X;
            vertexBR.Position.Y = end.Y;
            vertexBR.Color =  color;
            vertexBR.TextureCoordinate.X = 1;
            vertexBR.TextureCoordinate.Y = endCorrection;
            vertexBR.Width = width;
            vertexBR.Normal = endNormal*-1;
        }

        /// <summary>
        /// Square corner coordinates (-1 or 1) with one shared normal; the bottom vertices again
        /// get the negated normal.
        /// </summary>
        public void Set(Vector2 start,Vector2 end,Vector2 normal,Color color,float width)
        {
            vertexTL.Position.X = start.X;
            vertexTL.Position.Y =start.Y;
            vertexTL.Color = color;
            vertexTL.TextureCoordinate.X = -1;
            vertexTL.TextureCoordinate.Y = -1;
            vertexTL.Width = width;
            vertexTL.Normal = normal;
            // Top right
            vertexTR.Position.X = end.X;
            vertexTR.Position.Y = end.Y;
            vertexTR.Color = color;
            vertexTR.TextureCoordinate.X = 1;
            vertexTR.TextureCoordinate.Y = -1;
            vertexTR.Width = width;
            vertexTR.Normal = normal;
            // Bottom left
            vertexBL.Position.X = start.X;
            vertexBL.Position.Y = start.Y;
            vertexBL.Color = color;
            vertexBL.TextureCoordinate.X = -1;
            vertexBL.TextureCoordinate.Y = 1;
            vertexBL.Width=width;
            vertexBL.Normal = normal*-1;
            // Bottom right
            vertexBR.Position.X = end.X;
            vertexBR.Position.Y =end.Y;
            vertexBR.Color = color;
            
            vertexBR.TextureCoordinate.X = 1;
            vertexBR.TextureCoordinate.Y = 1;
            vertexBR.Width = width;
            vertexBR.Normal = normal * -1;
        }

        /// <summary>
        /// Offsets the positions on the CPU and leaves the normals zero. The Width slot holds
        /// fadeContrast, not a thickness.
        /// </summary>
        public void Set(Vector2 start,Vector2 end,Vector2 startNormal,Vector2 endNormal,Color color,float width,float fadeContrast)
        {
            
            vertexTL.Position.X = start.X;
            vertexTL.Position.Y = start.Y + ((startNormal.Y)*-1)*width;
            vertexTL.Color = color;
            vertexTL.TextureCoordinate.X = 1;
            vertexTL.TextureCoordinate.Y = -1;
            vertexTL.Width = fadeContrast;
            vertexTL.Normal = Vector2.Zero;
            // Top right
            vertexTR.Position.X = end.X;
            vertexTR.Position.Y = end.Y + ((endNormal.Y) * width);
            vertexTR.Color = color;
            vertexTR.TextureCoordinate.X = 1;
            vertexTR.TextureCoordinate.Y = 1;
            vertexTR.Width = fadeContrast;
            vertexTR.Normal = Vector2.Zero;
            // Bottom left
            vertexBL.Position.X = start.X;
            vertexBL.Position.Y = start.Y + ((endNormal.Y) * width * -1);
            vertexBL.Color = color;
            
            vertexBL.TextureCoordinate.X = -1;
            vertexBL.TextureCoordinate.Y = -1;
            vertexBL.Width = fadeContrast;
            vertexBL.Normal = Vector2.Zero;
            // Bottom right
            vertexBR.Position.X = end.X;
            vertexBR.Position.Y = end.Y + ((startNormal.Y) * width);
            vertexBR.Color = color;
            
            vertexBR.TextureCoordinate.X = -1;
            vertexBR.TextureCoordinate.Y = 1;
            vertexBR.Width = fadeContrast;
            vertexBR.Normal = Vector2.Zero;
        }
    }

    /// <summary>
    /// Field order must match the offsets in VertexDeclaration: 2 + 3 + 2 floats, a 4-byte color at
    /// float offset 7, then Width at float offset 8. Reordering the fields breaks the layout.
    /// </summary>
    public struct LineVertex
    {
        /// <summary>
        /// Defines how the vertex data is layed out.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
                                                                     (
                                                                         new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                                                                         new VertexElement(sizeof (float) * 2, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                                                                         new VertexElement(sizeof (float) * 5, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
                                                                         new VertexElement(sizeof (float) * 7, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                                                                         new VertexElement(sizeof (float) * 8, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 2)

                                                                     );

        public Vector2 TextureCoordinate;

        /// <summary>
        /// Position in 2d space
        /// </summary>
        public Vector3 Position;
        public Vector2 Normal;
        /// <summary>
        /// Color of the vertice (used for fading in/out sprites)
        /// </summary>
        public Color Color;
        public float Width;
    }



}
