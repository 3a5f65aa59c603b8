/*
 * Holds a dock partner as a 64-bit value plus one tile value for each side.
 */
using Microsoft.Xna.Framework;
using System;

namespace CoOpSpRpG
{
  public struct DockStatus
  {
    public UInt64 partner;
    public uint myTile, theirTile;
  }
}
