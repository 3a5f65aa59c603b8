/*
 * Pairs a uid and position with answered, waited-time and attempt-count tracking fields.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
	public class CosmTranfer
	{
		public ushort uid;
		public Vector2 position;

		public bool answered = false;
		public float timeSpentWaiting = 0;
		public uint attempts = 0;
	}
}
