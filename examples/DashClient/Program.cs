// Example dash client: `DashClient.exe <host> <port>` connects to DashPanel Server and prints the running game of each
// type-2 message and, decoded by Shared.MessageUpdate, the figures of each type-1 message on one line.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lidgren.Network;
using Shared;

static class Program
{
    /// <summary>
    /// Expects a host and then a port as arguments; with fewer than two, indexing args throws
    /// before anything connects, and a port that is not a whole number makes int.Parse throw.
    /// </summary>
    static void Main(string[] args)
    {
        var client = new NetClient(new NetPeerConfiguration("DashPanel"));
        client.Start();
        client.Connect(args[0], int.Parse(args[1]));

        // Runs until the process is killed: each pass takes every queued message, then sleeps 10
        // ms, so an idle client wakes about a hundred times a second.
        while (true)
        {
            NetIncomingMessage message;
            while ((message = client.ReadMessage()) != null)
            {
                // Status changes such as connect and disconnect, and any other message that is not
                // data, are skipped.
                if (message.MessageType != NetIncomingMessageType.Data)
                    continue;
                // Each data message starts with an int32 type tag; a tag other than 1 or 2 is
                // ignored and the rest of that message stays unread.
                int type = message.ReadInt32();
                if (type == 2)
                    Console.WriteLine("game: " + (GameType)message.ReadByte());
                else if (type == 1)
                {
                    var update = new UpdateData();
                    MessageUpdate.Read(ref message, ref update, true);
                    // Driver_Deltas may be null after Read and then prints as empty brackets;
                    // InvariantCulture keeps a dot as the decimal mark on any locale, so 12.5 with
                    // 0.000 prints as 12.500.
                    Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                        "rpm {0}/{1} gear {2} speed {3:0.0} m/s fuel {4:0.00}/{5:0.0} lap {6:0.000} last {7:0.000} best {8:0.000} pos {9}/{10} laps {11}/{12} " +
                        "delta {13:0.000} sector {14} splits {15:0.000}/{16:0.000}/{17:0.000} l/lap {18:0.00} last lap {19:0.00} l driver deltas [{20}]",
                        update.Rpm, update.MaxRPM, update.Gear, update.MetersPerSecond, update.Fuel, update.FuelCapacity,
                        update.LapTimeCurrentF, update.lapTimePrevious, update.lapTimeBest, update.Position, update.NumberOfCars,
                        update.CompletedLaps, update.TotalLaps, update.Delta, update.CurrentSector,
                        update.SplitTimePB, update.SplitTimeSessionBest, update.SplitTimeOptimal, update.LitresPerLap, update.LitresLastLap,
                        string.Join(" ", (update.Driver_Deltas ?? new float[0]).Select(d => d.ToString("0.000", CultureInfo.InvariantCulture)))));
                }
                Console.Out.Flush();
            }
            Thread.Sleep(10);
        }
    }
}
