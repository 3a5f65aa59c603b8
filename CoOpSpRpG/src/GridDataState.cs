/*
 * Lists grid data load states, with nonexist at 0 as the default.
 */
using Microsoft.Xna.Framework;

namespace CoOpSpRpG
{
  public enum GridDataState : uint
  {
    nonexist,
    loading,
    uloading,
    actors_only,
    full,
  }
}
