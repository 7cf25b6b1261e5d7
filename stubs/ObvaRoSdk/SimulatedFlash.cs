// Stand-in for a device's flash: a simulated unit (or plug-in module) that keeps its images, config
// area, data partition and web data in memory and answers the native protocol from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.ObvaRo4.StreamIO
{
    public class SimulatedFlash
    {
        public const int ImageSlots = 4;
        public const int SlotSize = 0x40000;
        public const int DataPartitionSize = 0x10000;
        private const int PageSize = 256, SectorSize = 4096, ReadChunk = 512, WriteChunk = 1024, JsonChunk = 100;

        private readonly Dictionary<int, byte[]> images = new Dictionary<int, byte[]>();
        private readonly int[] versions = new int[ImageSlots];
        private readonly Queue<byte[]> pending = new Queue<byte[]>();
        private NativeMessageType? pendingCommand;
        private MemoryStream incoming;
        private int incomingSlot = -1, incomingLength;
        private MemoryStream webIncoming;

        public SimulatedFlash(Dictionary<string, string> options)
        {
            string value;
            FlashId = options.TryGetValue("flashid", out value) ? int.Parse(value) : 103;
            FirmwareVersion = options.TryGetValue("version", out value) ? value : null;
            Summary = options.TryGetValue("summary", out value) ? value : "json";
            if (options.TryGetValue("ti", out value))
                ModuleDetails = new[] { byte.Parse(value.Substring(0, 2), NumberStyles.HexNumber), byte.Parse(value.Substring(2, 2), NumberStyles.HexNumber) };
        }

        public int FlashId { get; private set; }
        public string FirmwareVersion { get; private set; }
        /// <summary>json: answers the JSON summary; binary: answers it with the binary layout; old: doesn't know it.</summary>
        public string Summary { get; private set; }
        public byte[] ModuleDetails { get; private set; }
        public byte[] DataPartition { get; private set; } = new byte[0];
        public string ConfigArea { get; private set; } = "";
        public byte[] WebData { get; private set; } = new byte[0];
        public List<byte[]> HexRecords { get; } = new List<byte[]>();
        public bool FactoryMode { get; private set; }
        public int Resets { get; private set; }

        public NativeMessage Handle(NativeMessageType command, byte[] data)
        {
            lock (this)
            {
                data = data ?? new byte[0];
                if (pendingCommand != null && pendingCommand != command)
                {
                    pendingCommand = null;
                    pending.Clear();
                }
                return Reply(Execute(command, data, out byte[] payload), payload);
            }
        }

        private int Execute(NativeMessageType command, byte[] data, out byte[] payload)
        {
            payload = new byte[0];
            const int success = (int)FlashLibResult.Message.Success, failure = (int)FlashLibResult.Message.Failure;
            switch (command)
            {
                case NativeMessageType.EchoString:
                    payload = BitConverter.GetBytes(BitConverter.ToInt32(data, 0) + 1);
                    return (int)NativeMessageType.EchoString;
                case NativeMessageType.ReadJsonFlashSummary:
                    if (Summary == "old")
                        return (int)FlashLibResult.Message.UnknownCommand;
                    if (Summary == "binary")
                    {
                        payload = BinarySummary();
                        return success;
                    }
                    payload = Next(command, () => Encoding.UTF8.GetBytes(JsonSummary()), JsonChunk);
                    return success;
                case NativeMessageType.ReadFlashSummary:
                    payload = BinarySummary();
                    return success;
                case NativeMessageType.ReadModuleDetails:
                    if (ModuleDetails == null)
                        return (int)FlashLibResult.Message.UnknownCommand;
                    payload = ModuleDetails;
                    return success;
                case NativeMessageType.NM_READ_AREA:
                    if (data.Length < 4)
                    {
                        payload = Next(command, null, ReadChunk);
                        return NativeConstants.ERR_NONE;
                    }
                    int number = BitConverter.ToInt32(data, 0);
                    if (number < 0 || number >= ImageSlots)
                        return NativeConstants.ERR_INAV;
                    if (!images.ContainsKey(number))
                        return NativeConstants.ERR_NOIR;
                    Start(command, images[number], ReadChunk);
                    return NativeConstants.ERR_NONE;
                case NativeMessageType.NM_READ_DATAPART:
                    if (pendingCommand == null)
                        Start(command, DataPartition, ReadChunk);
                    else
                        payload = Next(command, null, ReadChunk);
                    return NativeConstants.ERR_NONE;
                case NativeMessageType.NM_READ_CONFIGAREA:
                    payload = Next(command, () => Encoding.UTF8.GetBytes(ConfigArea), ReadChunk);
                    return NativeConstants.ERR_NONE;
                case NativeMessageType.EraseEntry:
                    number = BitConverter.ToInt32(data, 0);
                    if (number < 0 || number >= ImageSlots)
                        return failure;
                    images.Remove(number);
                    return success;
                case NativeMessageType.WriteEntryHeader:
                    number = BitConverter.ToInt32(data, 0);
                    int length = BitConverter.ToInt32(data, 4);
                    if (number < 0 || number >= ImageSlots)
                        return failure;
                    if (length > SlotSize)
                        return (int)FlashLibResult.Message.InsufficientSpace;
                    incoming = new MemoryStream();
                    incomingSlot = number;
                    incomingLength = length;
                    return success;
                case NativeMessageType.WriteImage:
                    if (incomingSlot < 0 || data.Length > WriteChunk || incoming.Length + data.Length > incomingLength)
                        return failure;
                    incoming.Write(data, 0, data.Length);
                    if (incoming.Length == incomingLength)
                    {
                        images[incomingSlot] = incoming.ToArray();
                        versions[incomingSlot]++;
                        incomingSlot = -1;
                    }
                    return success;
                case NativeMessageType.WriteData:
                    uint offset = BitConverter.ToUInt32(data, 0);
                    if (data.Length - 4 > WriteChunk || offset + data.Length - 4 > DataPartitionSize)
                        return failure;
                    var partition = DataPartition;
                    if (partition.Length < offset + data.Length - 4)
                        Array.Resize(ref partition, (int)offset + data.Length - 4);
                    Array.Copy(data, 4, partition, offset, data.Length - 4);
                    DataPartition = partition;
                    return success;
                case NativeMessageType.WriteWebData:
                    if (data.Length > WriteChunk)
                        return failure;
                    if (webIncoming == null)
                    {
                        if (data.Length > 0)
                            return failure;
                        webIncoming = new MemoryStream();
                    }
                    else if (data.Length == 0)
                    {
                        WebData = webIncoming.ToArray();
                        webIncoming = null;
                    }
                    else
                        webIncoming.Write(data, 0, data.Length);
                    return success;
                case NativeMessageType.WriteConfigurationCreate:
                    length = BitConverter.ToInt32(data, 0);
                    if (length > DataPartitionSize)
                        return (int)FlashLibResult.Message.InsufficientSpace;
                    incoming = new MemoryStream();
                    incomingLength = length;
                    return success;
                case NativeMessageType.WriteConfigurationWrite:
                    if (incoming == null || data.Length > WriteChunk)
                        return failure;
                    incoming.Write(data, 0, data.Length);
                    if (incoming.Length >= incomingLength)
                        DataPartition = incoming.ToArray();
                    return success;
                case NativeMessageType.WriteSystemConfiguration:
                    ConfigArea = Encoding.UTF8.GetString(data);
                    return (int)FlashLibResult.SystemConfig.Success;
                case NativeMessageType.NM_WRITE_AREA:
                    for (int index = 0; index < data.Length; index += 4 + data[index])
                    {
                        if (index + 4 + data[index] > data.Length)
                            return NativeConstants.ERR_INAV;
                        HexRecords.Add(data.Skip(index).Take(4 + data[index]).ToArray());
                    }
                    return NativeConstants.ERR_NONE;
                case NativeMessageType.SoftReset:
                    FactoryMode = data.Length > 0 && data[0] != 0;
                    Resets++;
                    return success;
            }
            return (int)FlashLibResult.Message.UnknownCommand;
        }

        private static NativeMessage Reply(int status, byte[] payload)
        {
            return new NativeMessage { nativeMsgType = status, data = payload };
        }

        private void Start(NativeMessageType command, byte[] content, int chunk)
        {
            pending.Clear();
            for (int i = 0; i < content.Length; i += chunk)
                pending.Enqueue(content.Skip(i).Take(chunk).ToArray());
            pendingCommand = command;
        }

        /// <summary>
        /// The next piece of a read under way (starting it from content when none is), and an
        /// empty piece once it is all sent.
        /// </summary>
        private byte[] Next(NativeMessageType command, Func<byte[]> content, int chunk)
        {
            if (pendingCommand == null && content != null)
                Start(command, content(), chunk);
            if (pending.Count > 0)
                return pending.Dequeue();
            pendingCommand = null;
            return new byte[0];
        }

        private int[] Geometry()
        {
            return new[] { DataPartitionSize / PageSize, DataPartitionSize / SectorSize, PageSize, DataPartitionSize, SectorSize, ImageSlots * SlotSize, ImageSlots * SlotSize - 1 };
        }

        private byte[] BinarySummary()
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes((uint)(ImageSlots * SlotSize + DataPartitionSize)));
            bytes.AddRange(BitConverter.GetBytes(FlashId));
            bytes.AddRange(BitConverter.GetBytes(ImageSlots));
            for (int i = 0; i < ImageSlots; i++)
            {
                bytes.AddRange(BitConverter.GetBytes((uint)versions[i]));
                bytes.AddRange(BitConverter.GetBytes((uint)(images.ContainsKey(i) ? images[i].Length : 0)));
                bytes.AddRange(BitConverter.GetBytes(i == 0 ? 1 : 0));
                bytes.AddRange(BitConverter.GetBytes((uint)(i * SlotSize)));
            }
            var version = Encoding.UTF8.GetBytes(FirmwareVersion ?? "");
            bytes.AddRange(BitConverter.GetBytes((ushort)version.Length));
            bytes.AddRange(version);
            foreach (var value in Geometry())
                bytes.AddRange(BitConverter.GetBytes(value));
            return bytes.ToArray();
        }

        private string JsonSummary()
        {
            var details = Enumerable.Range(0, ImageSlots).Select(i => string.Format("{{\"Version\":{0},\"Size\":{1},\"Factory\":{2},\"Start\":{3}}}",
                versions[i], images.ContainsKey(i) ? images[i].Length : 0, i == 0 ? 1 : 0, i * SlotSize));
            var g = Geometry();
            return string.Format("{{\"FlashSize\":{0},\"FlashId\":{1},\"ImageCount\":{2},\"Details\":[{3}],\"FirmwareVersion\":{4},\"FlashInfoData\":" +
                "{{\"NumDataPages\":{5},\"NumDataSectors\":{6},\"PageSize\":{7},\"DataPartitionSize\":{8},\"DataSectorSize\":{9},\"BootPartitionSize\":{10},\"MaxImageAddress\":{11}}}}}",
                ImageSlots * SlotSize + DataPartitionSize, FlashId, ImageSlots, string.Join(",", details),
                FirmwareVersion == null ? "null" : "\"" + FirmwareVersion + "\"", g[0], g[1], g[2], g[3], g[4], g[5], g[6]);
        }
    }
}
