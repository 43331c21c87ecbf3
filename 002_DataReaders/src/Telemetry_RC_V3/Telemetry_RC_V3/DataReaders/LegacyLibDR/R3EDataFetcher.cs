using Shared;

namespace DataReaders
{
  public partial class R3EDataFetcher : SimBinDataFetcher
  {
  }
}
