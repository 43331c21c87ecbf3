/*
 * Starts the shared SimBin reader with this game's null-terminated ASCII map name.
 */
using Shared;

namespace DataReaders
{
  public partial class R3EDataFetcher : SimBinDataFetcher
  {
    static readonly byte[] MapName = System.Text.Encoding.ASCII.GetBytes("$R3E\0");

    unsafe public override bool Start()
    {
      fixed (byte* name = MapName)
        return Start((sbyte*)name);
    }
  }
}
