/*
 * Creates a named shared-memory mapping through kernel32 calls and maps a view of it, which the
 * fetcher tests then fill through typed pointers. The page is zeroed when created, so every test
 * starts from an all-zero struct. Dispose unmaps the view before closing the mapping handle.
 */
using System;
using System.Runtime.InteropServices;

namespace DashPanel.Tests
{
    // A named page in the kernel32 stand-in's shared memory, as a game creates it.
    public sealed unsafe class SharedPage : IDisposable
    {
        [DllImport("kernel32.dll")]
        static extern void* CreateFileMappingA(IntPtr file, void* attributes, uint protect, uint sizeHigh, uint sizeLow, string name);
        [DllImport("kernel32.dll")]
        static extern byte* MapViewOfFile(void* mapping, uint access, uint offsetHigh, uint offsetLow, uint size);
        [DllImport("kernel32.dll")]
        static extern int UnmapViewOfFile(void* address);
        [DllImport("kernel32.dll")]
        static extern int CloseHandle(void* handle);

        readonly void* m_Mapping;
        public readonly byte* Buffer;
        public readonly int Size;

        public SharedPage(string name, int size)
        {
            Size = size;
            // A file handle of −1 asks for a mapping with no file behind it, sized through the low
            // word only.
            m_Mapping = CreateFileMappingA(new IntPtr(-1), null, 0x04, 0, (uint)size, name);
            Buffer = MapViewOfFile(m_Mapping, 0xF001F, 0, 0, (uint)size);
            if (Buffer == null)
                throw new InvalidOperationException("no shared page " + name);
            for (int i = 0; i < size; i++)
                Buffer[i] = 0;
        }

        /// <summary>
        /// Returns the same buffer as a T pointer, so writes go straight into the shared page.
        /// </summary>
        public T* As<T>() where T : unmanaged
        {
            return (T*)Buffer;
        }

        public void Dispose()
        {
            UnmapViewOfFile(Buffer);
            CloseHandle(m_Mapping);
        }
    }
}
