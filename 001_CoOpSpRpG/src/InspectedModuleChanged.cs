using Microsoft.Xna.Framework.Input;
using WaywardTools = WaywardExtensions.WaywardTools;


namespace CoOpSpRpG
{
  /// <summary>
  /// Raised when the inspected module changes.
  /// </summary>
  public delegate void InspectedModuleChangedDelegate();
}
