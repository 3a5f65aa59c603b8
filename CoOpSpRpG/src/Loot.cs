/*
 * Module tagged as loot with no behavior of its own; the array constructor claims every given tile
 * by setting its owner.
 */
using Lidgren.Network;  

namespace CoOpSpRpG
{
        public class Loot : Module
        {

           public Loot(ModTile[] list)
            {
                type = ModuleType.loot;
                tiles = list; 
                foreach(ModTile t in tiles){
                    t.owner = this; 
                }
            }
            public Loot(){
                type = ModuleType.loot;
            }
        } //class Loot : Module
} //namespace CoOpSpRpG
