/*
 * Serializes an UpdateData into a Lidgren outgoing message and parses it back, so both sides must
 * walk the fields in the same order and with the same types. Write always sends a leading Int32 1,
 * then every scalar field, then three variable-length arrays, each as a byte count followed by raw
 * bytes. Read starts at CarModel, so whatever reads the incoming message must consume that leading
 * value first; with bFullData false it stops after Gear. The private helpers copy primitive arrays
 * to and from bytes with Buffer.BlockCopy and check each incoming byte count against what remains
 * in the message.
 */
using Lidgren.Network;
using System;

namespace Shared
{
    public static class MessageUpdate
    {
        /// <summary>
        /// Fields go out in wire order, which differs from the declaration order in UpdateData; any
        /// field added here must be read at the same point, with the matching read method, in Read.
        /// </summary>
        public static void Write(ref NetOutgoingMessage outMessage, ref UpdateData updateData)
        {
            // Leading Int32 value 1 precedes the payload; Read does not consume it.
            outMessage.Write(1);

            // These seven fields are the only ones Read takes when bFullData is false, so they
            // must stay first.
            outMessage.Write(updateData.CarModel);
            outMessage.Write(updateData.SessionType);
            outMessage.Write(updateData.OutLap);
            outMessage.Write(updateData.MaxRPM);
            outMessage.Write(updateData.Rpm);
            outMessage.Write(updateData.MetersPerSecond);
            outMessage.Write(updateData.Gear);

            outMessage.Write(updateData.FuelCapacity);
            outMessage.Write(updateData.NumberOfCars);
            outMessage.Write(updateData.Fuel);
            outMessage.Write(updateData.PitLimiterOn);
            outMessage.Write(updateData.Headlights);
            outMessage.Write(updateData.DRS);
            outMessage.Write(updateData.DRSNum);
            outMessage.Write(updateData.PTP);
            outMessage.Write(updateData.PTPNum);
            outMessage.Write(updateData.BrakeBias);

            outMessage.Write(updateData.LapTimeCurrentF);
            outMessage.Write(updateData.LapTimeCurrentS);
            outMessage.Write(updateData.lapTimePrevious);
            outMessage.Write(updateData.lapTimeBest);

            outMessage.Write(updateData.CurrentSector);
            outMessage.Write(updateData.SplitTimePB);
            outMessage.Write(updateData.SplitTimeSessionBest);
            outMessage.Write(updateData.SplitTimeOptimal);

            outMessage.Write(updateData.Delta);

            outMessage.Write(updateData.TotalLaps);
            outMessage.Write(updateData.CompletedLaps);
            outMessage.Write(updateData.Position);
            outMessage.Write(updateData.SessionTimeLeft);

            outMessage.Write(updateData.Throttle);
            outMessage.Write(updateData.Brake);
            outMessage.Write(updateData.Clutch);
            outMessage.Write(updateData.Steering);
            // Flag is narrowed to one byte; FlagType values 0 to 4 fit, and Read casts the byte
            // back.
            outMessage.Write((byte)updateData.Flag);

            outMessage.Write(updateData.AmbientTemperature);
            outMessage.Write(updateData.TrackTemperature);
            outMessage.Write(updateData.OilTemp);
            outMessage.Write(updateData.WaterTemp);

            outMessage.Write(updateData.TyreTemp_FL);
            outMessage.Write(updateData.TyreTemp_FR);
            outMessage.Write(updateData.TyreTemp_RL);
            outMessage.Write(updateData.TyreTemp_RR);

            outMessage.Write(updateData.BrakeTemp_FL);
            outMessage.Write(updateData.BrakeTemp_FR);
            outMessage.Write(updateData.BrakeTemp_RL);
            outMessage.Write(updateData.BrakeTemp_RR);

            outMessage.Write(updateData.TyreWear_FL);
            outMessage.Write(updateData.TyreWear_FR);
            outMessage.Write(updateData.TyreWear_RL);
            outMessage.Write(updateData.TyreWear_RR);

            outMessage.Write(updateData.TyrePressure_FL);
            outMessage.Write(updateData.TyrePressure_FR);
            outMessage.Write(updateData.TyrePressure_RL);
            outMessage.Write(updateData.TyrePressure_RR);
            outMessage.Write(updateData.LitresPerLap);
            outMessage.Write(updateData.TimePerLitre);
            outMessage.Write(updateData.LitresLastLap);

            // Each array is framed by its _Size field, which counts bytes, not elements: 20 float
            // deltas are sent as 80 followed by 80 bytes. When the size is zero or negative only
            // the count is written, and Read then skips the payload.
            outMessage.Write(updateData.Driver_Deltas_Size);
            if (updateData.Driver_Deltas_Size > 0)
            {
                // The size must not exceed the array's byte length, since Buffer.BlockCopy throws
                // when asked to copy past the end of the source.
                byte[] Driver_Deltas = CopyToByteArray(updateData.Driver_Deltas_Size, updateData.Driver_Deltas);
                outMessage.Write(Driver_Deltas, 0, updateData.Driver_Deltas_Size);
            }
            outMessage.Write(updateData.Driver_DistanceIntoLap_Size);
            if (updateData.Driver_DistanceIntoLap_Size > 0)
            {
                byte[] Driver_DistanceIntoLap = CopyToByteArray(updateData.Driver_DistanceIntoLap_Size, updateData.Driver_DistanceIntoLap);
                outMessage.Write(Driver_DistanceIntoLap, 0, updateData.Driver_DistanceIntoLap_Size);
            }
            outMessage.Write(updateData.Driver_CompletedLaps_Size);
            if (updateData.Driver_CompletedLaps_Size > 0)
            {
                byte[] Driver_CompletedLaps = CopyToByteArray(updateData.Driver_CompletedLaps_Size, updateData.Driver_CompletedLaps);
                outMessage.Write(Driver_CompletedLaps, 0, updateData.Driver_CompletedLaps_Size);
            }
        }

