using System;
using System.Runtime.InteropServices;

namespace DataReaders
{
  public abstract class SimBinDataFetcher : DataFetcherBase
  {
    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* MapViewOfFile(void* hFileMappingObject, UInt32 dwDesiredAccess,
              UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow,
              UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* CreateFileMapping(int hFile, void* lpAttributes, UInt32 flProtect,
                  UInt32 dwMaximumSizeHigh, UInt32 dwMaximumSizeLow, sbyte* lpName);


    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* UnmapViewOfFile(void* lpBaseAddress);

    [DllImport("kernel32.dll")]
    unsafe static extern bool CloseHandle(void* hObject);

    unsafe private void* hMapFile;
    unsafe private byte* mapFileBuffer;
    unsafe public bool Start(sbyte* fileName)
    {
      hMapFile = CreateFileMapping(unchecked((int)0xFFFFFFFF), null, 0x04, 0, 29292, fileName);
      if (hMapFile == (void*)0) return false;
      mapFileBuffer = (byte*)MapViewOfFile(hMapFile, 0x00000004, 0, 0, 29292);
      if (mapFileBuffer != (byte*)0)
        return true;
      return false;
    }
    int lastRecordedSector;

    unsafe public override void Dismiss()
    {
      UnmapViewOfFile(mapFileBuffer);
      CloseHandle(hMapFile);
    }
  }
}
