/*
 * Module that stores a spawn offset; its animate override is empty, so nothing happens per frame.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public class CloningVat : Module
    {
        public Vector2 spawnOffset;
        public CloningVat(ModTile[] list)
            : base(list)
        {
            type = ModuleType.cloning_vat;
        }
        public CloningVat()
        {
            type = ModuleType.cloning_vat;
        }

        public override void animate(float elapsed)
        {

        }
    }
}
