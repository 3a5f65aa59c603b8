/*
 * Keeps a list of trail quads and draws them all with one cloned shader effect. A subclass fills
 * in TextureName, Duration, DurationRandomness and Blending in InitializeSettings, which the
 * constructor runs before LoadParticleEffect so those values reach the effect. Each frame, callers
 * start trails with newTrail, move them with updateTrail, advance the shared clock with update,
 * and then call draw after setCamera and setProjection have supplied the view and projection. A
 * trail is dropped once the clock passes its vertexTR time by more than Duration, and the clock
 * returns to zero whenever no trails remain.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Trails drawn as stretched quads (TrailItem): newTrail starts one at a point, updateTrail
    /// pulls its head after the emitter, and a trail fades out Duration seconds after its head last
    /// moved.
    /// </summary>
    public abstract class TrailSystem
    {
        protected ContentManager content;
        protected GraphicsDevice graphicsDevice;

        protected Effect particleEffect;
        protected EffectParameter effectViewParameter;
        protected EffectParameter effectProjectionParameter;
        protected EffectParameter effectViewportScaleParameter;
        protected EffectParameter effectTimeParameter;

        protected string TextureName;
        protected TimeSpan Duration = TimeSpan.FromSeconds(1);
        protected float DurationRandomness;
        protected BlendState Blending = BlendState.Additive;
        /// <summary>
        /// Seconds since the clock last reset. It stamps new trails and is sent to the shader as
        /// CurrentTime on each draw.
        /// </summary>
        protected float currentTime;

        public List<TrailItem> activeTrails = new List<TrailItem>();
        /// <summary>
        /// Scratch buffers shared by every draw call. Only ensureCapacity replaces them, and it
        /// only ever makes them larger.
        /// </summary>
        TrailVertex[] vertexArray = new TrailVertex[0];
        short[] index = new short[0];

        protected TrailSystem(ContentManager content, GraphicsDevice graphicsDevice)
        {
            this.content = content;
            this.graphicsDevice = graphicsDevice;
            // This order matters because the effect reads Duration, DurationRandomness and
            // TextureName once, at load. A later change to Duration still affects the removal
            // check in update but never reaches the shader.
            InitializeSettings();
            LoadParticleEffect();
        }

        protected abstract void InitializeSettings();

        /// <summary>
        /// Loads the shared trail effect, cloned so this system's settings stay its own.
        /// </summary>
        protected virtual void LoadParticleEffect()
        {
            particleEffect = content.Load<Effect>("TrailEffect").Clone();
            EffectParameterCollection parameters = particleEffect.Parameters;
            effectViewParameter = parameters["View"];
            effectProjectionParameter = parameters["Projection"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            effectTimeParameter = parameters["CurrentTime"];
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["width"].SetValue(1.0f);
            parameters["intensity"].SetValue(1.0f);
            parameters["Texture"].SetValue(content.Load<Texture2D>(TextureName));
        }

        public void setCamera(Matrix view)
        {
            effectViewParameter.SetValue(view);
        }

        public void setProjection(Matrix projection)
        {
            effectProjectionParameter.SetValue(projection);
        }

        public TrailItem newTrail(Vector3 position, float rotation, float width)
        {
            // The trail is stamped with the current clock, so both the shader and update measure
            // its age from this moment.
            TrailItem trail = new TrailItem(currentTime, position, rotation, width);
            activeTrails.Add(trail);
            return trail;
        }

        public TrailItem newTrail(Vector3 position, float rotation, float width, Color color)
        {
            TrailItem trail = new TrailItem(currentTime, position, rotation, width, color);
            activeTrails.Add(trail);
            return trail;
        }

        /// <summary>
        /// A fixed segment from start to end (a beam pulse) that fades out where it is.
        /// </summary>
        public TrailItem newTrail(Vector3 start, Vector3 end, float rotation, float intensity, Color color, float startWidth, float endWidth, float durationMultiplier, float lengthCorrection)
        {
            TrailItem trail = new TrailItem(currentTime, start, end, rotation, intensity, color, startWidth, endWidth, durationMultiplier, lengthCorrection);
            activeTrails.Add(trail);
            return trail;
        }

        /// <summary>
        /// Moves the trail's head to the emitter's position; its tail stays where it started.
        /// </summary>
        public void updateTrail(TrailItem trail, Vector3 position)
        {
            trail.Update(position, currentTime);
        }

        /// <summary>
        /// Moves both ends of a trail that spans two points (a beam or tether).
        /// </summary>
        public void updateTrail(TrailItem trail, Vector3 origin, Vector3 position, float rotation, Color color)
        {
            trail.Update(origin, position, rotation, currentTime, color);
        }

        public void update(float elapsed)
        {
            currentTime += elapsed;
            float trailSeconds = (float)Duration.TotalSeconds;
            // Age is measured from vertexTR's Time.X. For example, with a Duration of 1 second and
            // a stamp of 2.0, the trail is removed on the first update where currentTime goes
            // above 3.0.
            activeTrails.RemoveAll(t => currentTime - t.vertexTR.Time.X > trailSeconds);
            if (activeTrails.Count == 0)
            {
                // The reset happens only when the list is empty, so no live trail still carries a
                // stamp from the old clock.
                currentTime = 0;
            }
        }

        public virtual void draw()
        {
            if (activeTrails.Count == 0)
            {
                return;
            }
            GraphicsDevice device = graphicsDevice;
            device.BlendState = Blending;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            effectTimeParameter.SetValue(currentTime);
            // The horizontal scale depends on the viewport's aspect ratio. At 16:9 the value is
            // (0.28125, -0.5).
            effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));

            // 16-bit indices reach 16383 quads per draw call.
            const int maxBatch = 16383;
            // For example, 20000 trails are drawn as one batch of 16383 and then one of 3617, and
            // both batches use the same buffers.
            for (int start = 0; start < activeTrails.Count; start += maxBatch)
            {
                int count = Math.Min(maxBatch, activeTrails.Count - start);
                // The first batch is always the largest, so later batches never need to grow the
                // buffers.
                ensureCapacity(count);
                for (int i = 0; i < count; i++)
                {
                    TrailItem t = activeTrails[start + i];
                    vertexArray[i * 4 + 0] = t.vertexTL;
                    vertexArray[i * 4 + 1] = t.vertexTR;
                    vertexArray[i * 4 + 2] = t.vertexBL;
                    vertexArray[i * 4 + 3] = t.vertexBR;
                }
                foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // Only count*4 vertices and count*2 triangles are drawn, so leftover entries
                    // beyond this batch in the larger buffers are ignored.
                    device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexArray, 0, count * 4, index, 0, count * 2, TrailVertex.VertexDeclaration);
                }
            }
            // Only the depth state is put back here. The blend and rasterizer states stay as draw
            // set them.
            device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Quad i uses vertices 4i to 4i+3 (TL, TR, BL, BR) as triangles (TL, TR, BL) and (TR, BR, BL).
        /// </summary>
        void ensureCapacity(int count)
        {
            // Capacity is judged by the index buffer alone. vertexArray is always replaced in the
            // same step, so the two grow together. For example, a count of 3 gives 18 indices, and
            // quad 1 uses 4, 5, 6 and 5, 7, 6.
            if (index.Length >= count * 6)
            {
                return;
            }
            index = new short[count * 6];
            for (int i = 0; i < count; i++)
            {
                index[i * 6 + 0] = (short)(i * 4);
                index[i * 6 + 1] = (short)(i * 4 + 1);
                index[i * 6 + 2] = (short)(i * 4 + 2);
                index[i * 6 + 3] = (short)(i * 4 + 1);
                index[i * 6 + 4] = (short)(i * 4 + 3);
                index[i * 6 + 5] = (short)(i * 4 + 2);
            }
            vertexArray = new TrailVertex[count * 4];
        }
    }
}
