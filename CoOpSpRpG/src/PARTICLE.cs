/*
 * Builds and owns every particle, trail, tracer, lightning, cotrail, shockwave, heat-signature and
 * GUI effect system, all held in public static arrays and addressed by index. init must run first:
 * it creates each instance, groups references to them into the numbered draw sets, and ends with
 * resize so every system has a projection before it is first drawn. Each frame, update advances
 * every collection once, and setCamera and setSigCamera hand out view matrices. The draw methods
 * then render one group at a time, with drawSet choosing which extra system kinds join a numbered
 * set and in what order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public static class PARTICLE
    {
        /// <summary>
        /// The 35 general-purpose systems built in init. Each one's position in this array is its
        /// handle, and sets copies references by those positions, so renumbering an entry means
        /// updating every sets assignment that names it.
        /// </summary>
        public static ParticleSystem[] systems;
        public static ParticleSystem[] systems3D;
        public static ShockwaveSystemAdv[] shockSystems;
        /// <summary>
        /// Draw groups: sets[n] is what drawSet(n) renders. Entries are references into systems,
        /// not new instances, so one system can sit in several sets.
        /// </summary>
        public static ParticleSystem[][] sets;
        public static TrailSystem[] tSystems;
        public static TracerSystem[] tracSystems;
        /// <summary>
        /// Heat-signature systems. They get view and projection only through setSigCamera, never
        /// from setCamera or resize.
        /// </summary>
        public static ParticleSystem[] sigSystems;
        public static TrailSystem[][] tSets;
        public static LightningSystemAdv[] ligSystems;
        /// <summary>
        /// init makes this a zero-length array rather than null, so every loop over it runs without
        /// a null check.
        /// </summary>
        public static ParticleSystem[] oligSystems;
        public static CotrailSystem[] cotrailSystems;
        /// <summary>
        /// Screen-space systems. resize gives them an identity view and a pixel-sized orthographic
        /// projection, and setCamera leaves them alone.
        /// </summary>
        public static ParticleSystem[] guiSystemsExterior;

        public static void init()
        {
            // Every constructor reads SCREEN_MANAGER.Content and SCREEN_MANAGER.Device, so both
            // need to be ready before init runs.
            systems = new ParticleSystem[35];
            systems[0] = new RailgunP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[1] = new RailgunE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[2] = new RepairP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[3] = new FlakE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[4] = new RailgunS(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[5] = new ExplosionI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[6] = new ExplosionO(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[7] = new SmokeP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[8] = new FireI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[9] = new AntimatterP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[10] = new ShockwaveS(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[11] = new GravitonP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[12] = new ClusterE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[13] = new BloodE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[14] = new EnergySmokeP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[15] = new SparksI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[16] = new LightParticlesI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[17] = new MuzzleFlashI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[18] = new ChargeE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[19] = new ShieldImpactI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[20] = new ExpLightParticlesI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[21] = new CrystalLightParticlesI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[22] = new ShockwaveI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[23] = new HellboreP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[24] = new EnergyFireP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[25] = new PhotonB(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[26] = new BeamWaveE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[27] = new SparksBI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[28] = new SparkDirBeam(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[29] = new DynamicEnergySmokeP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[30] = new VortexP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[31] = new HitB(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[32] = new FireExtiI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[33] = new QuarkSmokeP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            systems[34] = new QuarkSmokeI(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            guiSystemsExterior = new ParticleSystem[1];
            guiSystemsExterior[0] = new DisplayG(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            shockSystems = new ShockwaveSystemAdv[1];
            shockSystems[0] = new ShockwaveAdv(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            tSystems = new TrailSystem[18];
            tSystems[0] = new TrailS(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[1] = new TrailMassS(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[2] = new TrailCryo(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[3] = new TrailLance(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[4] = new TrailHellbore(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[5] = new TrailBeam(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[6] = new TrailPulse(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[7] = new TrailPulseTurret(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[8] = new TrailSpinalLance(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[9] = new TrailSpinalLanceInner(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[10] = new TrailSpinalDistort(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[11] = new TrailChargerRail(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[12] = new TrailGravWeb(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[13] = new TrailAMP(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[14] = new TrailTractorBeam(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[15] = new TrailWDM(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[16] = new TrailQuarkArtilleryOuter(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tSystems[17] = new TrailQuarkArtilleryInner(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            tracSystems = new TracerSystem[2];
            tracSystems[0] = new TracerShell(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            tracSystems[1] = new TracerRail(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            ligSystems = new LightningSystemAdv[2];
            ligSystems[0] = new LightningE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            ligSystems[1] = new LightningPropE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            cotrailSystems = new CotrailSystem[3];
            cotrailSystems[0] = new CotrailE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            cotrailSystems[1] = new CotrailChaosE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);
            cotrailSystems[2] = new CotrailShortE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            // Each of systems[0] through systems[34] is placed in at least one of the four sets,
            // which is the only way drawSet reaches it. Indices 0, 1, 3, 5, 6, 13, 29 and 30
            // appear in two sets.
            sets = new ParticleSystem[4][];
            sets[0] = new ParticleSystem[7]; //inside - lesset particles, more trail effects
            sets[0][0] = systems[0];
            sets[0][1] = systems[1];
            sets[0][2] = systems[3];
            sets[0][3] = systems[5];
            sets[0][4] = systems[6];
            sets[0][5] = systems[29];
            sets[0][6] = systems[30];
            sets[1] = new ParticleSystem[22]; //outside - not so many trail effects, more particle effects
            sets[1][0] = systems[0];
            sets[1][1] = systems[1];
            sets[1][2] = systems[3];
            sets[1][3] = systems[4];
            sets[1][4] = systems[7];
            sets[1][5] = systems[6];
            sets[1][6] = systems[9];
            sets[1][7] = systems[10];
            sets[1][8] = systems[11];
            sets[1][9] = systems[12];
            sets[1][10] = systems[13];
            sets[1][11] = systems[14];
            sets[1][12] = systems[18];
            sets[1][13] = systems[23];
            sets[1][14] = systems[24];
            sets[1][15] = systems[25];
            sets[1][16] = systems[26];
            sets[1][17] = systems[28];
            sets[1][18] = systems[29];
            sets[1][19] = systems[30];
            sets[1][20] = systems[31];
            sets[1][21] = systems[33];
            sets[2] = new ParticleSystem[11]; //crew particles
            sets[2][0] = systems[2];
            sets[2][1] = systems[5];
            sets[2][2] = systems[8];
            sets[2][3] = systems[13];
            sets[2][4] = systems[15];
            sets[2][5] = systems[17];
            sets[2][6] = systems[19];
            sets[2][7] = systems[22];
            sets[2][8] = systems[27];
            sets[2][9] = systems[32];
            sets[2][10] = systems[34];
            sets[3] = new ParticleSystem[3];
            sets[3][0] = systems[16]; //lights
            sets[3][1] = systems[20];
            sets[3][2] = systems[21];

            oligSystems = new ParticleSystem[0];

            sigSystems = new ParticleSystem[1];
            sigSystems[0] = new HeatSigS(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            systems3D = new ParticleSystem[1];
            systems3D[0] = new ContainerE(SCREEN_MANAGER.Content, SCREEN_MANAGER.Device);

            // resize has to come last because it loops over every array above; any array still
            // null at that point would throw in its foreach.
            resize();
        }

        /// <summary>
        /// Advances every system once per call by the elapsed time. The sets arrays are not looped
        /// here because their members are the same objects as in systems, so updating them as well
        /// would advance those systems twice.
        /// </summary>
        public static void update(float elapsed)
        {
            foreach (ParticleSystem it in systems)
            {
                it.update(elapsed);
            }

            foreach (ParticleSystem it in systems3D)
            {
                it.update(elapsed);
            }

            foreach (ShockwaveSystemAdv it in shockSystems)
            {
                it.update(elapsed);
            }

            foreach (TrailSystem it in tSystems)
            {
                it.update(elapsed);
            }

            foreach (ParticleSystem it in sigSystems)
            {
                it.update(elapsed);
            }

            foreach (TracerSystem it in tracSystems)
            {
                it.update(elapsed);
            }

            foreach (LightningSystemAdv it in ligSystems)
            {
                it.update(elapsed);
            }

            foreach (CotrailSystem it in cotrailSystems)
            {
                it.update(elapsed);
            }

            foreach (ParticleSystem it in oligSystems)
            {
                it.update(elapsed);
            }

            foreach (ParticleSystem it in guiSystemsExterior)
            {
                it.update(elapsed);
            }
        }

        /// <summary>
        /// Pushes the world view matrix to every 3D collection. sigSystems and guiSystemsExterior
        /// are skipped because setSigCamera and resize give them their own views.
        /// </summary>
        public static void setCamera(Matrix view)
        {
            foreach (ParticleSystem it in systems)
            {
                it.setCamera(view);
            }

            foreach (ParticleSystem it in systems3D)
            {
                it.setCamera(view);
            }

            foreach (TrailSystem it in tSystems)
            {
                it.setCamera(view);
            }

            foreach (TracerSystem it in tracSystems)
            {
                it.setCamera(view);
            }

            foreach (ShockwaveSystemAdv it in shockSystems)
            {
                it.setCamera(view);
            }

            foreach (LightningSystemAdv it in ligSystems)
            {
                it.setCamera(view);
            }

            foreach (CotrailSystem it in cotrailSystems)
            {
                it.setCamera(view);
            }

            foreach (ParticleSystem it in oligSystems)
            {
                it.setCamera(view);
            }
        }

        /// <summary>
        /// Rebuilds both projections from the current viewport and hands them out, so it needs
        /// calling again when the viewport size changes. Example: a 1920x1080 viewport gives an
        /// aspect ratio of 1920 / 1080 ≈ 1.78, used with a 45-degree vertical field of view and
        /// near and far planes at 1 and 40000.
        /// </summary>
        public static void resize()
        {
            float aspectRatio = (float)SCREEN_MANAGER.Device.Viewport.Width / (float)SCREEN_MANAGER.Device.Viewport.Height;
            Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 40000);

            foreach (ParticleSystem it in systems)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (ParticleSystem it in systems3D)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (TrailSystem it in tSystems)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (TracerSystem it in tracSystems)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (LightningSystemAdv it in ligSystems)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (CotrailSystem it in cotrailSystems)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (ShockwaveSystemAdv it in shockSystems)
            {
                it.setProjection(projectionMatrix);
            }

            foreach (ParticleSystem it in oligSystems)
            {
                it.setProjection(projectionMatrix);
            }

            // Off-center box from 0 to width and 0 to height, with bottom 0 and top height. A GUI
            // particle at (0, 0) therefore lands at the bottom-left corner, y grows upward, and
            // depth is limited to -1..1.
            Matrix baseProjectionMatrix = Matrix.CreateOrthographicOffCenter(0, (float)SCREEN_MANAGER.Device.Viewport.Width, 0, (float)SCREEN_MANAGER.Device.Viewport.Height, -1, 1);
            Matrix viewMatrix = Matrix.Identity;
            foreach (ParticleSystem it in guiSystemsExterior)
            {
                it.setCamera(viewMatrix);
                it.setProjection(baseProjectionMatrix);
            }
        }

        /// <summary>
        /// The only source of view and projection for the heat-signature systems, so it has to run
        /// before drawSig for them to have a camera.
        /// </summary>
        public static void setSigCamera(Matrix view, Matrix projection)
        {
            foreach (ParticleSystem it in sigSystems)
            {
                it.setCamera(view);
                it.setProjection(projection);
            }
        }

        public static void draw3DParticles()
        {
            foreach (ParticleSystem it in systems3D)
            {
                it.draw();
            }
        }

        public static void drawSig()
        {
            foreach (ParticleSystem it in sigSystems)
            {
                it.draw();
            }
        }

        public static void drawOutdoorLights()
        {
            foreach (ParticleSystem it in oligSystems)
            {
                it.draw();
            }
        }

        public static void drawGuiSet()
        {
            foreach (ParticleSystem it in guiSystemsExterior)
            {
                it.draw();
            }
        }

        /// <summary>
        /// Draws extra system kinds around a particle set, by index. 0 draws lightning underneath
        /// set 0; 1 draws trails, cotrails and shockwaves, then set 1, then lightning; 2 draws
        /// tracers then set 2; 3 draws only the lights set. Any index outside 0..3 skips every
        /// branch and then throws IndexOutOfRangeException at sets[setToDraw].
        /// </summary>
        public static void drawSet(int setToDraw) //0 inside, 1 outside
        {
            if (setToDraw == 0)
            {
                foreach (LightningSystemAdv it in ligSystems)
                {
                    it.draw();
                }
            }

            if (setToDraw == 1)
            {
                foreach (TrailSystem it in tSystems)
                {
                    it.draw();
                }

                foreach (CotrailSystem it in cotrailSystems)
                {
                    it.draw();
                }

                foreach (ShockwaveSystemAdv it in shockSystems)
                {
                    it.draw();
                }
            }

            if (setToDraw == 2)
            {
                foreach (TracerSystem it in tracSystems)
                {
                    it.draw();
                }
            }

            // Particles inside a set are drawn in the array order fixed in init.
            foreach (ParticleSystem it in sets[setToDraw])
            {
                it.draw();
            }

            // For set 1 lightning comes after the particles so it ends up over them, the reverse
            // of set 0 where it goes first.
            if (setToDraw == 1)
            {
                foreach (LightningSystemAdv it in ligSystems)
                {
                    it.draw();
                }
            }
        }
    }
}
