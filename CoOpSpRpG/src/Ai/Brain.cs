/*
 * Builds a 256 by 256 neuron grid from a byte genome and passes signals through it. pulse scans
 * every cell and sends each neuron's output value to its listed targets. receivePulse then sets
 * each target's potential according to that target's input mode.
 */
using Microsoft.Xna.Framework;

//        an AI for FTL NG+ based on neuron pulse simulations wherein states are mapped onto a 2d array for easy comparison/mutation/crossover
namespace CoOpSpRpG.Ai {
    public class Brain {
	private Neuron[][] network;

	private const int density = 5;

	/// <summary>
	/// Reads the genome as back-to-back records: the first byte divided by 42 gives the target
	/// count (0 to 6), followed by x, y, input mode, output mode and the target bytes. For example,
	/// a first byte of 100 gives 2 targets and a 7-byte record. A record is built only if the next
	/// record starts inside the genome, and a later record at the same x and y replaces an earlier
	/// one.
	/// </summary>
	private void makeNeurons(byte[] genome) {
		network = new Neuron[256][];
		for (int a = 0; a < 256; ++a)
			network[a] = new Neuron[256];
		for (int a = 0; a < genome.Length;) {
			int b = a;
			int targetCount = genome[a] / 42;
			a += targetCount + 5;
			if (a < genome.Length) {
				Neuron neuron = new Neuron();
				int x = genome[b + 1];
				int y = genome[b + 2];
				neuron.input = genome[b + 3];
				neuron.output = genome[b + 4];
				if (targetCount > 0) {
					neuron.targets = new byte[targetCount];
					for (int c = 0; c < targetCount; ++c)
						neuron.targets[c] = genome[b + 5 + c];
				} else neuron.targets = null;
				network[x][y] = neuron;
			}
		}
	}

    public void update() {
	}

	private void pulse() {
		for (int a = 0; a < 256; ++a)
			for (int b = 0; b < 256; ++b) {
				Neuron neuron = network[b][a];
				switch (neuron.output) {
				case 1:
					sendToAll(neuron.targets, a, 1.0);
					break;
				case 2:
					sendToAll(neuron.targets, a, -1.0);
					break;
				case 3:
					sendToAll(neuron.targets, a, neuron.potential);
					break;
				case 4:
					sendToAll(neuron.targets, a, -neuron.potential);
					break;
				case 5:
					if (neuron.potential > 0.0)
						sendToAll(neuron.targets, a, 1.0);
					else if (neuron.potential < 0.0)
						sendToAll(neuron.targets, a, -1.0);
					break;
				case 6:
					if (neuron.potential > 0.0)
						sendToAll(neuron.targets, a, -1.0);
					else if (neuron.potential < 0.0)
						sendToAll(neuron.targets, a, 1.0);
					break;
				}
			}
	}

	/// <summary>
	/// Reads targets as (x, y) pairs; a trailing unpaired byte is an x that reuses the sender's own
	/// y, passed in as ySpot.
	/// </summary>
	private void sendToAll(byte[] targets, int ySpot, double amount) {
		if (targets != null) {
			for (int a = 0; a < targets.Length; a += 2) {
				int xx = targets[a];
				int yy = ySpot;
				if (a + 1 < targets.Length) yy = targets[a + 1];
				receivePulse(xx, yy, amount);
			}
		}
	}

	private void receivePulse(int x, int y, double pulse) {
		Neuron neuron = network[x][y];
		// Modes 1 and 2 ignore the pulse value, modes 3 and 4 copy or negate it, and any other
		// mode leaves potential unchanged.
		switch (neuron.input) {
		case 1:
			neuron.potential = 1.0;
			break;
		case 2:
			neuron.potential = -1.0;
			break;
		case 3:
			neuron.potential = pulse;
			break;
		case 4:
			neuron.potential = -pulse;
			break;
		}
	}
}
}
