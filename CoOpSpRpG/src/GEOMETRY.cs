using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Media.Imaging;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using System.Linq;
using System.Drawing;

namespace CoOpSpRpG
{
    public abstract class TracerSystem
    {
        protected ContentManager content;
        /// <summary>
        /// Effect used to draw the particles.
        /// </summary>
        protected Effect particleEffect;

        /// <summary>
        /// The maximum number of particles we can fit in a single batch
        /// must not be higher than (65535/4) - QuickParticleSystem.cs
        /// </summary>
        const int MaxBatchSize = 5461; // 5461?

        /// <summary>
        /// The starting size used for the particle vertex array.
        /// </summary>
        const int InitialVertexArraySize = 256;

        const int InitialBatchSize = 256;

        TrailVertex[] vertexArray;
        readonly Queue<TracerItem> freeBatchItemQueue;
        short[] index;

        public List<TracerItem> activeTrails;


        // vertices
        //sets number of vertices, don't forget 4 vert per particle
        // can't have more than 10922 * 4

        protected DynamicVertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;
        TrailVertex[] particles;

        protected BlendState Blending;
        protected float EmitterVelocitySensitivity;
        protected int MaxParticles;

        protected int firstActiveParticle;
        protected int firstNewParticle;
        protected int firstFreeParticle;
        protected int firstRetiredParticle;

        /// <summary>
        /// Shortcut references to the effect parameters.
        /// </summary>
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectViewportScaleParameter;
        protected EffectParameter effectTimeParameter;

        /// <summary>
        /// The name of the texture to draw.
        /// </summary>
        protected string TextureName;

        /// <summary>
        /// Minimum and maximum velocities of the trail vertices.
        /// </summary>
        protected float MinHorizontalVelocity;
        protected float MaxHorizontalVelocity;

        protected float MinVerticalVelocity;
        protected float MaxVerticalVelocity;

        // Velocity at the end of the trail
        // Both horizontal and vertical velocity will converge to this value
        protected float EndVelocity;

        /// <summary>
        /// Minimum and maximum values used to randomly generate the particle colors.
        /// </summary>
        protected Color MinColor;
        protected Color MaxColor;

        /// <summary>
        /// The duration of the (tracer) trail. Higher lifetime decreases speed.
        /// </summary>
        protected TimeSpan Duration;

        /// <summary>
        /// Describes (by percentage) how much the the duration of
        /// each trail should vary.
        /// Making it so not all trails fade away at the same time
        /// </summary>
        protected float DurationRandomness;
        protected float currentTime;
        protected int drawCounter;

        /// <summary>
        /// Random number generator used for generating 
        /// random particles.
        /// </summary>
        static Random random = new Random();

        public GraphicsDevice graphicsDeviceA;
        /// <summary>
        /// Initialize runs before LoadContent, so a subclass's settings, such as TextureName and
        /// Blending, already exist when its effect is loaded.
        /// </summary>
        protected TracerSystem(ContentManager content, GraphicsDevice graphicsDevice)
        {
            this.content = content;
            this.graphicsDeviceA = graphicsDevice;
            Initialize();
            LoadContent();
            // acts as particles
            activeTrails = new List<TracerItem>(InitialBatchSize);
            freeBatchItemQueue = new System.Collections.Generic.Queue<TracerItem>(InitialBatchSize);

            // The index list and vertex array are prepared for 256 quads up front, so the first
            // draws do not have to allocate.
            EnsureArrayCapacity(InitialBatchSize);
        }
        protected virtual void Initialize()
        {
            InitializeSettings();
        }

        protected virtual void LoadContent()
        {
            LoadParticleEffect();
        }

        protected abstract void InitializeSettings();
        protected abstract void LoadParticleEffect();


        /// <summary>
        /// Updateable for the tracers
        /// </summary>
        public void update(float elapsed)
        {
            currentTime += elapsed;

            freeTrails();
            // With nothing active, the clock restarts at zero, so it does not grow without limit.
            // New trails take their stamp from the restarted clock, so their ages stay consistent.
            if (activeTrails.Count == 0)
            {
                currentTime = 0;
            }
        }

