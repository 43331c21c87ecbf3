/*
 * Sends hand-built UDP packets over loopback to the LFSDataFetcher and CMastersDataFetcher ports,
 * and checks the values each fetcher's Update decodes. Both fetchers are started in the
 * constructor for each test instance and dismissed in Dispose; one UdpClient sends to either.
 * Receive waits for the frame carrying a chosen rpm, which tells each packet's frame apart from
 * any earlier one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DataReaders;
using Shared;
using Xunit;

namespace DashPanel.Tests
{
    public class UdpFetcherTests : IDisposable
    {
        readonly LFSDataFetcher m_lfs = new LFSDataFetcher();
        readonly CMastersDataFetcher m_cmasters = new CMastersDataFetcher();
        readonly UdpClient m_sender = new UdpClient();
        WorkingData m_working;

        public UdpFetcherTests()
        {
            Assert.True(m_lfs.Start());
            Assert.True(m_cmasters.Start());
        }

        public void Dispose()
        {
            m_lfs.Dismiss();
            m_cmasters.Dismiss();
            m_sender.Close();
        }

        /// <summary>
        /// Spins for up to 1000 ms until Update reports a frame whose rpm matches, so a stale frame
        /// from an earlier packet is passed over. That frame's WorkingData is kept in m_working for
        /// the asserts.
        /// </summary>
        UpdateData Receive(DataFetcherBase fetcher, int port, byte[] packet, int rpm)
        {
            m_sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
            var data = new UpdateData();
            var working = new WorkingData();
            Assert.True(SpinWait.SpinUntil(() => fetcher.Update(ref data, ref working) && data.Rpm == rpm, 1000));
            m_working = working;
            return data;
        }

        /// <summary>
        /// Writes 96 bytes in order: a uint, the four-byte car name, a ushort, the gear byte, a
        /// zero byte, seven floats with rpm second, two uints, three floats and 36 zero bytes.
        /// </summary>
        static byte[] OutGauge(byte gear, uint showLights, float rpm)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(1000u);
            writer.Write(Encoding.ASCII.GetBytes("XFG\0"));
            writer.Write((ushort)0);
            writer.Write(gear);
            writer.Write((byte)0);
            // From the asserts: 33.5 is read as speed, 91 as water temperature, 0.75 as fuel and
            // 105 as oil temperature.
            foreach (float value in new[] { 33.5f, rpm, 0.4f, 91f, 0.75f, 4f, 105f })
                writer.Write(value);
            writer.Write(0xFFFu);
            writer.Write(showLights);
            // Throttle, brake and clutch, in that order.
            foreach (float value in new[] { 0.8f, 0.1f, 0.2f })
                writer.Write(value);
            writer.Write(new byte[36]);
            return stream.ToArray();
        }

        /// <summary>
        /// Copies the raw bytes of all 66 floats (66 × 4 = 264), so each array index is one 4-byte
        /// field of the packet.
        /// </summary>
        static byte[] Codemasters(float[] values)
        {
            var packet = new byte[264];
            Buffer.BlockCopy(values, 0, packet, 0, packet.Length);
            return packet;
        }

        [Fact]
        public void OutGaugePacketGivesItsValues()
        {
            var data = Receive(m_lfs, LFSDataFetcher.Port, OutGauge(4, 0, 6500f), 6500);

            Assert.Equal("XFG", data.CarModel);
            // The gear byte is offset by one: 4 on the wire reads as gear 3.
            Assert.Equal(3, data.Gear);
            Assert.Equal(33.5f, data.MetersPerSecond);
            Assert.Equal(0.75f, data.Fuel);
            Assert.Equal(91f, data.WaterTemp);
            Assert.Equal(105f, data.OilTemp);
            Assert.Equal(0.8f, data.Throttle);
            Assert.Equal(0.1f, data.Brake);
            Assert.Equal(0.2f, data.Clutch);
        }

        [Fact]
        public void CodemastersPacketGivesItsValues()
        {
            var values = new float[66];
            // Only the fields the asserts check are set; every other index stays 0.
            values[1] = 42.5f; values[2] = 1250f; values[7] = 61.25f;
            values[29] = 0.9f; values[30] = -0.25f; values[31] = 0.3f; values[32] = 0.1f; values[33] = 5f;
            // Rpm and maximum rpm are sent in tens: 812 is expected as 8120, and 1500 at index 63
            // as 15000.
            values[36] = 7f; values[37] = 812f; values[39] = 3f; values[42] = 1f; values[45] = 20.5f; values[46] = 110f;
            values[47] = 2f; values[48] = 1f;
            // Brake temperatures arrive rears first: 400 and 410 come back as RL and RR, and 500
            // and 510 as FL and FR. Tyre pressures follow the same order, with rears at 20 and
            // fronts at 22.
            values[51] = 400f; values[52] = 410f; values[53] = 500f; values[54] = 510f;
            values[55] = 20f; values[56] = 20f; values[57] = 22f; values[58] = 22f;
            values[60] = 58f; values[61] = 5000f; values[62] = 91.75f; values[63] = 1500f;

            var data = Receive(m_cmasters, CMastersDataFetcher.Port, Codemasters(values), 8120);

            Assert.Equal(61.25f, data.MetersPerSecond);
            Assert.Equal(15000, data.MaxRPM);
            Assert.Equal(5, data.Gear);
            Assert.Equal(42.5f, data.LapTimeCurrentF);
            Assert.Equal(91.75f, data.lapTimePrevious);
            Assert.Equal(7, data.CompletedLaps);
            Assert.Equal(58, data.TotalLaps);
            Assert.Equal(3, data.Position);
            Assert.Equal(1, data.CurrentSector);
            Assert.Equal(20.5f, data.Fuel);
            Assert.Equal(110f, data.FuelCapacity);
            Assert.Equal(2, data.DRS);
            Assert.Equal(new[] { 0.9f, 0.3f, 0.1f, -0.25f }, new[] { data.Throttle, data.Brake, data.Clutch, data.Steering });
            Assert.Equal(new[] { 500f, 510f, 400f, 410f }, new[] { data.BrakeTemp_FL, data.BrakeTemp_FR, data.BrakeTemp_RL, data.BrakeTemp_RR });
            // Pressures are converted from psi to kPa, then rounded to two places: 22 × 6.894757 ≈
            // 151.68 and 20 × 6.894757 ≈ 137.90.
            Assert.Equal(new[] { 151.68, 151.68, 137.9, 137.9 }, new[] { Math.Round(data.TyrePressure_FL, 2), Math.Round(data.TyrePressure_FR, 2), Math.Round(data.TyrePressure_RL, 2), Math.Round(data.TyrePressure_RR, 2) });
            Assert.Equal(1, m_working.InPitLane);
            Assert.Equal(5000f, m_working.TrackLength);
            Assert.Equal(1250f, m_working.DistanceIntoLapMeters);
            // 1250 m into a 5000 m lap gives 0.25.
            Assert.Equal(0.25f, m_working.DistanceIntoLap);
        }

        [Fact]
        public void GearAndDashLightsAreMapped()
        {
            // Gear bytes 0, 1 and 2 read as reverse, neutral and first. Show-lights value 8 is
            // expected as the pit limiter and 2 as headlights.
            var reverse = Receive(m_lfs, LFSDataFetcher.Port, OutGauge(0, 8, 1000f), 1000);
            var neutral = Receive(m_lfs, LFSDataFetcher.Port, OutGauge(1, 2, 1100f), 1100);
            var first = Receive(m_lfs, LFSDataFetcher.Port, OutGauge(2, 0, 1200f), 1200);
            Assert.Equal(new[] { -1, 0, 1 }, new[] { reverse.Gear, neutral.Gear, first.Gear });
            Assert.Equal(new[] { true, false, false }, new[] { reverse.PitLimiterOn, neutral.PitLimiterOn, first.PitLimiterOn });
            Assert.Equal(new[] { false, true, false }, new[] { reverse.Headlights, neutral.Headlights, first.Headlights });

            var values = new float[66];
            // A gear value of 10 is expected as reverse, and 100 gives the rpm of 1000 to wait
            // for.
            values[33] = 10f; values[37] = 100f;
            Assert.Equal(-1, Receive(m_cmasters, CMastersDataFetcher.Port, Codemasters(values), 1000).Gear);
        }

        [Fact]
        public void UpdateIsFalseWithoutAPacket()
        {
            // No packet is sent in this test, so neither fetcher has a frame to report.
            var data = new UpdateData();
            var working = new WorkingData();
            Assert.False(m_lfs.Update(ref data, ref working));
            Assert.False(m_cmasters.Update(ref data, ref working));
        }
    }
}
