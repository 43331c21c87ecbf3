using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  public partial class PCDataFetcher : DataFetcherBase
  {
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr hObject);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* MapViewOfFile(void* hFileMappingObject, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* OpenFileMapping(UInt32 dwDesiredAccess, bool bInheritHandle, string lpName);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* UnmapViewOfFile(void* lpBaseAddress);

    unsafe private void* fileHandle = null;
    unsafe private pCARS_SharedMemory* sharedData = null;

    int lastRecordedSector;
    int currSession;
    float runningSplit;

    float[] BestLapSectors = { 0, 0, 0, 0 };
    float[] LastLapSectors = { 0, 0, 0, 0 };

    unsafe public override void Dismiss()
    {
      BestLapSectors = null;
      LastLapSectors = null;

      UnmapViewOfFile(sharedData);
      CloseHandle((IntPtr)fileHandle);
    }
  }
}