        /// <summary>
        /// Copies the first byteSize bytes of a primitive array into a new byte array and returns
        /// null for a non-positive size; Write only calls it after checking the size is positive.
        /// </summary>
        private static byte[] CopyToByteArray<T>(int byteSize, T[] sourceArray)
        {
            if (byteSize <= 0)
            {
                return null;
            }

            var result = new byte[byteSize];

            Buffer.BlockCopy(sourceArray, 0, result, 0, byteSize);
            return result;
        }

        /// <summary>
        /// Reads in exactly the order Write writes, minus the leading 1. Fields that are not read
        /// keep whatever the caller's updateData already held, since it is passed by ref.
        /// </summary>
        public static void Read(ref NetIncomingMessage inMessage, ref UpdateData updateData, bool bFullData)
        {
            updateData.CarModel = inMessage.ReadString();
            updateData.SessionType = inMessage.ReadInt32();
            updateData.OutLap = inMessage.ReadBoolean();
            updateData.MaxRPM = inMessage.ReadInt32();
            updateData.Rpm = inMessage.ReadInt32();
            updateData.MetersPerSecond = inMessage.ReadFloat();
            updateData.Gear = inMessage.ReadInt32();
            // A partial read leaves the rest of the message unread and every later field,
            // including the arrays, at its prior value.
            if (!bFullData)
            {
                return;
            }

            updateData.FuelCapacity = inMessage.ReadFloat();
            updateData.NumberOfCars = inMessage.ReadInt32();
            updateData.Fuel = inMessage.ReadFloat();
            updateData.PitLimiterOn = inMessage.ReadBoolean();
            updateData.Headlights = inMessage.ReadBoolean();
            updateData.DRS = inMessage.ReadInt32();
            updateData.DRSNum = inMessage.ReadInt32();
            updateData.PTP = inMessage.ReadInt32();
            updateData.PTPNum = inMessage.ReadInt32();
            updateData.BrakeBias = inMessage.ReadFloat();

            updateData.LapTimeCurrentF = inMessage.ReadFloat();
            // The current lap time travels twice, as a float and as a string, and both must be
            // read at this position.
            updateData.LapTimeCurrentS = inMessage.ReadString();
            updateData.lapTimePrevious = inMessage.ReadFloat();
            updateData.lapTimeBest = inMessage.ReadFloat();

            updateData.CurrentSector = inMessage.ReadInt32();
            updateData.SplitTimePB = inMessage.ReadFloat();
            updateData.SplitTimeSessionBest = inMessage.ReadFloat();
            updateData.SplitTimeOptimal = inMessage.ReadFloat();

            updateData.Delta = inMessage.ReadFloat();

            updateData.TotalLaps = inMessage.ReadInt32();
            updateData.CompletedLaps = inMessage.ReadInt32();
            updateData.Position = inMessage.ReadInt32();
            updateData.SessionTimeLeft = inMessage.ReadFloat();

            updateData.Throttle = inMessage.ReadFloat();
            updateData.Brake = inMessage.ReadFloat();
            updateData.Clutch = inMessage.ReadFloat();
            updateData.Steering = inMessage.ReadFloat();
            updateData.Flag = (FlagType)inMessage.ReadByte();

            updateData.AmbientTemperature = inMessage.ReadFloat();
            updateData.TrackTemperature = inMessage.ReadFloat();
            updateData.OilTemp = inMessage.ReadFloat();
            updateData.WaterTemp = inMessage.ReadFloat();

            updateData.TyreTemp_FL = inMessage.ReadFloat();
            updateData.TyreTemp_FR = inMessage.ReadFloat();
            updateData.TyreTemp_RL = inMessage.ReadFloat();
            updateData.TyreTemp_RR = inMessage.ReadFloat();

            updateData.BrakeTemp_FL = inMessage.ReadFloat();
            updateData.BrakeTemp_FR = inMessage.ReadFloat();
            updateData.BrakeTemp_RL = inMessage.ReadFloat();
            updateData.BrakeTemp_RR = inMessage.ReadFloat();

            updateData.TyreWear_FL = inMessage.ReadFloat();
            updateData.TyreWear_FR = inMessage.ReadFloat();
            updateData.TyreWear_RL = inMessage.ReadFloat();
            updateData.TyreWear_RR = inMessage.ReadFloat();

            updateData.TyrePressure_FL = inMessage.ReadFloat();
            updateData.TyrePressure_FR = inMessage.ReadFloat();
            updateData.TyrePressure_RL = inMessage.ReadFloat();
            updateData.TyrePressure_RR = inMessage.ReadFloat();
            updateData.LitresPerLap = inMessage.ReadFloat();
            updateData.TimePerLitre = inMessage.ReadFloat();
            updateData.LitresLastLap = inMessage.ReadFloat();

            // Each size is checked against the bytes left before its payload is read; the element
            // size passed must match the array's element type, 4 bytes for both float and Int32.
            updateData.Driver_Deltas_Size = ReadArraySize(inMessage, sizeof(float));
            if (updateData.Driver_Deltas_Size > 0)
            {
                // ReadBytes takes exactly the validated count, so the array rebuilt next has that
                // count divided by 4 elements.
                byte[] Driver_Deltas = inMessage.ReadBytes(updateData.Driver_Deltas_Size);
                ReadBytesIntoArray(Driver_Deltas, ref updateData.Driver_Deltas);
            }
            updateData.Driver_DistanceIntoLap_Size = ReadArraySize(inMessage, sizeof(float));
            if (updateData.Driver_DistanceIntoLap_Size > 0)
            {
                byte[] Driver_DistanceIntoLap = inMessage.ReadBytes(updateData.Driver_DistanceIntoLap_Size);
                ReadBytesIntoArray(Driver_DistanceIntoLap, ref updateData.Driver_DistanceIntoLap);
            }
            updateData.Driver_CompletedLaps_Size = ReadArraySize(inMessage, sizeof(Int32));
            if (updateData.Driver_CompletedLaps_Size > 0)
            {
                byte[] Driver_CompletedLaps = inMessage.ReadBytes(updateData.Driver_CompletedLaps_Size);
                ReadBytesIntoArray(Driver_CompletedLaps, ref updateData.Driver_CompletedLaps);
            }
        }

