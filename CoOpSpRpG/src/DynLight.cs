/*
 * Packs a light's color as a Vector3, its intensity and attenuation from a Vector2's X and Y, and
 * a 3D position.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
	public struct DynLight
	{
		public Vector3 color;
		public float attenuation;
		public float intensity;
		public Vector3 position;

		public DynLight(Color c, Vector2 a, Vector2 pos, float z)
		{
			color = c.ToVector3 ();
			attenuation = a.Y;
			intensity = a.X;
			position = new Vector3 (pos.X, pos.Y, z);
		}
		public DynLight(Color c, Vector2 a, Vector3 pos)
		{
			color = c.ToVector3 ();
			attenuation = a.Y;
			intensity = a.X;
			position = pos;
		}
	}
}
