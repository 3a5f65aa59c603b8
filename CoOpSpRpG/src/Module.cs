/*
 * Base for ship modules built from grid tiles, where each tile carries a health value up to 255 in
 * A and a linear cell index in X. damageWhole and repairWhole spread an amount across the tiles,
 * starting at a random one, and publish the per-tile changes as one pooled SpriteUpdate.
 * checkHealth compares summed tile health with functionalPercent and fires whenBroken or
 * whenRepaired when the state changes. Grid helpers convert cell indices to 16-pixel positions
 * using the cosm width. Subclasses override the empty virtual hooks for their per-frame work.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Lidgren.Network;    

namespace CoOpSpRpG
{
public class Module
{
       
  public MicroCosm cosm; 
    public int externalReq;
    public int cost; 
    /// <summary>
    /// Cell index of the module in the cosm grid; its column is location % width and its row
    /// location / width.
    /// </summary>
    public int location;
    /// <summary>
    /// Set by setTiles and checkHealth from the ratio of summed tile health to hitpointsMax.
    /// </summary>
    public bool functioning;
    public uint hitpoints;
    /// <summary>
    /// 255 per tile, accumulated in setTiles.
    /// </summary>
    public uint hitpointsMax;
    public ModuleType type;
   
   public ModTile [] tiles;


    /// <summary>
    /// indicates whether a module is Active, it should prompt some interface to join to crew or person
    /// </summary>
    public bool active;

    /// <summary>
    /// disabled indicates whether a module can be toggled by a player.  
    /// </summary>
    public bool disabled;

    public byte rotation;
    public int tileSheet;

        public string toolTip = "";
        public PixelParticleEmission[] particleEmitters;
        /// <summary>
        /// Fraction of maximum health below which checkHealth marks the module as not functioning.
        /// </summary>
        public float functionalPercent = 0.75f;
        public byte techLevel = 0;
        /// <summary>
        /// Grey goo held by the module; MissileFactory draws from it when building a missile.
        /// </summary>
        public double goo = 0;

   public uint animIndex = 0; //field tells the matrix graphics agent what type of animation to display for this module. 
   public ModuleAnimation animation; 
   public ToolTip tip;

   public Module(ModTile[]list)
   {
       tiles = list;
       for(int i = 0 ; i < tiles.Count(); i++)
       {
           tiles[i].owner = this; 
       }
        type = ModuleType.module; 
   }
   public Module()
   {
       type = ModuleType.module; 
   }

   public virtual void damageWhole(uint amt)
   {
       SpriteUpdate message = null; 
       uint leftOver = amt;

       // The search advances before testing, so the random start tile is checked last; if every
       // tile is at 0, p ends back at the start and the loop below changes nothing.
       int p = RANDOM.Next(tiles.Length); //assuming this is only ever called on an intact module
       int loop = 0;
       while (loop < tiles.Length)
       {
           p++;
           loop++;
           if(p >= tiles.Length)
           {
               p = 0;
           }
           if (tiles[p].A > 0 )
               break;
       }
       
       int maxloops = tiles.Length;
       // At most one lap, draining each tile fully before moving on: amt 300 on tiles at 200 and
       // 255 zeroes the first and takes the second to 155. Damage left over after one lap is
       // dropped.
       while (leftOver > 0 && maxloops > 0)
       {
           if (tiles[p].A > 0)
           {//that tile has not been destroyed yet
               if (message == null)
               {
                   message = SpriteUpdate.newPooled();
               }
               if (tiles[p].A >= leftOver)
               {
                   message.add(tiles[p].X, false, true,(byte)leftOver);
                   tiles[p].A -= (byte)leftOver;
                   leftOver = 0;
               }
               else
               {
                   message.add(tiles[p].X, false, true, tiles[p].A); 
                   leftOver -= tiles[p].A;
                   tiles[p].A = 0;
               }
           }
           maxloops--;
           p++;
           if (p >= tiles.Length)
           {
               p = 0;
           }
       } //while leftover ... 
       if (message != null)
       {
           // Damage is published with publishServer, while repairWhole publishes with publishCosm.
           cosm.publisher.publishServer(message); 
       }
   } //method damageWhole
   public virtual bool repairWhole(uint amt)
   {
       SpriteUpdate message = null; //single per repairWhole method call
       uint patched = 0; 
           int p = RANDOM.Next(tiles.Length);
           bool foundAttach = false;
           int loop = 0; 
           // Looks for a damaged tile that has a surviving neighbor at index 2, 4, 5 or 7; if
           // there is none, p ends one full lap later, back at its random start.
           while (!foundAttach && loop < tiles.Length)
           {//want to repair from outside in.
               p++;
               loop++;
               if (p >= tiles.Length)
               {
                   p = 0;
               }
               if (tiles[p].A < 255)
               {
                   if (tiles[p].neighbors[2] != null && tiles[p].neighbors[2].A > 0)
                   {
                       foundAttach = true;
                       break;
                   }
                   if (tiles[p].neighbors[4] != null && tiles[p].neighbors[4].A > 0)
                   {
                       foundAttach = true;
                       break;
                   }
                   if (tiles[p].neighbors[5] != null && tiles[p].neighbors[5].A > 0)
                   {
                       foundAttach = true;
                       break;
                   }
                   if (tiles[p].neighbors[7] != null && tiles[p].neighbors[7].A > 0)
                   {
                       foundAttach = true;
                       break;
                   }
               }
           }
           int maxloops = tiles.Length;
           // Fills tiles to 255 in order around one lap: amt 100 on tiles at 200 and 250 gives the
           // first 55 and the second 5, then goes on to the next tiles with 40 left.
           while (patched < amt && maxloops > 0)
           {
               uint needRepair = amt - patched;
               uint need = 255u - tiles[p].A;
               if (need > 0)
               {
                   if (message == null)
                   {
                       message = SpriteUpdate.newPooled();
                   }
                   if (need >= needRepair)
                   {
                       tiles[p].A += (byte)(needRepair);
                       message.add(tiles[p].X, false, false, (byte)needRepair);
                       patched = amt;
                   }
                   else if (need < needRepair)
                   {

                       message.add(tiles[p].X, false, false, (byte)need); 
                       tiles[p].A = 255;
                       patched += need;
                   }
               }//if need...
               maxloops--;
               p++;
               if (p >= tiles.Length)
               {
                   p = 0;
               }
           }//while patched < amount

           if (message != null)
           {
               cosm.publisher.publishCosm (message); 
           }
           // true means all of amt was applied; false means a full lap used less than amt, leaving
           // every tile at 255.
           if (patched >= amt)
           {
               return true;//returns true if damage was fully patched. 
           }
           else
           {
               return false; 
           }

        
   }
   /// <summary>
   /// marks the module as not functioning if hit points drop below functionalPercent
   /// </summary>
   /// <param name="shardRemoval"></param>
   public virtual void checkHealth(bool shardRemoval)
   {
       hitpoints = 0;
       for (int i = 0; i < tiles.Count(); i++)
       {
           hitpoints += tiles[i].A;
       }
       // Example: four tiles give hitpointsMax 1020; a sum of 700 gives 0.686, below 0.75, so the
       // module stops functioning. The hooks run only when the state changes.
       if ((float)hitpoints / (float)hitpointsMax < functionalPercent)
       {
           if (functioning == true)
           {
               functioning = false;
               whenBroken(shardRemoval); 
           }
            functioning = false;
            return;
       }
       else
       {
           if (functioning == false)
           {
               functioning = true;
               whenRepaired(); 
           }
       }
       functioning = true;
   } //method checkHealth()
   /// <summary>
   /// Recomputes hitpoints and returns the health fraction without touching functioning or the
   /// hooks.
   /// </summary>
   public float checkHealth()
   {
       hitpoints = 0;
       for (int i = 0; i < tiles.Count(); i++)
       {
           hitpoints += tiles[i].A;
       }
       return (float)hitpoints / (float)hitpointsMax;  
   }

   public virtual ModuleAnimation getAnim(int width)
   {
       if(this.animIndex != 0){
           Rectangle Bounds = getBoundingBox(width);
           // Only modules with a nonzero animIndex get an animation; the result is cached in
           // animation, which MissileMagazine.animate reads.
           ModuleAnimation retVal = ANIMBAG.getModAnim(animIndex, rotation, Bounds,this);  
           if(retVal != null){
            //set offset here for matrix rendering
            int x = location % width;
            int y = location / width;
            retVal.offset = new Vector2(x*16,y*16);
            retVal.rotation = rotation;
            this.animation = retVal; 
            return retVal;    
           }
       }
       return null;
   } 
   /// <summary>
   /// Pixel rectangle covering the location cell and every tile cell. Example: with width 10,
   /// location 12 and tiles at 12 and 23, columns run 2 to 3 and rows 1 to 2, giving (32, 16, 32,
   /// 32).
   /// </summary>
   public Rectangle getBoundingBox(int width)
   {
       int x = location % width;
       int y = location / width;
         
       int minX = x;
       int maxX = x;
       int minY = y;
       int maxY = y;
       foreach (ModTile t in tiles)
       {
           int tX = t.X % width;
           int tY = t.X / width;
           if(tX > maxX)
               maxX = tX;
           if(tX < minX)
               minX = tX;
           if(tY > maxY)
               maxY = tY;
           if(tY < minY)
               minY = tY;
       }

       return new Rectangle(minX * 16, minY * 16,16 + (maxX - minX) *16, 16 + (maxY-minY)*16);
   } 
   public Vector2 getCenter(int width){
       int x = location % width;
       int y = location / width;

    
           
       int minX = x;
       int maxX = x;
       int minY = y;
       int maxY = y;
       foreach (ModTile t in tiles)
       {
           int tX = t.X % width;
           int tY = t.X / width;
           if(tX > maxX)
               maxX = tX;
           if(tX < minX)
               minX = tX;
           if(tY > maxY)
               maxY = tY;
           if(tY < minY)
               minY = tY;
       }
         // Midpoint of the box from getBoundingBox; the example there gives (48, 32).
         return new Vector2(minX*16 + ((maxX - minX)*16 + 16)/2 , minY*16 + ((maxY-minY)*16+16)/2); 
   }
   /// <summary>
   /// Hook called by checkHealth when the module stops functioning, with shardRemoval passed
   /// through.
   /// </summary>
   public virtual void whenBroken(bool shardRemoval)
   {
   }
   public virtual void whenRepaired()
   {
   }
   public virtual void setTiles(ref ModTile[] list)
   {
        tiles = list;
       for(int i = 0 ; i < tiles.Count(); i++)
       {
           tiles[i].owner = this; 
           // Adds to the current totals instead of replacing them, so passing the same tiles again
           // would count them twice.
           hitpointsMax += 255; 
           hitpoints += tiles[i].A; 
       }
       // Uses a fixed 0.75 rather than functionalPercent; an empty list on a fresh module leaves
       // hitpointsMax at 0 and the module not functioning.
       if (hitpointsMax == 0 || (float)hitpoints / (float)hitpointsMax < (float)(0.75))
           functioning = false;
       else
           functioning = true; 
   }

   public virtual void tryAttach(Module mod)
   {
   }


   /// <summary>
    /// module specific update loop
    /// </summary>
    /// <param name="elapsed"></param>
   public virtual void update(float elapsed)
   {
   }

    /// <summary>
    /// module specific update loop
    /// </summary>
    /// <param name="elapsed"></param>
   public virtual void animate(float elapsed)
   {
   }

    public override string ToString()
    {
        // Requires at least one tile.
        return tiles[0].U.ToString(); 
    }
} //class Module

} //namespace CoOpSpRpG
