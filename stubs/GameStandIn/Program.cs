// Stand-in for the racing games: `GameStandIn.exe <game> <frames-file>` publishes each frame of the file for half a
// second (or its hold= seconds), then holds the last one, through the game's own channel: the kernel32 stand-in's shared
// memory (laid out by DataReaders' page structs) or UDP packets to 127.0.0.1. Fields a frame does not name keep their
// last value; AC's fields are prefixed with their page (physics., graphics., static.), pCARS' mParticipantInfo.<field>
// is participant 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DataReaders;

static class Program
{
    [DllImport("kernel32.dll")]
    static extern IntPtr CreateFileMappingA(IntPtr file, IntPtr attributes, uint protect, uint sizeHigh, uint sizeLow, string name);
    [DllImport("kernel32.dll")]
    static extern IntPtr MapViewOfFile(IntPtr mapping, uint access, uint offsetHigh, uint offsetLow, uint size);
    [DllImport("kernel32.dll")]
    static extern IntPtr CreateEventA(IntPtr attributes, int manualReset, int initialState, string name);
    [DllImport("kernel32.dll")]
    static extern int SetEvent(IntPtr handle);

    // The iRacing variables the fetcher looks up, as one var buffer (written through Set).
#pragma warning disable CS0649
    struct IRacingVars
    {
        public float RPM;
        public float Speed;
        public int Gear;
        public float FuelLevel;
        public float LapCurrentLapTime;
    }
#pragma warning restore CS0649

    class Page
    {
        public string Prefix = "";
        public Type Struct;
        public IntPtr Buffer;
        public Action Send = () => {};
    }

