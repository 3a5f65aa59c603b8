/*
 * Builds the four corner vertices of a textured quad from a centre point, a scale and a
 * precomputed sine and cosine, and writes them into four reusable QuadVertex fields for a caller
 * to read. The overloads differ only in where the quad size and texture coordinates come from: the
 * whole Texture, a source rectangle, explicit sizes, or none at all. In the last case every corner
 * gets the same position and the scale goes into the texture coordinates instead. Each call
 * overwrites the fields, so one instance holds one quad at a time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
	class QuadItem
	{
		/// <summary>
		/// Read only by the overload that sizes the quad from the whole texture, which needs it to
		/// be non-null.
		/// </summary>
		public Texture2D Texture;
		public QuadVertex vertexTL;
		public QuadVertex vertexTR;
		public QuadVertex vertexBL;
		public QuadVertex vertexBR;

		public QuadItem()
		{
			vertexTL = new QuadVertex();
			vertexTR = new QuadVertex();
			vertexBL = new QuadVertex();
			vertexBR = new QuadVertex();
		}

		public void Set(float x, float y, float z,
			float sin, float cos,
			Color color, float scale, float rotation)
		{
			// The half-extents are negated so that TL sits at the (w, h) offset before rotation.
			// The halving is integer division of the negated int, so a width of 65 gives -32
			// before scaling. Example: a 64x32 texture at scale 1 gives w = -32 and h = -16; with
			// cos 1 and sin 0 the corners land at TL (x-32, y-16), TR (x+32, y-16), BL (x-32,
			// y+16) and BR (x+32, y+16).
			float w = -Texture.Width / 2 * scale;
			float h = -Texture.Height / 2 * scale;

			//create vertices based on rotation

			vertexTL.Position = new Vector3(x + w * cos - h * sin, y + w * sin + h * cos, z);
			vertexTL.Color = color;
			vertexTL.TextureCoordinate = new Vector2(0, 0);
			// rotation is only stored on each vertex; positions are turned solely by the sin and
			// cos arguments, and the two are never compared.
			vertexTL.Rotation = rotation;

			vertexTR.Position = new Vector3(x - w * cos - h * sin, y - w * sin + h * cos, z);
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(1, 0);
			vertexTR.Rotation = rotation;

			vertexBL.Position = new Vector3(x + w * cos + h * sin, y + w * sin - h * cos, z);
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(0, 1);
			vertexBL.Rotation = rotation;

			vertexBR.Position = new Vector3(x - w * cos + h * sin, y - w * sin - h * cos, z);
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(1, 1);
			vertexBR.Rotation = rotation;
		}

		public void Set(float x, float y, float z,
			float sin, float cos,
			Color color, float scale, float rotation, Rectangle source, Vector2 textureSize)
		{
			// Uses the same corner layout as the texture overload but is sized by the source
			// rectangle; the int halving rounds the same way.
			float w = -source.Width / 2 * scale;
			float h = -source.Height / 2 * scale;

			//create vertices based on rotation

			vertexTL.Position = new Vector3(x + w * cos - h * sin, y + w * sin + h * cos, z);
			vertexTL.Color = color;
			// Texture coordinates are the source rectangle's edges divided by the full texture
			// size. Example: source (32, 0, 32, 32) in a 128x64 texture gives TL (0.25, 0) and BR
			// (0.5, 0.5).
			vertexTL.TextureCoordinate = new Vector2((float)source.X/textureSize.X, (float)source.Y / textureSize.Y);
			vertexTL.Rotation = rotation;

			vertexTR.Position = new Vector3(x - w * cos - h * sin, y - w * sin + h * cos, z);
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2((float)(source.X+source.Width) / textureSize.X, (float)source.Y / textureSize.Y);
			vertexTR.Rotation = rotation;

			vertexBL.Position = new Vector3(x + w * cos + h * sin, y + w * sin - h * cos, z);
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2((float)source.X / textureSize.X, (float)(source.Y + source.Height) / textureSize.Y);
			vertexBL.Rotation = rotation;

			vertexBR.Position = new Vector3(x - w * cos + h * sin, y - w * sin - h * cos, z);
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2((float)(source.X + source.Width) / textureSize.X, (float)(source.Y+source.Height) / textureSize.Y);
			vertexBR.Rotation = rotation;
		}

		/// <summary>
		/// fill vertices 
		/// </summary>
		public void Set(float sizeX, float sizeY, float x, float y, float z,
			float sin, float cos,
			Color color, float scale)
		{
			// The sizes are floats here, so the halving is exact: a sizeX of 65 gives w = -32.5 *
			// scale.
			float w = -sizeX / 2 * scale;
			float h = -sizeY / 2 * scale;

			//create vertices based on rotation

			vertexTL.Position = new Vector3(x + w * cos - h * sin, y + w * sin + h * cos, z);
			vertexTL.Color = color;
			// This overload never writes Rotation, so each vertex keeps the Rotation left by an
			// earlier call on this instance.
			vertexTL.TextureCoordinate = new Vector2(0, 0);

			vertexTR.Position = new Vector3(x - w * cos - h * sin, y - w * sin + h * cos, z);
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(1, 0);

			vertexBL.Position = new Vector3(x + w * cos + h * sin, y + w * sin - h * cos, z);
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(0, 1);

			vertexBR.Position = new Vector3(x - w * cos + h * sin, y - w * sin - h * cos, z);
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(1, 1);
		}

		/// <summary>
		/// Every corner gets the same position, so the vertices describe a single point; corners
		/// differ only by the sign of scale in TextureCoordinate. For example, scale 8 gives TL
		/// (-8, -8), TR (8, -8), BL (-8, 8) and BR (8, 8).
		/// </summary>
		public void Set(Vector3 position,
			Color color, float scale, float rotation)
		{
			//create vertices based on rotation

			vertexTL.Position = position;
			vertexTL.Color = color;
			vertexTL.TextureCoordinate = new Vector2(-scale, -scale);
			vertexTL.Rotation = rotation;

			vertexTR.Position = position;
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(scale, -scale);
			vertexTR.Rotation = rotation;

			vertexBL.Position = position;
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(-scale, scale);
			vertexBL.Rotation = rotation;

			vertexBR.Position = position;
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(scale, scale);
			vertexBR.Rotation = rotation;
		}

		/// <summary>
		/// Same as the overload above, but Rotation is left untouched.
		/// </summary>
		public void Set(Vector3 position,
			Color color, float scale)
		{
			//create vertices based on rotation

			vertexTL.Position = position;
			vertexTL.Color = color;
			vertexTL.TextureCoordinate = new Vector2(-scale, -scale);

			vertexTR.Position = position;
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(scale, -scale);

			vertexBL.Position = position;
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(-scale, scale);

			vertexBR.Position = position;
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(scale, scale);
		}

		public void Set(float x, float y, float z,
			float sin, float cos,
			Color color, Vector2 dimensions, float scale)
		{
			// Like the explicit-size overload, but both extents come from one Vector2; Rotation is
			// again left as it was.
			float w = -dimensions.X / 2 * scale;
			float h = -dimensions.Y / 2 * scale;

			//create vertices based on rotation

			vertexTL.Position = new Vector3(x + w * cos - h * sin, y + w * sin + h * cos, z);
			vertexTL.Color = color;
			vertexTL.TextureCoordinate = new Vector2(0, 0);

			vertexTR.Position = new Vector3(x - w * cos - h * sin, y - w * sin + h * cos, z);
			vertexTR.Color = color;
			vertexTR.TextureCoordinate = new Vector2(1, 0);

			vertexBL.Position = new Vector3(x + w * cos + h * sin, y + w * sin - h * cos, z);
			vertexBL.Color = color;
			vertexBL.TextureCoordinate = new Vector2(0, 1);

			vertexBR.Position = new Vector3(x - w * cos + h * sin, y - w * sin - h * cos, z);
			vertexBR.Color = color;
			vertexBR.TextureCoordinate = new Vector2(1, 1);
		}

	}
}
