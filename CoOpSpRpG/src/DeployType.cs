/*
 * Lists deployable kinds, with none as 0 and therefore the default.
 */
using Lidgren.Network;
using System.IO.Compression;
using System.Windows.Forms;

namespace CoOpSpRpG
{
  public enum DeployType : uint
  {
    none,
    missiles,
    drill_bore,
    drones,
  }
}