        /// <summary>
        /// draws the active trails
        /// call from main
        /// </summary>
        public virtual void draw()
        {
            GraphicsDevice device = graphicsDeviceA;
            

            if (activeTrails.Count > 0)
            {
                device.BlendState = this.Blending;
                // Trails are depth-tested against the scene but write no depth, so overlapping
                // blended trails do not hide each other.
                device.DepthStencilState = DepthStencilState.DepthRead;
                device.RasterizerState = RasterizerState.CullNone;

                effectTimeParameter.SetValue(currentTime);
                // X is divided by the aspect ratio so the shader's unit offsets come out square on
                // screen. The negative Y flips screen Y to point down.
                effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                DrawBatch();
                // Depth state is restored for whatever draws next. Blend and rasterizer state are
                // left as they were set above.
                device.DepthStencilState = DepthStencilState.Default;
            }
        }

        /// <summary>
        /// The trail is returned as well as stored, so the caller can keep a reference to it. It
        /// stays in activeTrails until freeTrails removes it.
        /// </summary>
        public TracerItem newTrail(Vector3 startPosition, Vector3 endPosition, float rotation, float parameters, float endDelay)
        {
            TracerItem trail = new TracerItem(currentTime, startPosition, endPosition, rotation, parameters, endDelay);
            activeTrails.Add(trail);
            return trail;
        }

        /// <summary>
        /// removes trails that have outlived the duration
        /// </summary>
        private void freeTrails()
        {
            float trailSeconds = (float)Duration.TotalSeconds;
            for (int i = 0; i < activeTrails.Count; i++)
            {
                // Age is measured from the TR corner's time, which is the trail's creation time
                // without the delay. A trail is dropped once that age is more than Duration
                // seconds.
                if (currentTime - activeTrails[i].vertexTR.Time.X > trailSeconds)
                {
                    activeTrails.RemoveAt(i);
                    // RemoveAt shifts later trails down by one, so the index is stepped back to
                    // avoid skipping the trail that moved into slot i.
                    i--;
                }
            }
        }


        public void DrawBatch()
        {
            if (activeTrails.Count == 0)
                return;

            // baseIndex runs across all batches, so each pass of the loop continues where the
            // previous batch ended in activeTrails.
            int baseIndex = 0;
            int batchSize = activeTrails.Count;

            while (batchSize > 0)
            {
                int numBatchItems = 0;
                int numVertices = 0;
                Texture2D texture = null;

                // We can't batch more than MaxBatchSize items, so if the
                // user tries to give us more than that, we have to split
                // them into several smaller location batches.
                int batchItemCount = batchSize;

                // Larger lists are cut into chunks of at most MaxBatchSize. For example, 6000
                // trails draw as 5461 and then 539.
                if (batchItemCount > MaxBatchSize)
                    batchItemCount = MaxBatchSize;

                // Make sure the vertex array is big enough for this batch.
                EnsureArrayCapacity(batchItemCount);

                // Fill in the batch.
                for (int i = 0; i < batchItemCount; i++)
                {
                    TracerItem trailTemp = activeTrails[baseIndex];
                    vertexArray[numVertices++] = trailTemp.vertexTL;
                    vertexArray[numVertices++] = trailTemp.vertexTR;
                    vertexArray[numVertices++] = trailTemp.vertexBL;
                    vertexArray[numVertices++] = trailTemp.vertexBR;

                    // Move to the next TrailItem.
                    baseIndex++;
                }
                OnScreen(numBatchItems, numVertices, texture);
                batchSize -= batchItemCount;
            }
        }
        /// <summary>
        /// Grows the shared index list and vertex scratch array so they hold at least numBatchItems
        /// quads. Item i uses vertices 4i to 4i+3, in the order TL, TR, BL, BR that DrawBatch
        /// writes, and is split into the triangles (TL, TR, BL) and (TR, BR, BL). For i = 2 the six
        /// indices are 8, 9, 10, 9, 11, 10.
        /// </summary>
        private void EnsureArrayCapacity(int numBatchItems)
        {
            // 6 indices for every batch item
            int requiredIndexSize = 6 * numBatchItems;

            // The index pattern never depends on the batch, so an existing list that is long
            // enough is reused unchanged and the vertex array keeps its size.
            if (index != null && requiredIndexSize <= index.Length)
                return;

            // Create the index.
            short[] newIndex = new short[6 * numBatchItems];

            int start = 0;

            // If we have an existing index, copy it.
            if (index != null)
            {
                index.CopyTo(newIndex, 0);
                // Entries already built are copied, so only quads from the old item count upward
                // are generated. For example, going from 256 to 300 items fills items 256 to 299.
                start = index.Length / 6;
            }

            // Initialize the new section of the index.
            for (int i = start; i < numBatchItems; i++)
            {
                newIndex[i * 6 + 0] = (short)(i * 4);
                newIndex[i * 6 + 1] = (short)(i * 4 + 1);
                newIndex[i * 6 + 2] = (short)(i * 4 + 2);

                newIndex[i * 6 + 3] = (short)(i * 4 + 1);
                newIndex[i * 6 + 4] = (short)(i * 4 + 3);
                newIndex[i * 6 + 5] = (short)(i * 4 + 2);
            }
            index = newIndex;
            // The vertex array is replaced, not copied, because DrawBatch refills every vertex it
            // draws after calling this method.
            vertexArray = new TrailVertex[4 * numBatchItems];
        }

