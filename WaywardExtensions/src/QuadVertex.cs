/*
 * Defines the per-vertex layout for quads. The VertexDeclaration offsets (0, 8, 20 and 24 bytes)
 * mirror the field order and sizes, so any reordering or resizing of the fields has to be matched
 * in the declaration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WaywardExtensions
{
	public struct QuadVertex
	{
		public Vector2 TextureCoordinate;
		public Vector3 Position;
		public float Rotation;
		public Color Color;

		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(sizeof(float) * 2, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(sizeof(float) * 5, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1),
			new VertexElement(sizeof(float) * 6, VertexElementFormat.Color, VertexElementUsage.Color, 0)
		);
	}
}