    static void Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: GameStandIn.exe <game> <frames-file>");
            return;
        }
        Page[] pages = Pages(args[0]);
        KeyValuePair<string, string>[][] frames = Regex.Split(File.ReadAllText(args[1]).Trim(), @"\r?\n\s*\r?\n")
            .Select(frame => frame.Split('\n').Select(line => line.Trim()).Where(line => line.Contains("=") && !line.StartsWith("#"))
                .Select(line => new KeyValuePair<string, string>(line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim())).ToArray())
            .ToArray();

        int shown = 0;
        // Every field and page is rewritten and sent about every 100 ms, which is slower than the
        // games, for example iRacing's 60 Hz.
        for (DateTime since = DateTime.Now; ; Thread.Sleep(100))
        {
            double hold = frames[shown].Where(field => field.Key == "hold").Select(field => double.Parse(field.Value, CultureInfo.InvariantCulture)).DefaultIfEmpty(0.5).First();
            if (shown < frames.Length - 1 && (DateTime.Now - since).TotalSeconds >= hold)
            {
                shown++;
                since = DateTime.Now;
            }
            foreach (KeyValuePair<string, string> field in frames[shown].Where(field => field.Key != "hold"))
            {
                Page page = pages.First(p => field.Key.StartsWith(p.Prefix));
                Set(page.Buffer, page.Struct, field.Key.Substring(page.Prefix.Length), field.Value);
            }
            foreach (Page page in pages)
                page.Send();
        }
    }

    static Page[] Pages(string game)
    {
        switch (game)
        {
            case "ac":
                return new[] { Shared(typeof(SPageFilePhysics), "Local\\acpmf_physics", "physics."), Shared(typeof(SPageFileGraphic), "Local\\acpmf_graphics", "graphics."),
                    Shared(typeof(SPageFileStatic), "Local\\acpmf_static", "static.") };
            case "iracing":
                return new[] { IRacing() };
            case "gtr2":
                return new[] { Shared(typeof(SimBinData), "$gtr2$") };
            case "gtl":
                return new[] { Shared(typeof(SimBinData), "$gtl$") };
            case "race07":
                return new[] { Shared(typeof(SimBinData), "$race07$") };
            case "r3e":
                return new[] { Shared(typeof(R3EData), "$R3E") };
            case "pcars":
                Page pcars = Shared(typeof(pCARS_SharedMemory), "$pcars$");
                IntPtr viewed = pcars.Buffer + (int)Marshal.OffsetOf(typeof(pCARS_SharedMemory), "mParticipantInfo");
                return new[] { new Page { Prefix = "mParticipantInfo.", Struct = typeof(pCARS_ParticipantInfo), Buffer = viewed }, pcars };
            case "rf1": case "rf2": case "gsce": case "ams":
                return new[] { Shared(typeof(RF2Data), "$DashPanel_rFactor$") };
            case "lfs": case "beamng":
                return new[] { Udp(typeof(OutGaugePack), LFSDataFetcher.Port, 92) };
            case "dirt": case "f1": case "grid2":
                return new[] { Udp(typeof(CMastersPacket), CMastersDataFetcher.Port, Marshal.SizeOf(typeof(CMastersPacket))) };
        }
        throw new ArgumentException("unknown game " + game);
    }

    static IntPtr Zeroed(IntPtr buffer, int size)
    {
        Marshal.Copy(new byte[size], 0, buffer, size);
        return buffer;
    }

    static IntPtr Map(string name, int size)
    {
        return Zeroed(MapViewOfFile(CreateFileMappingA(new IntPtr(-1), IntPtr.Zero, 0x04, 0, (uint)size, name), 0xF001F, 0, 0, (uint)size), size);
    }

    static Page Shared(Type page, string name, string prefix = "")
    {
        return new Page { Prefix = prefix, Struct = page, Buffer = Map(name, Marshal.SizeOf(page)) };
    }

    static Page Udp(Type packet, int port, int size)
    {
        var udp = new UdpClient();
        byte[] bytes = new byte[size];
        IntPtr buffer = Zeroed(Marshal.AllocHGlobal(size), size);
        return new Page { Struct = packet, Buffer = buffer, Send = () => { Marshal.Copy(buffer, bytes, 0, size); udp.Send(bytes, size, "127.0.0.1", port); } };
    }

    // The irsdk header (112 bytes), one var header (144 bytes) per variable, then three var buffers in turn.
    static Page IRacing()
    {
        FieldInfo[] vars = typeof(IRacingVars).GetFields();
        int bufLen = Marshal.SizeOf(typeof(IRacingVars)), buffers = 112 + vars.Length * 144, tick = 0;
        IntPtr map = Map("Local\\IRSDKMemMapFileName", buffers + 3 * bufLen);
        IntPtr dataValid = CreateEventA(IntPtr.Zero, 0, 0, "Local\\IRSDKDataValidEvent");
        // The header states a tick rate of 60 but gives a session info length and offset of 0, so
        // no session info string is published, unlike iRacing, which publishes its session info
        // YAML.
        Marshal.Copy(new[] { 2, 1, 60, 0, 0, 0, vars.Length, 112, 3, bufLen }, 0, map, 10);
        for (int i = 0; i < vars.Length; i++)
        {
            IntPtr header = map + 112 + i * 144;
            Marshal.Copy(new[] { vars[i].FieldType == typeof(int) ? 2 : 4, (int)Marshal.OffsetOf(typeof(IRacingVars), vars[i].Name), 1 }, 0, header, 3);
            byte[] name = Encoding.ASCII.GetBytes(vars[i].Name);
            Marshal.Copy(name, 0, header + 16, name.Length);
        }
        for (int i = 0; i < 3; i++)
            Marshal.WriteInt32(map, 52 + i * 16, buffers + i * bufLen);

        var page = new Page { Struct = typeof(IRacingVars), Buffer = Zeroed(Marshal.AllocHGlobal(bufLen), bufLen) };
        byte[] data = new byte[bufLen];
        page.Send = () =>
        {
            int slot = tick % 3;
            Marshal.Copy(page.Buffer, data, 0, bufLen);
            Marshal.Copy(data, 0, map + buffers + slot * bufLen, bufLen);
            Marshal.WriteInt32(map, 48 + slot * 16, ++tick);
            SetEvent(dataValid);
        };
        return page;
    }

    // Writes one field (a path through nested structs): a number, a comma list for a fixed array, a string for a text array.
    static void Set(IntPtr buffer, Type type, string path, string value)
    {
        FieldInfo field = null;
        foreach (string name in path.Split('.'))
        {
            field = type.GetField(name);
            if (field == null)
                throw new ArgumentException("no field " + path + " in " + type.Name);
            buffer += (int)Marshal.OffsetOf(type, name);
            type = field.FieldType;
        }
        FixedBufferAttribute fixedBuffer = field.GetCustomAttribute<FixedBufferAttribute>();
        Type element = fixedBuffer != null ? fixedBuffer.ElementType : type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        Array one = Array.CreateInstance(element, 1);
        int size = Buffer.ByteLength(one);
        string[] items = value.Split(',');

        if (fixedBuffer != null && (element == typeof(char) || size == 1 && !items.All(item => double.TryParse(item, out double number))))
        {
            byte[] text = new byte[fixedBuffer.Length * size];
            byte[] encoded = (size == 2 ? Encoding.Unicode : Encoding.ASCII).GetBytes(value);
            Array.Copy(encoded, text, Math.Min(encoded.Length, text.Length - size));
            Marshal.Copy(text, 0, buffer, text.Length);
            return;
        }
        byte[] bytes = new byte[size];
        for (int i = 0; i < items.Length; i++)
        {
            one.SetValue(Convert.ChangeType(items[i].Trim(), element, CultureInfo.InvariantCulture), 0);
            Buffer.BlockCopy(one, 0, bytes, 0, size);
            Marshal.Copy(bytes, 0, buffer + i * size, size);
        }
    }
}
