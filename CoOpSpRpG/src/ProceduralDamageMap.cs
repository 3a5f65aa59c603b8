/*
 * Builds a square grid of unsigned integers shaped like a two-dimensional Gaussian bump that peaks
 * at the kernel centre and falls off outward. Each constructor makes the size odd, builds a
 * normalized Gaussian kernel whose spread grows with that size, scales it by weight (some
 * overloads also cap each cell), and truncates it into map, optionally with blank padding rows.
 * While copying, the largest and smallest stored values are tracked in max and min. One
 * constructor also fills polarMap and, when rendering is on, preview textures that need the
 * graphics device.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class ProceduralDamageMap
    {
        public uint[][] map;
        public Vector2[][] polarMap;
        public int width;

        public Texture2D previewTexture;
        public Texture2D previewPolar;

        /// <summary>
        /// max starts at zero and min at 50000; makeMap only raises max and lowers min, so min
        /// stays 50000 unless some cell is smaller.
        /// </summary>
        public uint max,min = 50000;
        public uint getDamage(int x, int y)
        {
            return map[x][y];
        }

        public int gradientStart;
        public int gradientEnd;

        public ProceduralDamageMap(int radius,float weight)
        {
            int widther = radius;
            if (widther % 2 == 0)
                widther++;
            float[,] gaussKern = new float[widther, widther];
            // For radius 4 the size becomes 5 and the spread is .3 * (5 / 2 - 1) + .8 = 1.1, with
            // integer division giving 2; radius 1 keeps size 1 and gets spread .5.
            double[][] filter = createGaussKernel(widther, (.3f * (widther / 2 - 1) + .8));
            // The kernel sums to 1, so weight is about the total of all cells before truncation;
            // with weight 1 and size above 1, every stored value becomes 0.
            gaussKern = onePblurr(filter, weight);
            makeMap(gaussKern, widther);
        }

        /// <summary>
        /// Gives each cell a coordinate in the unit square: the row fraction is the radius and the
        /// column fraction the angle, and the point on the disc is halved and shifted so the disc
        /// centre sits at (0.5, 0.5). map must be filled first.
        /// </summary>
        public void GeneratePolarMap()
        {
            polarMap = CreateJaggedArray<Vector2[][]>(map.Length, map[0].Length);

            for (int i = 0; i < map.Length; i++)
            {
                for (int j = 0; j < map[0].Length; j++)
                {
                    Vector2 iP = new Vector2((float)i / (float)map.Length, (float)j / (float)map[0].Length);

                    //modified cartesian to polar

                    float r = iP.X;
                    float theta = iP.Y * (float)Math.PI * 2;

                    double polarX = r * Math.Cos(theta);
                    double polarY = r * Math.Sin(theta);

                    // On a 10-by-10 map, cell (5, 2) has r = .5 and theta = .4π, giving about
                    // (.155, .476), which becomes (.577, .738).
                    polarMap[i][j] = new Vector2((float)polarX, (float)polarY) * .5f + Vector2.One * .5f;
                }
            }
        }

        /// <summary>
        /// Stores polarMap as red and green in an opaque texture, so GeneratePolarMap must run
        /// first; width equals the array side after either makeMap.
        /// </summary>
        public void GeneratePreviewPolar()
        {
            Color[] gaussColor = new Color[map[0].Length * map.Length];

            for (int i = 0; i < map.Length; i++)
            {
                for (int j = 0; j < map[0].Length; j++)
                {
                    Vector2 iO = polarMap[i][j];
                    gaussColor[i * map.Length + j] = new Color(iO.X, iO.Y, 0, 1);
                }
            }

            previewPolar = new Texture2D(SCREEN_MANAGER.Device, width, width, false, SurfaceFormat.Color);
            previewPolar.SetData(gaussColor);
        }
        /// <summary>
        /// Grayscale view of map with values clamped at 255: 51 gives 20% gray, and anything from
        /// 255 up is white.
        /// </summary>
        public void GeneratePreviewTexture()
        {
            Color[] gaussColor = new Color[map[0].Length * map.Length];
            for (int i = 0; i < map.Length; i++)
            {
                for (int j = 0; j < map[0].Length; j++)
                {
                    uint gaussDat = map[i][j];
                    gaussDat = Math.Min(gaussDat, 255);
                    gaussColor[i * map.Length + j] = new Color((float)gaussDat / 255f, (float)gaussDat / 255f, (float)gaussDat / 255f, 1f);
                }
            }
            previewTexture = new Texture2D(SCREEN_MANAGER.Device, width, width);   
            previewTexture.SetData(gaussColor);
        }

        public ProceduralDamageMap(int radius, float weight, float max)
        {


            int widther = radius;
            if (widther % 2 == 0)
                widther++;
            float[,] gaussKern = new float[widther, widther];

            double[][] filter = createGaussKernel(widther, ((.3f * (widther / 2 - 1) + .8)));
            gaussKern = onePblurr(filter, weight, max);
            makeMap(gaussKern, widther);
        }

        /// <summary>
        /// Always fills polarMap after the grid. Previews are made only with CONFIG.rendering, and
        /// the polar one also needs CONFIG.generalDebugging; it reads polarMap, which is why it
        /// comes after GeneratePolarMap.
        /// </summary>
        public ProceduralDamageMap(int radius, float weight, bool generatePolar)
        {
            int widther = radius;
            if (widther % 2 == 0)
                widther++;
            float[,] gaussKern = new float[widther, widther];

            double[][] filter = createGaussKernel(widther, ((.3f * (widther / 2 - 1) + .8)));
            gaussKern = onePblurr(filter, weight);
            makeMap(gaussKern, widther);

            GeneratePolarMap();

            if (CONFIG.rendering)
            {
                if (CONFIG.generalDebugging)
                    GeneratePreviewPolar();

                GeneratePreviewTexture();
            }
        }
        public ProceduralDamageMap(int radius, float weight, float max, int offset)
        {
            int widther = radius;
            if (widther % 2 == 0)
                widther++;
            float[,] gaussKern = new float[widther, widther];

            double[][] filter = createGaussKernel(widther, ((.3f * (widther / 2 - 1) + .8)));
            gaussKern = onePblurr(filter, weight, max);
            makeMap(gaussKern, widther, offset);
        }
        void makeMap(float[,] gaussKern, int wide)
        {
            map = new uint[wide][];
            for (int i = 0; i < wide; i++)
            {
                map[i] = new uint[wide];
            }
            width = wide;
            {
                for (int y = 0; y < width; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The cast truncates, so 12.9 is stored as 12 and any cell below 1 as 0.
                        map[y][x] = (uint)gaussKern[y, x];
                        max = Math.Max(map[y][x], max);
                        min = Math.Min(map[y][x], min);
                    }
                }
            }
        }
        /// <summary>
        /// An odd offset is raised by one so the blank rows split evenly: wide 5 with offset 3
        /// gives a 9-by-9 array whose rows 2 to 6 and columns 0 to 4 hold the kernel, with zeros
        /// elsewhere. width is widened only after the loops have used the kernel size as their
        /// bound.
        /// </summary>
        void makeMap(float[,] gaussKern, int wide, int offset)
        {
            if (offset % 2 == 1)
            {
                offset++;
            }
            map = new uint[wide + offset][];
            for (int i = 0; i < wide + offset; i++)
            {
                map[i] = new uint[wide + offset];
            }

            width = wide;
            {
                for (int y = offset / 2; y < width + offset / 2; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        map[y][x] = (uint)gaussKern[y - offset / 2, x];
                        max = Math.Max(map[y][x], max);
                        min = Math.Min(map[y][x], min);
                    }
                }
            }
            width += offset;
        }
        /// <summary>
        /// Fills the matrix with exp(-(x² + y²) / (2·weight²)) at offsets -radius/2..radius/2 from
        /// the centre, then divides by the total so the cells sum to 1; these offsets cover every
        /// cell only for an odd radius.
        /// </summary>
        double[][] createGaussKernel(int radius, double weight)
        {
            //Create a matrix of the given radius
            double[][] matrix = CreateJaggedArray<double[][]>(radius, radius);
            double sum = 0;
            int siz = (radius / 2);

            double normalizer = (1 / (2 * Math.PI * Math.Pow(weight, 2)));
            double exponent;
            for (int y = -siz; y <= siz; y++)
            {
                for (int x = -siz; x <= siz; x++)
                {
                    exponent = (x * x + y * y) / (2 * (weight * weight));
                    matrix[y + siz][x + siz] = (normalizer) * (Math.Exp(-exponent));
                    sum += matrix[y + siz][x + siz];
                }
            }
            for (int y = 0; y < radius; y++)
            {
                for (int x = 0; x < radius; x++)
                {
                    matrix[y][x] = matrix[y][x] * (1 / sum);
                }
            }
            return matrix;
        }
        private T CreateJaggedArray<T>(params int[] lengths)
        {
            return (T)InitializeJaggedArray(typeof(T).GetElementType(), 0, lengths);
        }

        /// <summary>
        /// Creates lengths[index] slots of the given type; when that type is an array, each slot is
        /// filled by recursing one level deeper. Fewer lengths than nesting levels throws
        /// IndexOutOfRangeException.
        /// </summary>
        object InitializeJaggedArray(Type type, int index, int[] lengths)
        {
            Array array = Array.CreateInstance(type, lengths[index]);
            Type elementType = type.GetElementType();

            if (elementType != null)
            {
                for (int i = 0; i < lengths[index]; i++)
                {
                    array.SetValue(InitializeJaggedArray(elementType, index + 1, lengths), i);
                }
            }
            return array;
        }
        float[,] onePblurr(double[][] filter, float intensity)
        {
            int height = filter[0].Length;

            float[,] calcKernel = new float[height, height];
            for (int x = 0; x < height; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    calcKernel[x, y] = (float)(intensity * filter[x][y]);
                }
            }
            return calcKernel;
        }

        float[,] onePblurr(double[][] filter, float intensity, float max)
        {
            int height = filter[0].Length;

            float[,] calcKernel = new float[height, height];
            for (int x = 0; x < height; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    calcKernel[x, y] = Math.Min((float)(intensity * filter[x][y]), max);
                }
            }
            return calcKernel;
        }
    }
}
