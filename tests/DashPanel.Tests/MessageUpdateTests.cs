/*
 * Round-trips UpdateData through MessageUpdate.Write and Read on Lidgren messages. Received wraps
 * the written bytes in an incoming message and consumes the leading int, which must be 1, so Read
 * starts at the update fields.
 */
using Lidgren.Network;
using Shared;
using Xunit;

namespace DashPanel.Tests
{
    public class MessageUpdateTests
    {
        static NetIncomingMessage Received(NetOutgoingMessage message)
        {
            var incoming = new NetIncomingMessage(message.ToArray());
            Assert.Equal(1, incoming.ReadInt32());
            return incoming;
        }

        [Fact]
        public void WriteThenReadGivesBackTheUpdateWithDriverArrays()
        {
            // The _Size fields are byte counts, 4 per element: 2 floats give 8, 1 float gives 4, 3
            // ints give 12.
            var sent = new UpdateData { CarModel = "ks_bmw", Rpm = 7200, Gear = 3, Fuel = 41.5f, Flag = FlagType.Blue, LitresLastLap = 2.5f,
                Driver_Deltas = new[] { 1.5f, -2f }, Driver_Deltas_Size = 8,
                Driver_DistanceIntoLap = new[] { 0.25f }, Driver_DistanceIntoLap_Size = 4,
                Driver_CompletedLaps = new[] { 3, 4, 5 }, Driver_CompletedLaps_Size = 12 };
            var message = new NetOutgoingMessage();
            MessageUpdate.Write(ref message, ref sent);

            var incoming = Received(message);
            var read = new UpdateData();
            MessageUpdate.Read(ref incoming, ref read, true);

            Assert.Equal("ks_bmw", read.CarModel);
            Assert.Equal(7200, read.Rpm);
            Assert.Equal(3, read.Gear);
            Assert.Equal(41.5f, read.Fuel);
            Assert.Equal(FlagType.Blue, read.Flag);
            Assert.Equal(2.5f, read.LitresLastLap);
            Assert.Equal(new[] { 1.5f, -2f }, read.Driver_Deltas);
            Assert.Equal(new[] { 0.25f }, read.Driver_DistanceIntoLap);
            Assert.Equal(new[] { 3, 4, 5 }, read.Driver_CompletedLaps);
            // Read consumed exactly every written bit.
            Assert.Equal(incoming.LengthBits, incoming.Position);
        }

        [Fact]
        public void ReadWithoutFullDataStopsAfterGear()
        {
            var sent = new UpdateData { Gear = 4, FuelCapacity = 55f };
            var message = new NetOutgoingMessage();
            MessageUpdate.Write(ref message, ref sent);

            var incoming = Received(message);
            var read = new UpdateData();
            // With the last argument false, Read stops after Gear and leaves the rest unread; the
            // next float is FuelCapacity, so it follows Gear in the written order.
            MessageUpdate.Read(ref incoming, ref read, false);

            Assert.Equal("", read.CarModel);
            Assert.Equal(4, read.Gear);
            Assert.Equal(0f, read.FuelCapacity);
            Assert.Equal(55f, incoming.ReadFloat());
        }

        [Fact]
        public void ArraySizeThatDoesNotFitTheMessageThrows()
        {
            var sent = new UpdateData { Driver_Deltas = new[] { 1f }, Driver_Deltas_Size = 4 };
            var message = new NetOutgoingMessage();
            MessageUpdate.Write(ref message, ref sent);
            byte[] data = message.ToArray();
            // Dropping the last 10 bytes makes Read run past the end of the buffer, which Lidgren
            // reports with NetException.
            var cut = new byte[data.Length - 10];
            System.Array.Copy(data, cut, cut.Length);

            var incoming = new NetIncomingMessage(cut);
            incoming.ReadInt32();
            var read = new UpdateData();
            Assert.Throws<NetException>(() => MessageUpdate.Read(ref incoming, ref read, true));
        }
    }
}
