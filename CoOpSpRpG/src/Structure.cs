/*
 * A plain structural module: both constructors mark it as ModuleType.structure at tech level 0.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class Structure : Module
    {
        public UInt32 integrityAdded;

        public Structure(ModTile[] list) : base(list) { this.type = ModuleType.structure; this.techLevel = 0; }

        public Structure() { this.type = ModuleType.structure; this.techLevel = 0; }
    }
}
