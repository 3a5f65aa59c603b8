/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
using Microsoft.Xna.Framework.Input;


namespace CoOpSpRpG
{
  public delegate void InspectedModuleChangedDelegate();
}