        /// <summary>
        /// Reads an Int32 byte count and, when it is positive, throws NetException unless it fits
        /// in the unread part of the message and is a whole number of elements. Example: 30 with
        /// elementSize 4 fails because 30 % 4 is 2, while 80 with 100 bytes left passes. Zero or
        /// negative counts are returned without checks.
        /// </summary>
        private static Int32 ReadArraySize(NetIncomingMessage inMessage, int elementSize)
        {
            Int32 size = inMessage.ReadInt32();
            if (size > 0)
            {
                // LengthBits and Position are both in bits, so dividing their difference by 8
                // gives the whole bytes still unread.
                long remainingBytes = (inMessage.LengthBits - inMessage.Position) / 8;
                if (size > remainingBytes || size % elementSize != 0)
                {
                    throw new NetException("Array size " + size + " does not match the message length");
                }
            }
            return size;
        }

        /// <summary>
        /// Replaces targetArray with a new array sized from the byte count and copies the bytes in;
        /// an empty input leaves the existing array untouched.
        /// </summary>
        private static void ReadBytesIntoArray<T>(byte[] byteArray, ref T[] targetArray)
        {
            if (byteArray.Length == 0)
            {
                return;
            }

            // Marshal.SizeOf gives the element width, 4 for float and Int32, so 80 bytes become a
            // 20-element array.
            targetArray = new T[byteArray.Length / System.Runtime.InteropServices.Marshal.SizeOf(typeof(T))];
            Buffer.BlockCopy(byteArray, 0, targetArray, 0, byteArray.Length);
        }
    }
}
