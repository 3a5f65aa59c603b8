/*
 * Declares a callback signature that receives an XNA Color.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
    public delegate void ModulePlacedDelegate(Color color);
}