        /// <summary>
        /// Sends new particles to the graphics card.
        /// </summary>
        private void AddNewParticlesToVertexBuffer()
        {
            // The stride is given in bytes per vertex. Every particle has 4 corners, so particle n
            // starts at byte n * stride * 4.
            int stride = 56;

            // The particles form a ring of MaxParticles slots, and new ones lie between
            // firstNewParticle and firstFreeParticle. When the start is below the end, the range
            // is one contiguous run.
            if (firstNewParticle < firstFreeParticle)
            {
                // If the new particles are all in one consecutive range,
                // we can upload them all in a single call.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                      firstNewParticle * 4 /*(4 corners)*/,
                                      (firstFreeParticle - firstNewParticle) * 4 /*(count of corners)*/,
                                        stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // If the new particle range wraps past the end of the queue
                // back to the start, we must split them over two upload calls.
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles,
                                      firstNewParticle * 4, (MaxParticles - firstNewParticle) * 4,
                                        stride, SetDataOptions.NoOverwrite);

                // The wrapped part begins at slot 0. When firstFreeParticle is 0 the range ended
                // exactly at the end of the ring, so there is nothing left to upload.
                if (firstFreeParticle > 0)
                {
                    vertexBuffer.SetData(0, particles,
                                          0, firstFreeParticle * 4,
                                          stride, SetDataOptions.NoOverwrite);
                }
            }


            // Move the particles we just uploaded from the new to the active queue.
            firstNewParticle = firstFreeParticle;
        }

        /// <summary>
        /// Sets the particle system's new view and projection uniforms.
        /// Call this every frame prior to Draw()
        /// </summary>
        public void setCamera(Matrix view)
        {
            effectViewParameter.SetValue(view);
        }

