/*
 * Checks how particle, trail and lightning systems age and retire what they hold. Each system is a
 * subclass that sets only a capacity or a duration and loads no effect. Each test adds items,
 * advances time with update, and then reads the counts or vertex positions the system exposes.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class ParticleTests
    {
        /// <summary>
        /// A system with its settings and no effect, so its particle ring can be watched.
        /// </summary>
        class Probe : ParticleSystem
        {
            public Probe() : base(null, null) { }
            protected override void InitializeSettings()
            {
                MaxParticles = 4;
                Duration = TimeSpan.FromSeconds(1);
            }
            protected override void LoadParticleEffect() { }
            /// <summary>
            /// Live is the distance from the first active slot to the first free slot around a ring
            /// of MaxParticles. With 4 slots it can only be 0 to 3.
            /// </summary>
            public int Live => (firstFreeParticle - firstActiveParticle + MaxParticles) % MaxParticles;
        }

        class TrailProbe : TrailSystem
        {
            public TrailProbe() : base(null, null) { }
            protected override void InitializeSettings()
            {
                Duration = TimeSpan.FromSeconds(0.5);
            }
            protected override void LoadParticleEffect() { }
        }

        class BoltProbe : LightningSystemAdv
        {
            public BoltProbe() : base(null, null) { }
            protected override void InitializeSettings()
            {
                Duration = TimeSpan.FromSeconds(0.25);
            }
            protected override void LoadParticleEffect() { }
        }

        [Fact]
        public void ParticlesLiveForDurationAndAFullSystemDropsNewOnes()
        {
            var system = new Probe();
            // Five adds into a ring whose Live tops out at 3, so the asserted 3 shows that the
            // adds beyond that were dropped.
            for (int i = 0; i < 5; i++)
                system.addParticle(Vector3.Zero, Vector3.One);
            Assert.Equal(3, system.Live);

            // 0.6 s is less than the 1 s Duration, so the three particles stay and the new one is
            // still dropped. Another 0.5 s takes them to 1.1 s, all of them retire, and there is
            // room for one again.
            system.update(0.6f);
            system.addParticle(Vector3.Zero, Vector3.One, 1f, 2f);
            Assert.Equal(3, system.Live);

            system.update(0.5f);
            Assert.Equal(0, system.Live);
            system.addParticle(Vector3.Zero, Vector3.One, 1f, 2f);
            Assert.Equal(1, system.Live);
        }

        [Fact]
        public void ScheduledParticlesAppearAtTheNextUpdate()
        {
            var system = new Probe();
            // scheduleParticle only queues the particle; it counts as live after the next update.
            system.scheduleParticle(Vector3.Zero, Vector3.One, Vector3.One, 1f, 1f);
            Assert.Equal(0, system.Live);
            system.update(0.1f);
            Assert.Equal(1, system.Live);
        }

        [Fact]
        public void TrailHeadFollowsItsEmitterAndFadesOnceItStops()
        {
            var trails = new TrailProbe();
            TrailItem trail = trails.newTrail(new Vector3(0, 0, 0), 0f, 2f);
            // Ten steps of 0.1 s move the head 10 units each, to x = 100, while the tail vertex
            // stays at the origin. Length records the 100 units covered.
            for (int i = 1; i <= 10; i++)
            {
                trails.update(0.1f);
                trails.updateTrail(trail, new Vector3(i * 10, 0, 0));
            }
            Assert.Contains(trail, trails.activeTrails);
            Assert.Equal(new Vector3(100, 0, 0), trail.vertexTR.Position);
            Assert.Equal(new Vector3(100, 0, 0), trail.vertexBR.Position);
            Assert.Equal(Vector3.Zero, trail.vertexTL.Position);
            Assert.Equal(100f, trail.vertexTL.Length);

            // With no further updateTrail calls, 0.4 s keeps the trail within the 0.5 s Duration,
            // and 0.2 s more takes it past and removes it.
            trails.update(0.4f);
            Assert.Contains(trail, trails.activeTrails);
            trails.update(0.2f);
            Assert.Empty(trails.activeTrails);
        }

        [Fact]
        public void BoltRunsUnbrokenFromSourceToTargetThenFades()
        {
            var lightning = new BoltProbe();
            var source = new Vector3(0, 0, 0);
            var target = new Vector3(160, 0, 0);
            lightning.CreateBolt(source, target, 20, Color.White);

            var segments = lightning.activeTrails;
            // The segments chain end to start: the first begins at the source, the last ends at
            // the target, and each TL matches the next TR, so the bolt has no gaps.
            Assert.True(segments.Count >= 2);
            Assert.Equal(source, segments[0].vertexTR.Position);
            Assert.Equal(target, segments[segments.Count - 1].vertexTL.Position);
            for (int i = 1; i < segments.Count; i++)
                Assert.Equal(segments[i - 1].vertexTL.Position, segments[i].vertexTR.Position);

            // 0.3 s is longer than the 0.25 s Duration, so every segment is retired.
            lightning.update(0.3f);
            Assert.Empty(lightning.activeTrails);
        }
    }
}
