using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace WaywardExtensions
{
    /// <summary>
    /// The type of backdrop layer 0 we are rendering in a specific sector.
    /// </summary>
    public enum BiomeType : uint
    {
        /// <summary>
        /// Zero is the default of any uninitialized BiomeType field, so an unset biome reads as
        /// unknown.
        /// </summary>
        unknown = 0,
        domum_nebula = 1,
        outer_nebula = 2,
        grey_nebula = 3,
        wolf_nebula = 4,
        infested_nebula = 5,
        have_nebula = 6,
    }

    /// <summary>
    /// Stuff that intercepts the drawing of the terrain.
    /// </summary>
    public enum TechniqueType : uint
    {
        /// <summary>
        /// Values are explicit, so changing one alters the meaning of any stored or cast number.
        /// Add new techniques after tiled_masked_overlayed.
        /// </summary>
        draw_centered = 0x0,
        draw_scaled_to_fit = 0x1,
        tiled = 0x2,
        tiled_masked = 0x3,
        tiled_masked_overlayed = 0x4
    }

    /// <summary>
    /// Grouping struct, holds all map icons for a dynamically generated sector.
    /// </summary>
    public struct MapIcon
    {
        public Rectangle region;
        /// <summary>
        /// Held as a string rather than a TechniqueType, so nothing checks it against that enum at
        /// compile time.
        /// </summary>
        public string techniqueName;
        public Vector3 position;
        public float rotation;
    }

    /// <summary>
    /// Grouping struct, holds all terrain data for a dynamically generated sector.
    /// </summary>
    public struct TerrainChunk
    {
        public Rectangle bBox;
        /// <summary>
        /// An unset chunk also reads zero here, so it cannot be told apart from a chunk that really
        /// starts at the first index.
        /// </summary>
        public int startIndex;
    }

    /// <summary>
    /// Interface target for generation of dynamic backdrops, is set to a backdrop's background color.
    /// </summary>
    public interface TerrainGenerator
    {
        /// <summary>
        /// Generates terrain data.
        /// </summary>
        /// <param name="generationFlags">Generation flags, if any.</param>
        /// <param name="noiseSample">Noise map sample.</param>
        /// <param name="gridX">Grid X for position.</param>
        /// <param name="gridY">Grid Y for position.</param>
        /// <returns>Sector Terrain List (leave blank to not do anything, and don't load any presets).</returns>
        SectorTerrainList generate(byte generationFlags, float noiseSample, int gridX, int gridY);
    }
}
