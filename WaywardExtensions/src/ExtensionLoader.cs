/*
 * Declares one method, load, which hands an extension twelve collections: eight dictionaries keyed
 * by Color, two keyed by string, and two plain lists.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace WaywardExtensions
{
    /// <summary>
    /// Interface for the extensions loader.
    /// </summary>
    public interface ExtensionLoader
    {
        /// <summary>
        /// Returns nothing, so whatever load does reaches the caller only through these
        /// collections; they are reference types, so changes made to them are seen by the caller.
        /// </summary>
        void load(Dictionary<Color, BackdropExt> backdrops, 
                  Dictionary<string, TextureBatch> sectorTextures, 
                  Dictionary<Color, TerrainGenerator> sectorGenerators,  
                  Dictionary<Color, LightSettings> lightSettings, 
                  Dictionary<Color, LightShaftSettings> lightShaftSettings, 
                  Dictionary<Color, string[]> audioSettings, 
                  List<Color> preloadRequired, 
                  Dictionary<Color, IconBatch> mapIcons, 
                  Dictionary<Color, string> iconTechniques,
                  List<string> mapDataIncludes,
                  Dictionary<string, POEIcon> interestIcons,
                  Dictionary<Color, BackdropInfo> backdropInfo);
    }
}
