/*
 * Holds the numeric settings of one beam kind: width, damage, cost, range, charge, and optional
 * core and noise multipliers. Its colour is stored after conversion through ToolBox.RGBtoXYZ. Both
 * constructors convert the supplied colour the same way, and the shorter one leaves the core and
 * noise fields at 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WaywardExtensions;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace CoOpSpRpG {
    public class BeamTemplate {
        /// <summary>
        /// Always holds the RGBtoXYZ result, because every write to it here goes through that
        /// conversion.
        /// </summary>
        private Vector3 color;
        public ParticleSystem chargeSystem;
        public ParticleSystem hitSystem;
        public float width;
        public int primTexID;
        public int secTexID;
        public float realignment;
        public float range;
        public float damage;
        public float intensity;
        public float cost;
        public float spawnRate;
        public float charge;
        public float coreClamp;
        public float coreIntensity;
        public float noiseScaleMulti;
        public float noiseLengthMulti;
        public float noiseSpeedMulti;

        /// <summary>
        /// The getter returns the converted value, so assigning a colour and reading it back does
        /// not give the input.
        /// </summary>
        public Vector3 baseColor {
            get {
                return color;
            }
            set {
                color = WaywardExtensions.ToolBox.RGBtoXYZ(value);
            }
        }
        public BeamTemplate(Vector3 baseColor, float width, float realignment, float damage, 
            float cost, float range, float charge) {
            color = color = WaywardExtensions.ToolBox.RGBtoXYZ(baseColor);
            this.width = width;
            this.realignment = realignment;
            this.damage = damage;
            this.cost = cost;
            this.range = range;
            this.charge = charge;
        }

        /// <summary>
        /// Use this overload when coreClamp, coreIntensity or the noise multipliers need values
        /// other than 0.
        /// </summary>
        public BeamTemplate(Vector3 baseColor, float width, float realignment, float damage,
            float cost, float range, float charge, float coreClamp, float coreIntensity, float noiseScaleMulti, float noiseLengthMulti, float noiseSpeedMulti) {
            color = ToolBox.RGBtoXYZ(baseColor);
            this.width = width;
            this.realignment = realignment;
            this.damage = damage;
            this.cost = cost;
            this.range = range;
            this.charge = charge;
            this.coreClamp = coreClamp;
            this.coreIntensity = coreIntensity;
            this.noiseScaleMulti = noiseScaleMulti;
            this.noiseLengthMulti = noiseLengthMulti; 
            this.noiseSpeedMulti = noiseSpeedMulti;
        }
    }
}
