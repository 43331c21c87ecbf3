using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  public partial class rFactor2DataFetcher : DataFetcherBase
  {
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr hObject);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* MapViewOfFile(void* hFileMapping, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* OpenFileMapping(UInt32 dwDesiredAccess, bool bInheritHandle, string lpName);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe bool UnmapViewOfFile(void* lpBaseAddress);

    unsafe private void* fileHandle = null;
    unsafe private RF2Data* sharedData = null;

    int lastRecordedSector;
    int currSession;

    float[] OptimalLapSectors = { 0, 0, 0 };
    float[] BestLapSectors = { 0, 0, 0 };
    float[] LastLapSectors = { 0, 0, 0 };

    unsafe public override void Dismiss()
    {
      UnmapViewOfFile(sharedData);
      CloseHandle((IntPtr)fileHandle);

      OptimalLapSectors = null;
      BestLapSectors = null;
      LastLapSectors = null;
    }
  }
}
