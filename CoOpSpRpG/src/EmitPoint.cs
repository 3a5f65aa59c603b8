using System.Collections.Concurrent;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    /// <summary>
    /// Where a beam emitter module fires from outside the ship. The module reports its stored
    /// power through energyReports; energy drawn here goes back through energyUsed.
    /// </summary>
    public class EmitPoint
    {
        public float capacity;
        public float energy;
        public int criticalPixel;
        public Vector2 offset;
        public Vector2 position;
        public ConcurrentQueue<float> energyReports = new ConcurrentQueue<float>();
        public ConcurrentQueue<float> energyUsed = new ConcurrentQueue<float>();

        /// <summary>
        /// Takes the latest report from the module as the stored energy.
        /// </summary>
        public void parseEnergy()
        {
            float report;
            while (energyReports.TryDequeue(out report))
            {
                energy = report;
            }
        }

        public void findTranslation(Ship ship)
        {
            position = Vector2.Transform(offset + ship.artCenter - ship.artOrigin, Matrix.CreateRotationZ(ship.rotationAngle)) + ship.position;
        }
    }
}