        public void setProjection(Matrix projection)
        {
            effectProjectionParameter.SetValue(projection);

        }
        public void OnScreen(int start, int end, Texture texture)
        {
            if (start == end)
                return;

            // Callers pass a vertex count here, so each quad is four vertices and two triangles.
            // For example, 40 vertices draw 20 triangles.
            int vertsPerItem = end - start;

            // Every pass of the current technique is applied and draws the same vertices.
            foreach (var pass in particleEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDeviceA.DrawUserIndexedPrimitives(
                     PrimitiveType.TriangleList,
                     vertexArray,
                     0,//baseVertex (baseIndex)
                     vertsPerItem,
                     index,
                     0,
                     vertsPerItem / 4 * 2,
                     TrailVertex.VertexDeclaration);
            }
        }
    }

    /// <summary>
    /// Trail - container for 4 trailVertex, which into a quad in the GPU
    /// </summary>
    public class TracerItem
    {
        /// <summary>
        /// vertex positions for the quad.
        /// </summary>
        public TrailVertex vertexTL;
        public TrailVertex vertexTR;
        public TrailVertex vertexBL;
        public TrailVertex vertexBR;

        /// <summary>
        /// Builds a quad whose start-side corners (TL, BL) sit at startPosition and whose end-side
        /// corners (TR, BR) sit at endPosition. Every corner carries the full length, the rotation
        /// and the parameters.
        /// </summary>
        public TracerItem(float time, Vector3 startPosition, Vector3 endPosition, float rotation, float parameters, float delay)
        {
            #region vertexInits

            vertexTL = new TrailVertex();
            vertexTR = new TrailVertex();
            vertexBL = new TrailVertex();
            vertexBR = new TrailVertex();

            //length of trail
            float len = (endPosition - startPosition).Length();
            vertexBR.Length = len;
            vertexBL.Length = len;
            vertexTR.Length = len;
            vertexTL.Length = len;

            //adjust time to start at the velocity of the end
            vertexTL.Corner = new Vector2(-1, -1);
            vertexTL.Position = startPosition;
            // Start-side corners are stamped delay seconds earlier than the end side. The tail
            // therefore looks older than the head by delay. For example, time 10 with delay 0.2
            // gives 9.8 at the start and 10 at the end.
            vertexTL.Time.X = time - delay;
            vertexTL.Time.Y = time - delay;
            vertexTL.Rotation = rotation;
            vertexTL.Parameters = parameters;

            vertexTR.Corner = new Vector2(1, -1);
            vertexTR.Position = endPosition;
            vertexTR.Time.X = time;
            vertexTR.Time.Y = time;
            vertexTR.Rotation = rotation;
            vertexTR.Parameters = parameters;

            vertexBL.Corner = new Vector2(-1, 1);
            vertexBL.Position = startPosition;
            vertexBL.Time.X = time - delay;
            vertexBL.Time.Y = time - delay;
            vertexBL.Rotation = rotation;
            vertexBL.Parameters = parameters;

            vertexBR.Corner = new Vector2(1, 1);
            vertexBR.Position = endPosition;
            vertexBR.Time.X = time;
            vertexBR.Time.Y = time;
            vertexBR.Rotation = rotation;
            vertexBR.Parameters = parameters;

            #endregion
        }
    }
    /// <summary>
    /// A point sprite vertex with for a muzzle particle system.
    /// </summary>
    public struct MuzzleVertex
    {
        public Vector2 Corner;              // Offset from the primary particle coordinate

        public Vector3 Position;
        public Vector2 Size;                // Width and height
        public float Time;                  // Creation time in seconds
        public float Rotation;
        public Color Random;                // Random values used when generating billboards
        public float Parameters;            // Various parameterized values

        /// <summary>
        /// The size in bytes matches the last offset plus its size: 40 + 4 = 44. The order of the
        /// fields must follow the element offsets below, because vertices are copied as raw memory.
        /// </summary>
        public const int SizeInBytes = 44;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            // note offsets (x4 bytes)
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0), // coords offset 0
            new VertexElement(8, VertexElementFormat.Vector3, VertexElementUsage.Position, 0), // coords offset 8
            new VertexElement(20, VertexElementFormat.Vector2, VertexElementUsage.Normal, 0), // coords offset 20
            new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1), // coords offset 28
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 2), // coords offset 32
            new VertexElement(36, VertexElementFormat.Color, VertexElementUsage.Color, 0), // coords offset 36
            new VertexElement(40, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 3) // coords offset 40
            );
    }
    /// <summary>
    /// A point sprite vertex with start, end, time (tracer and (co!)trail)
    /// </summary>
    public struct CotrailVertex
    {
        public Vector2 Corner;              // Offset from the primary particle coordinate

        public Vector2 Position;
        public float Time;                  // Creation time in seconds
        public Vector2 Center;            // The center coordinates of the child circle
        public Vector2 Direction;           // Launch direction of the projectile
        
        // colors
        public Color startColor;
        public Color endColor;

        /// <summary>
        /// The elements are laid out as 8 + 8 + 4 + 8 + 8 + 4 + 4 = 44 bytes. Each Color is packed
        /// into 4 bytes.
        /// </summary>
        public const int SizeInBytes = 44;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0), // coords offset 0
            new VertexElement(8, VertexElementFormat.Vector2, VertexElementUsage.Position, 0), // coords offset 8 (colored vertex for position)
            new VertexElement(16, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1), // coords offset 16
            new VertexElement(20, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2), // coords offset 20
            new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 3), // coords offset 28
            new VertexElement(36, VertexElementFormat.Color, VertexElementUsage.Color, 0), // coords offset 36
            new VertexElement(40, VertexElementFormat.Color, VertexElementUsage.Color, 1) // coords offset 40
        );

    }

    /// <summary>
    /// Class that exports a Texture2D to a png
    /// </summary>
    public static class PNG_EXPORTER
    {
        public static void TextureToPng(string filePath, Texture2D texture)
        {
            // FileMode.Create replaces any existing file at filePath.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                texture.SaveAsPng(stream, texture.Width, texture.Height);
                stream.Close();
            }
        }

        /// <summary>
        /// Converts a Texture2D to an Image
        /// </summary>
        private static unsafe System.Drawing.Image textureToImage(Texture2D texture)
        {
            uint[] data = new uint[texture.Width * texture.Height];

            texture.GetData(data);

            Bitmap bitmap = new Bitmap(texture.Width, texture.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Imaging.BitmapData bmd = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);

            // Pixels are written as one flat run. At 4 bytes per pixel each row is width * 4
            // bytes, which makes the index equal to y * width + x.
            uint* realData = (uint*)bmd.Scan0;

            for (int index = 0; index < data.Length; index++)
            {
                // The texture's packed value keeps red in the low byte, while a Format32bppArgb
                // bitmap keeps blue there. Red and blue are therefore swapped, and green and alpha
                // stay in place.
                realData[index] = ((data[index] & 0x000000FF) << 16) |	//R
                                 (data[index] & 0x0000FF00) |					//G
                                 ((data[index] & 0x00FF0000) >> 16) |	//B
                                  (data[index] & 0xFF000000);			//A
            }

            bitmap.UnlockBits(bmd);

            return bitmap;
        }
    }
    public class Primitive
    {
        public IndexBuffer indexBuffer;
        public VertexBuffer vertexBuffer;
        public EffectTechnique technique;
        public Effect effect;

        private Matrix worldMatrix;
        Matrix rotationMatrix;
        Matrix scaleMatrix;
        float zRotation;
        float scale;
        Vector3 scale3D;
        Vector3 position;

        public float ParameteraA;
        
        public Vector4 color = new Vector4(0.75f, 0.95f, 1f, 0.35f);

        public Primitive(VertexPositionTexture[] vertexList, short[] indexList)
        {
            indexBuffer = new IndexBuffer(SCREEN_MANAGER.Device, IndexElementSize.SixteenBits, indexList.Length, BufferUsage.WriteOnly);
            vertexBuffer = new VertexBuffer(SCREEN_MANAGER.Device, typeof(VertexPositionTexture), vertexList.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indexList.ToArray());
            vertexBuffer.SetData(vertexList.ToArray());
            effect = SCREEN_MANAGER.primitivesEffect;
        }
        public void SetPosition(Vector3 position, float scale, float zRotation)
        {
            this.position = position;
            this.scale = scale;
            this.zRotation = zRotation;
            // MonoGame uses row vectors, so the leftmost matrix is applied first: the base
            // orientation, then rotation about Z, then scale, then translation.
            Matrix translateMatrix = Matrix.CreateTranslation(position);
            scaleMatrix = Matrix.CreateScale(scale);
            rotationMatrix = Matrix.CreateRotationZ(zRotation);

            //Ms with first world - 4, 8, 3
            worldMatrix = Matrix.CreateWorld(Vector3.Zero, new Vector3(0f, 0f, -1f), new Vector3(0f, 1f, 0f))  * rotationMatrix * scaleMatrix * translateMatrix;
        }
        public void SetPosition(Vector3 position, Vector3 offset, float scale, float zRotation)
        {
            this.position = position;
            this.scale = scale;
            this.zRotation = zRotation ;
            Matrix translateMatrix = Matrix.CreateTranslation(position);
            Matrix offsetMatrix = Matrix.CreateTranslation(offset);
            scaleMatrix = Matrix.CreateScale(scale, scale, scale);
            rotationMatrix = Matrix.CreateRotationZ(zRotation);
            // This is a fixed -90 degree turn about Z, applied after scaling and before the
            // offset.
            Matrix resetRotationMatrix = Matrix.CreateRotationZ(-(float)Math.PI / 2f);

            //Ms with first world - 4, 8, 3
            worldMatrix = Matrix.CreateWorld(Vector3.Zero, new Vector3(0f, 0f, -1f), new Vector3(0f, -1f, 0f)) * scaleMatrix * resetRotationMatrix * offsetMatrix * rotationMatrix * translateMatrix;
        }
        public void SetPosition(Vector3 position, Vector3 offset, Vector3 scale, float zRotation)
        {
            this.position = position;
            // The scalar scale is the length of the X and Y scale. For example, (3, 4, z) gives 5.
            // Z is kept only in scale3D.
            this.scale = (float)Math.Sqrt((scale.X * scale.X) + (scale.Y * scale.Y));
            this.scale3D = scale;
            this.zRotation = zRotation;
            Matrix translateMatrix = Matrix.CreateTranslation(position);
            Matrix offsetMatrix = Matrix.CreateTranslation(offset);
            scaleMatrix = Matrix.CreateScale(scale);
            rotationMatrix = Matrix.CreateRotationZ(zRotation);
            Matrix resetRotationMatrix = Matrix.CreateRotationZ(-(float)Math.PI / 2f);

            //Ms with first world - 4, 8, 3
            worldMatrix = Matrix.CreateWorld(Vector3.Zero, new Vector3(0f, 0f, -1f), new Vector3(0f, -1f, 0f)) * scaleMatrix * resetRotationMatrix * offsetMatrix * rotationMatrix * translateMatrix;
        }

        /// <summary>
        /// Maps value linearly from one range onto another. For example, 0 in -2..2 maps to 0.5 in
        /// 0..1. If old_low equals old_high the division is by zero, so a zero radius gives no
        /// usable UVs.
        /// </summary>
        static float ReMap(float value, float old_low, float old_high, float new_low, float new_high)
        {
            return new_low + (value - old_low) * (new_high - new_low) / (old_high - old_low);
        }

        

        //texture coordinates
        public static Primitive CreateNgon(int sides, float radius)
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[sides + 1];
            var indices = new List<short>();

            //center
            vertices[0] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(.5f, .5f));
            // For example, sides = 4 gives a step of pi/2, and the fan triangles are (0,1,2),
            // (0,2,3), (0,3,4) and (0,4,1).
            float angle = ((float)Math.PI * 2) / sides ;
            for (ushort i = 1; i < (sides + 1); i++)
            {
                float slice = angle * (i - 1);
                //act as the angle in a polar coorinate
                float x = (float)(Math.Cos(slice) * radius);
                float y = (float)(Math.Sin(slice) * radius);

                Vector3 position = new Vector3(x, y, 0);
                vertices[i] = new VertexPositionTexture(position, GetNgonUV(position, radius));
            }
            //triangle. rmb, middle is center
            for (int i = 0; i < vertices.Length - 1 /* ignore endpoint*/; i++)
            {
                indices.Add(0);
                indices.Add((short)(1 + i));
                // The last triangle closes back onto rim vertex 1, so the circle has no gap.
                if (i == vertices.Length - 2) //wrap around
                    indices.Add(1);
                else
                    indices.Add((short)(2 + i));
            }
            return new Primitive(vertices, indices.ToArray()) 
            {
                technique = SCREEN_MANAGER.primitivesEffect.Techniques["DualCircleTechnique"],
            };
        }
        /// <summary>
        /// Creates a triangle or quad shaped Primitive (albeit a weird one) to place textures into (square type primitive)
        /// </summary>
        /// <param name="sideLength"></param>
        /// <returns></returns>
        public static Primitive CreateSquare(float sideLength)
        {
            var vertices = new VertexPositionTexture[4];
            var indices = new short[6];
            // The quad spans x from -sideLength to 0 and y from -halfSide to halfSide. It is twice
            // as wide as it is tall, and its right edge lies on the origin.
            float halfSide = sideLength / 2;
            vertices[0] = new VertexPositionTexture(new Vector3(-sideLength, -halfSide, 0), new Vector2(0f, 0f));
            vertices[1] = new VertexPositionTexture(new Vector3(-sideLength, halfSide, 0), new Vector2(1f, 0f));
            vertices[2] = new VertexPositionTexture(new Vector3(0, -halfSide, 0), new Vector2(0f, 1f));
            vertices[3] = new VertexPositionTexture(new Vector3(0, halfSide, 0), new Vector2(1f, 1f));
            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 1;
            indices[4] = 3;
            indices[5] = 2;
            return new Primitive(vertices, indices);
        }

        /// <summary>
        /// Builds an open fan spanning sliceAngle, centred on +X, with sides rim vertices and sides
        /// - 1 triangles. For example, sides = 3 and sliceAngle = pi/2 put the rim at -pi/4, 0 and
        /// pi/4.
        /// </summary>
        public static Primitive CreateNgon(int sides, float radius, float sliceAngle)
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[sides + 1];
            var indices = new List<short>();

            //center
            vertices[0] = new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(.5f, .5f));
            float startAngle = -sliceAngle / 2;
            float angle = sliceAngle / (sides - 1);
            for (ushort i = 1; i < (sides + 1); i++)
            {
                float slice = startAngle + angle * (i - 1);
                //slice angle adds direction with starting angle.
                float x = (float)(Math.Cos(slice) * radius);
                float y = (float)(Math.Sin(slice) * radius);

                Vector3 position = new Vector3(x, y, 0);
                vertices[i] = new VertexPositionTexture(position, GetNgonUV(position, radius));
            }
            //triangle. rmb, middle is center
            for (int i = 0; i < vertices.Length - 2; i++)
            {
                indices.Add(0);
                indices.Add((short)(1 + i));
                indices.Add((short)(2 + i));
            }
            return new Primitive(vertices, indices.ToArray())
            {
                technique = SCREEN_MANAGER.primitivesEffect.Techniques["DualCircleTechnique"],
            };
        }

        /// <summary>
        /// Maps the square from -radius to radius onto UVs 0 to 1, so rim points on the axes land
        /// at the texture's edges.
        /// </summary>
        static Vector2 GetNgonUV(Vector3 position, float radius)
        {
            return new Vector2(ReMap(position.X, -radius, radius, 0, 1), ReMap(position.Y, -radius, radius, 0, 1));
        }

        public void Draw()
        {
            // These values are pushed on every draw because all primitives share the same effect.
            // Any primitive's values would otherwise carry over to the next one.
            effect.Parameters["World"].SetValue(worldMatrix);
            effect.Parameters["Scale"].SetValue(scale);
            effect.Parameters["Scale3D"].SetValue(scale3D);
            effect.Parameters["Color"].SetValue(color);
            effect.Parameters["ParameterA"].SetValue(ParameteraA);

            effect.CurrentTechnique = technique;
            // Only the first pass of the technique is applied.
            effect.CurrentTechnique.Passes[0].Apply();
            SCREEN_MANAGER.Device.SetVertexBuffer(vertexBuffer);
            SCREEN_MANAGER.Device.Indices = indexBuffer;
            SCREEN_MANAGER.Device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indexBuffer.IndexCount / 3);
        }
    }

    /// <summary>
    /// Rotatable sector vertex format
    /// </summary>
    public struct SectorVertex
    {
        public Vector3 Position;
        public Vector4 TexCoord0;
        public Vector2 TexCoord1; // U3, V3
        public Vector2 TexCoord2; // U4, V4
        public Vector2 TexCoord3; // Color
        public Vector2 ScaleRot;  // x: scaling vector, y:rotation vector

        /// <summary>
        /// Each vertex is 60 bytes: the last Vector2 starts at 52. The field order matches the
        /// offsets.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(36, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(44, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 3),
            new VertexElement(52, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 4)
        );
    }

    /// <summary>
    /// Vertex Declaration for a square representing an 2d ndef arc
    /// </summary>
    public struct ArcVertex
    {
        public Vector4 TextureCoordinate; //UV (cornerpos)
        public Vector3 Position;          // Vertex position
        public Vector2 Size;              // Vertex size
        public Color Color;               // Vertex color
        public Vector3 Parameters;        // Various values used in calculations

        /// <summary>
        /// The elements are laid out as 16 + 12 + 8 + 4 + 12 = 52 bytes per vertex. The fields must
        /// stay in this order.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(36, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(40, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 2)
        );
    }

}
