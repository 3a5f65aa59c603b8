/*
 * Economy state that writes itself to a binary stream and reads itself back from one.
 */
using System.IO;

namespace CoOpSpRpG
{
  public interface EconomyData
  {
    void writeData(BinaryWriter w);
    void readData(BinaryReader r);
  }
}
