/*
 * Keeps named icon drawing techniques, grouped by TechniqueType, together with the map icons
 * queued under each and the texture sheet they draw from. Techniques are registered first through
 * one of the add methods, which also index the name in techniqueTypes; addDrawable then uses that
 * index to find the technique an icon names and attach the icon to it. The sheet is loaded through
 * a ContentManager rooted at "Content", created on the first load call and reused afterwards.
 * Callers read icons back per type with getDrawables and prune them with removeDrawables, which
 * does nothing until the sheet is loaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace WaywardExtensions
{
    /// <summary>
    /// Both array fields start null: data is filled only by the tiled overloads, and icons only
    /// when addDrawable first accepts an icon for this technique.
    /// </summary>
    public class IconTechnique
    {
        // depending on  the type of technique the rectangle(s) represent different things. 
        public string name; 
        /// <summary>
        /// For tiled techniques, index 0 holds tiledLayer0 and index 1 tileMask, then layer1 and
        /// layer2 at indexes 2 and 3 when given, so the length (2 to 4) tells which overload built
        /// it.
        /// </summary>
        public Rectangle[] data; 
        public List<MapIcon> icons;
    }
    public class IconBatch 
    {
        public Texture2D sheet;
        public string assetName;
        /// <summary>
        /// Created lazily in load and kept for later loads; unload dereferences it, so unload needs
        /// a prior load.
        /// </summary>
        ContentManager content;  
        public bool loaded;   
        public Dictionary<TechniqueType,List<IconTechnique>> techniques = new Dictionary<TechniqueType,List<IconTechnique>>();
        /// <summary>
        /// Name-to-type index read by addDrawable; registering a name again overwrites its type, so
        /// only the list of the last registration's type is searched.
        /// </summary>
        Dictionary<string,TechniqueType> techniqueTypes =new Dictionary<string,TechniqueType>();
        public IconBatch(string fileName)
        { 
            assetName = fileName;
        }
        public void load(IServiceProvider services)
        {
            // Reusing one manager means a second load of the same asset name returns the texture
            // it already cached instead of reading it again.
            if (content == null)
            {
                content = new ContentManager(services);
                content.RootDirectory = "Content";
            } 
            sheet = content.Load<Texture2D>(assetName);
            loaded = true;
        }
        public void unload()
        {
            loaded = false;
            content.Unload();
        }
        public void addSimpleDrawTechnique(string name)
        {
            IconTechnique tech = new IconTechnique();
            tech.name = name;
            // Each add method creates the list for its type on first use and then appends;
            // duplicate names are not rejected.
            if (techniques.ContainsKey(TechniqueType.draw_centered))
            {
                techniques[TechniqueType.draw_centered].Add(tech);
            }
            else
            {
                techniques[TechniqueType.draw_centered] = new List<IconTechnique>();
                techniques[TechniqueType.draw_centered].Add(tech);
            }
            techniqueTypes[name]=TechniqueType.draw_centered;
        }
        public void addDrawFitTechnique(string name)
        {
            IconTechnique tech = new IconTechnique();
            tech.name = name;
            if (techniques.ContainsKey(TechniqueType.draw_scaled_to_fit))
            {
                techniques[TechniqueType.draw_scaled_to_fit].Add(tech);
            }
            else
            {
                techniques[TechniqueType.draw_scaled_to_fit] = new List<IconTechnique>();
                techniques[TechniqueType.draw_scaled_to_fit].Add(tech);
            }
            techniqueTypes[name] = TechniqueType.draw_scaled_to_fit;
        }
        public void addTiledTechnique(string name,Rectangle tiledLayer0,Rectangle tileMask)
        {
            IconTechnique tech = new IconTechnique();
            tech.name = name;
            tech.data = new Rectangle[2];
            tech.data[0]=tiledLayer0;
            tech.data[1]=tileMask;
            if (techniques.ContainsKey(TechniqueType.tiled_masked_overlayed))
            {
                techniques[TechniqueType.tiled_masked_overlayed].Add(tech);
            }
            else
            {
                techniques[TechniqueType.tiled_masked_overlayed] = new List<IconTechnique>();
                techniques[TechniqueType.tiled_masked_overlayed].Add(tech);
            }
            techniqueTypes[name] = TechniqueType.tiled_masked_overlayed;
        }
        public void addTiledTechnique(string name, Rectangle tiledLayer0, Rectangle tileMask,Rectangle layer1)
        {
            IconTechnique tech = new IconTechnique();
            tech.name = name;
            tech.data = new Rectangle[3];
            tech.data[0] = tiledLayer0;
            tech.data[1] = tileMask;
            tech.data[2] = layer1;
            if (techniques.ContainsKey(TechniqueType.tiled_masked_overlayed))
            {
                techniques[TechniqueType.tiled_masked_overlayed].Add(tech);
            }
            else
            {
                techniques[TechniqueType.tiled_masked_overlayed] = new List<IconTechnique>();
                techniques[TechniqueType.tiled_masked_overlayed].Add(tech);
            }
            techniqueTypes[name] = TechniqueType.tiled_masked_overlayed;
        }
        public void addTiledTechnique(string name, Rectangle tiledLayer0, Rectangle tileMask, Rectangle layer1,Rectangle layer2)
        {
            IconTechnique tech = new IconTechnique();
            tech.name = name;
            tech.data = new Rectangle[4];
            tech.data[0] = tiledLayer0;
            tech.data[1] = tileMask;
            tech.data[2] = layer1;
            tech.data[3] = layer2;
            if (techniques.ContainsKey(TechniqueType.tiled_masked_overlayed))
            {
                techniques[TechniqueType.tiled_masked_overlayed].Add(tech);
            }
            else
            {
                techniques[TechniqueType.tiled_masked_overlayed] = new List<IconTechnique>();
                techniques[TechniqueType.tiled_masked_overlayed].Add(tech);
            }
            techniqueTypes[name] = TechniqueType.tiled_masked_overlayed;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller affect the batch; null
        /// means no technique of that type was ever registered.
        /// </summary>
        public List<IconTechnique> getDrawables(TechniqueType type)
        {
            if (techniques.ContainsKey(type))
            {
                return techniques[type];
            }
            return null;
        }
        public void addDrawable(MapIcon icon)
        {
            // Throws KeyNotFoundException if the icon names a technique that was never registered.
            TechniqueType type = techniqueTypes[icon.techniqueName];
            foreach (IconTechnique tech in techniques[type])
            {
                // There is no break after a match: if a name was registered twice under the same
                // type, each matching technique is offered the icon.
                if (tech.name == icon.techniqueName)
                {
                    if (tech.icons == null)
                    {
                        tech.icons = new List<MapIcon>();
                        tech.icons.Add(icon);
                    }
                    else
                    {
                        foreach (MapIcon currIcon in tech.icons)
                        {
                            Rectangle org = currIcon.region;
                            // Rejects overlapping icons: with an existing region (0,0,10,10), a
                            // new one at (5,5,10,10) intersects and is dropped, while (10,0,10,10)
                            // only shares an edge, does not intersect, and is added.
                            if (org.Intersects(icon.region))
                            {
                                // Returning here also skips any later technique with the same
                                // name.
                                return;
                            }
                        }
                        tech.icons.Add(icon);
                    }
                }
            }
        }
        public bool removeDrawables(Rectangle r)
        {
            if (!loaded)
            {
                return false;
            }
            // The result is true only when no technique held any icons at the start; it turns
            // false as soon as one non-empty list is found, whether or not anything is then
            // removed.
            bool removed = true;
            foreach (List<IconTechnique> techList in techniques.Values)
            {
                foreach (IconTechnique tech in techList)
                {
                    if (tech.icons != null && tech.icons.Count > 0)
                    {
                        removed = false;
                        // Removes the icons whose region does not intersect r and keeps those that
                        // overlap it; for r=(0,0,100,100) an icon at (150,0,10,10) is removed
                        // while one at (90,90,20,20) stays.
                        tech.icons.RemoveAll(i => { return !r.Intersects(i.region); });
                    }
                }
            }
            return removed;
        }
    }
}
