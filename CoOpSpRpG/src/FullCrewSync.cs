/*
 * Stores crew id and health bytes and X/Y floats in four arrays, each allocated with the length
 * passed to the constructor.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class FullCrewSync
    {
        public byte[] id;
        public byte[] health;
        public float[] X;
        public float[] Y;

        public FullCrewSync(int numcrew)
        {
            id = new byte[numcrew];
            health = new byte[numcrew];
            X = new float[numcrew];
            Y = new float[numcrew];
        }
    }
}
