/*
 * A powered module that hosts a SystemSpell. animate forwards each tick to the spell's
 * interiorUpdate, and breaking notifies the spell before the base handling; both steps are skipped
 * when no spell is set. readData and getData are overridable hooks that by default do nothing and
 * return null.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CoOpSpRpG
{
    public class TacticalSystem : PowerUser
    {
        public UInt32 spellID;

        public SystemSpell spell;

        public TacticalSystem(ModTile[] list) : base(list)
        {
        }

        public TacticalSystem()
        {
        }

        public override void animate(float elapsed)
        {
            if (this.spell != null)
                this.spell.interiorUpdate(elapsed, this);
        }

        public override void whenBroken(bool shardRemoval)
        {
            if (this.spell != null)
                this.spell.moduleBroken();

            base.whenBroken(shardRemoval);
        }

        public virtual void readData(SystemData data)
        {
        }

        public virtual SystemData getData()
        {
            return null;
        }
    }
}
