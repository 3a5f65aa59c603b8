/*
 * Holds a neuron's byte input and output, a double potential, and byte targets.
 */
namespace CoOpSpRpG.Ai
{
    internal struct Neuron
    {
        public byte input;
        public double potential;
        public byte output;
        public byte[] targets;
    }
}
