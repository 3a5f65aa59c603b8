/*
 * Defines the per-vertex layout for trail quads and a class that owns the four corner vertices of
 * one trail segment. Each TrailItem writes the same time, rotation, parameters and color into all
 * four vertices. In the point constructors, Corner is the only field that differs between them.
 * Update moves the leading edge (TR and BR), or both edges, and recomputes the Length shared by
 * all four vertices.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    /// <summary>
    /// Sequential layout keeps the fields at the byte offsets listed in VertexDeclaration.
    /// Reordering or resizing a field means changing both, plus SizeInBytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TrailVertex
    {
        public Vector2 Corner;
        public Vector3 Position;
        public Vector2 Time;
        public float Rotation;
        public float Length;
        public float Parameters;
        public Color color;
        public Vector3 ParametersABC;

        /// <summary>
        /// Sum of the field sizes: 8 + 12 + 8 + 4 + 4 + 4 + 4 + 12 = 56.
        /// </summary>
        public const int SizeInBytes = 56;

        /// <summary>
        /// Only Position and color use their own semantics. The other fields reach the shader as
        /// TEXCOORD0 to TEXCOORD5, so the shader input must use the same indices.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(8, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(20, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(28, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 2),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 3),
            new VertexElement(36, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 4),
            new VertexElement(40, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 5)
        );
    }



    public class TrailItem
    {
        public TrailVertex vertexTL;
        public TrailVertex vertexTR;
        public TrailVertex vertexBL;
        public TrailVertex vertexBR;
        /// <summary>
        /// Fixed start point that the two-argument Update measures Length from.
        /// </summary>
        private Vector3 originPosition;

        /// <summary>
        /// Creates a zero-length segment with all four corners at position and both Time.X and
        /// Time.Y set to time. Update changes only Time.X, so Time.Y keeps this time. BL and BR
        /// Length and every ParametersABC stay at their zero defaults.
        /// </summary>
        public TrailItem(float time, Vector3 position, float rotation, float parameters)
        {
            this.originPosition = position;
            vertexTL = new TrailVertex();
            vertexTR = new TrailVertex();
            vertexBL = new TrailVertex();
            vertexBR = new TrailVertex();

            // Corner signs mark left or right in X and top or bottom in Y: TL (-1,-1), TR (1,-1),
            // BL (-1,1), BR (1,1).
            vertexTL.Corner = new Vector2(-1, -1);
            vertexTL.Position = position;
            vertexTL.Time.X = time;
            vertexTL.Time.Y = time;
            vertexTL.Rotation = rotation;
            vertexTL.Length = 0.0f;
            vertexTL.Parameters = parameters;
            vertexTL.color = Color.White;

            vertexTR.Corner = new Vector2(1, -1);
            vertexTR.Position = position;
            vertexTR.Time.X = time;
            vertexTR.Time.Y = time;
            vertexTR.Rotation = rotation;
            vertexTR.Length = 0.0f;
            vertexTR.Parameters = parameters;
            vertexTR.color = Color.White;

            vertexBL.Corner = new Vector2(-1, 1);
            vertexBL.Position = position;
            vertexBL.Time.X = time;
            vertexBL.Time.Y = time;
            vertexBL.Rotation = rotation;
            vertexBL.Parameters = parameters;
            vertexBL.color = Color.White;

            vertexBR.Corner = new Vector2(1, 1);
            vertexBR.Position = position;
            vertexBR.Time.X = time;
            vertexBR.Time.Y = time;
            vertexBR.Rotation = rotation;
            vertexBR.Parameters = parameters;
            vertexBR.color = Color.White;
        }

        /// <summary>
        /// Same as the other point constructor, except the color comes from the caller instead of
        /// white.
        /// </summary>
        public TrailItem(float time, Vector3 position, float rotation, float parameters, Color color)
        {
            this.originPosition = position;
            vertexTL = new TrailVertex();
            vertexTR = new TrailVertex();
            vertexBL = new TrailVertex();
            vertexBR = new TrailVertex();

            vertexTL.Corner = new Vector2(-1, -1);
            vertexTL.Position = position;
            vertexTL.Time.X = time;
            vertexTL.Time.Y = time;
            vertexTL.Rotation = rotation;
            vertexTL.Length = 0.0f;
            vertexTL.Parameters = parameters;
            vertexTL.color = color;

            vertexTR.Corner = new Vector2(1, -1);
            vertexTR.Position = position;
            vertexTR.Time.X = time;
            vertexTR.Time.Y = time;
            vertexTR.Rotation = rotation;
            vertexTR.Length = 0.0f;
            vertexTR.Parameters = parameters;
            vertexTR.color = color;

            vertexBL.Corner = new Vector2(-1, 1);
            vertexBL.Position = position;
            vertexBL.Time.X = time;
            vertexBL.Time.Y = time;
            vertexBL.Rotation = rotation;
            vertexBL.Parameters = parameters;
            vertexBL.color = color;

            vertexBR.Corner = new Vector2(1, 1);
            vertexBR.Position = position;
            vertexBR.Time.X = time;
            vertexBR.Time.Y = time;
            vertexBR.Rotation = rotation;
            vertexBR.Parameters = parameters;
            vertexBR.color = color;
        }

        /// <summary>
        /// Builds a finished segment at once, with the left corners at end and the right corners at
        /// start. Length is taken from lengthCorrection as given rather than measured between the
        /// points. ParametersABC packs startWidth, endWidth and durationMulti into every corner.
        /// </summary>
        public TrailItem(float time, Vector3 start, Vector3 end, float rotation, float parameters, Color color, float startWidth, float endWidth, float durationMulti, float lengthCorrection)
        {
            float Length = lengthCorrection;
            vertexTL = new TrailVertex();
            vertexTR = new TrailVertex();
            vertexBL = new TrailVertex();
            vertexBR = new TrailVertex();

            vertexTL.Corner = new Vector2(-1, -1);
            vertexTL.Position = end;
            vertexTL.Time.X = time;
            vertexTL.Time.Y = time;
            vertexTL.Rotation = rotation;
            vertexTL.Length = Length;
            vertexTL.Parameters = parameters;
            vertexTL.color = color;
            vertexTL.ParametersABC = new Vector3(startWidth, endWidth, durationMulti);

            vertexTR.Corner = new Vector2(1, -1);
            vertexTR.Position = start;
            vertexTR.Time.X = time;
            vertexTR.Time.Y = time;
            vertexTR.Rotation = rotation;
            vertexTR.Length = Length;
            vertexTR.Parameters = parameters;
            vertexTR.color = color;
            vertexTR.ParametersABC = new Vector3(startWidth, endWidth, durationMulti);

            vertexBL.Corner = new Vector2(-1, 1);
            vertexBL.Position = end;
            vertexBL.Time.X = time;
            vertexBL.Time.Y = time;
            vertexBL.Rotation = rotation;
            vertexBL.Parameters = parameters;
            vertexBL.color = color;
            vertexBL.Length = Length;
            vertexBL.ParametersABC = new Vector3(startWidth, endWidth, durationMulti);

            vertexBR.Corner = new Vector2(1, 1);
            vertexBR.Position = start;
            vertexBR.Time.X = time;
            vertexBR.Time.Y = time;
            vertexBR.Rotation = rotation;
            vertexBR.Parameters = parameters;
            vertexBR.color = color;
            vertexBR.Length = Length;
            vertexBR.ParametersABC = new Vector3(startWidth, endWidth, durationMulti);
        }

        /// <summary>
        /// Stretches the segment from originPosition to currentPosition. Only the right corners
        /// move and only their Time.X advances. All four get the same Length; for example, origin
        /// (0,0,0) and current (3,4,0) give 5.
        /// </summary>
        public void Update(Vector3 currentPosition, float currentTime)
        {
            vertexTR.Position = currentPosition;
            vertexBR.Position = currentPosition;
            vertexTR.Time.X = currentTime;
            vertexBR.Time.X = currentTime;
            float Length = (originPosition - currentPosition).Length();
            vertexBR.Length = Length;
            vertexBL.Length = Length;
            vertexTR.Length = Length;
            vertexTL.Length = Length;
        }

        /// <summary>
        /// Moves both edges, with the left corners to currentOrigin and the right corners to
        /// currentPosition, and sets time, rotation and color on all four. originPosition,
        /// Parameters and ParametersABC are left unchanged, so the two-argument Update still
        /// measures from originPosition, not currentOrigin.
        /// </summary>
        public void Update(Vector3 currentOrigin, Vector3 currentPosition, float rotation, float currentTime, Color color)
        {
            vertexTR.Position = currentPosition;
            vertexBR.Position = currentPosition;
            vertexTL.Position = currentOrigin;
            vertexBL.Position = currentOrigin;
            vertexTR.Time.X = currentTime;
            vertexBR.Time.X = currentTime;
            vertexTL.Time.X = currentTime;
            vertexBL.Time.X = currentTime;
            vertexTR.Rotation = rotation;
            vertexBR.Rotation = rotation;
            vertexTL.Rotation = rotation;
            vertexBL.Rotation = rotation;
            vertexTR.color = color;
            vertexBR.color = color;
            vertexTL.color = color;
            vertexBL.color = color;
            float Length = (currentOrigin - currentPosition).Length();
            vertexBR.Length = Length;
            vertexBL.Length = Length;
            vertexTR.Length = Length;
            vertexTL.Length = Length;
        }
    }
}
