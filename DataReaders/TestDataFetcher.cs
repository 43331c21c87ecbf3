/*
 * Replays three recorded page files in place of live shared memory: each init loads a file into
 * unmanaged memory, and each Update points the base fetcher's page buffers at the current frame,
 * steps to the next frame with wrap-around, then runs the base Update.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  public unsafe class TestDataFetcher : ACDataFetcher
  {
    readonly IntPtr[] m_recordings = new IntPtr[3];
    int m_frameCount;
    int m_frame;

    protected override bool initPhysics()
    {
      return LoadRecording(0, "physics.bin", sizeof(SPageFilePhysics));
    }

    protected override bool initGraphics()
    {
      return LoadRecording(1, "graphics.bin", sizeof(SPageFileGraphic));
    }

    protected override bool initStatic()
    {
      return LoadRecording(2, "static.bin", sizeof(SPageFileStatic));
    }

    bool LoadRecording(int index, string fileName, int size)
    {
      string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
      if (!File.Exists(path))
        return false;
      byte[] recording = File.ReadAllBytes(path);
      // Integer division drops a trailing partial frame; the count is overwritten by each load, so
      // the file loaded last sets it.
      m_frameCount = recording.Length / size;
      if (m_frameCount == 0)
        return false;
      m_recordings[index] = Marshal.AllocHGlobal(recording.Length);
      Marshal.Copy(recording, 0, m_recordings[index], recording.Length);
      return true;
    }

    public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      m_physics.mapFileBuffer = (byte*)m_recordings[0] + m_frame * sizeof(SPageFilePhysics);
      m_graphics.mapFileBuffer = (byte*)m_recordings[1] + m_frame * sizeof(SPageFileGraphic);
      m_static.mapFileBuffer = (byte*)m_recordings[2] + m_frame * sizeof(SPageFileStatic);
      // With three frames, four updates read frames 0, 1, 2, 0.
      m_frame = (m_frame + 1) % m_frameCount;
      return base.Update(ref dataRef, ref workingDataRef);
    }

    public override void Dismiss()
    {
      foreach (IntPtr recording in m_recordings)
        Marshal.FreeHGlobal(recording);
    }
  }
}
