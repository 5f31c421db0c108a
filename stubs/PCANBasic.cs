// Stand-in for the PCAN-Basic driver (not the vendor's code): one PCAN-USB adapter on
// PCAN_USBBUS1 with a CANopen node behind it that answers SDO requests from an object
// dictionary held in memory. Only the members that CANPeakDeviceManager calls are here.
using System;
using System.Collections.Generic;
using System.Text;

namespace Peak.Can.Basic
{
    /// <summary>
    /// Members are numbered 0 to 6 in this stub, whereas in PCAN-Basic they are bit values
    /// (PCAN_ERROR_BUSLIGHT is 4, PCAN_ERROR_QRCVEMPTY is 0x20), so numeric comparisons with real
    /// codes do not carry over.
    /// </summary>
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0,
        PCAN_ERROR_UNKNOWN,
        PCAN_ERROR_INITIALIZE,
        PCAN_ERROR_BUSLIGHT,
        PCAN_ERROR_BUSHEAVY,
        PCAN_ERROR_BUSOFF,
        PCAN_ERROR_QRCVEMPTY,
    }

    /// <summary>
    /// Members hold bit rates in this stub; in PCAN-Basic they are BTR0/BTR1 register values, for
    /// example PCAN_BAUD_500K is 0x001C.
    /// </summary>
    public enum TPCANBaudrate
    {
        PCAN_BAUD_1M = 1000000,
        PCAN_BAUD_800K = 800000,
        PCAN_BAUD_500K = 500000,
        PCAN_BAUD_250K = 250000,
        PCAN_BAUD_125K = 125000,
        PCAN_BAUD_100K = 100000,
        PCAN_BAUD_95K = 95000,
        PCAN_BAUD_83K = 83000,
        PCAN_BAUD_50K = 50000,
        PCAN_BAUD_47K = 47000,
        PCAN_BAUD_33K = 33000,
        PCAN_BAUD_20K = 20000,
        PCAN_BAUD_10K = 10000,
        PCAN_BAUD_5K = 5000,
    }

    public enum TPCANParameter
    {
        PCAN_LOG_CONFIGURE,
        PCAN_MESSAGE_FILTER,
        PCAN_BUSOFF_AUTORESET,
        PCAN_API_VERSION,
        PCAN_CHANNEL_VERSION,
    }

    public static class PCANBasic
    {
        // A channel handle is (device << 4) | channel number.
        private const int ISA = (int)TPCANDevice.PCAN_ISA << 4;
        private const int DNG = (int)TPCANDevice.PCAN_DNG << 4;
        private const int PCI = (int)TPCANDevice.PCAN_PCI << 4;
        private const int USB = (int)TPCANDevice.PCAN_USB << 4;
        private const int PCC = (int)TPCANDevice.PCAN_PCC << 4;

        public const byte PCAN_NONEBUS = 0;
        public const byte PCAN_ISABUS1 = ISA | 1, PCAN_ISABUS2 = ISA | 2, PCAN_ISABUS3 = ISA | 3, PCAN_ISABUS4 = ISA | 4;
        public const byte PCAN_ISABUS5 = ISA | 5, PCAN_ISABUS6 = ISA | 6, PCAN_ISABUS7 = ISA | 7, PCAN_ISABUS8 = ISA | 8;
        public const byte PCAN_DNGBUS1 = DNG | 1;
        public const byte PCAN_PCIBUS1 = PCI | 1, PCAN_PCIBUS2 = PCI | 2, PCAN_PCIBUS3 = PCI | 3, PCAN_PCIBUS4 = PCI | 4;
        public const byte PCAN_PCIBUS5 = PCI | 5, PCAN_PCIBUS6 = PCI | 6, PCAN_PCIBUS7 = PCI | 7, PCAN_PCIBUS8 = PCI | 8;
        public const byte PCAN_USBBUS1 = USB | 1, PCAN_USBBUS2 = USB | 2, PCAN_USBBUS3 = USB | 3, PCAN_USBBUS4 = USB | 4;
        public const byte PCAN_USBBUS5 = USB | 5, PCAN_USBBUS6 = USB | 6, PCAN_USBBUS7 = USB | 7, PCAN_USBBUS8 = USB | 8;
        public const byte PCAN_PCCBUS1 = PCC | 1, PCAN_PCCBUS2 = PCC | 2;

        public const uint LOG_FUNCTION_ALL = 0xFFFF;

        private const uint ABORT_NO_OBJECT = 0x06020000;
        private const uint ABORT_BAD_COMMAND = 0x05040001;
        private const uint ABORT_LENGTH = 0x06070010;

        private static readonly object sync = new object();
        private static readonly HashSet<byte> initialized = new HashSet<byte>();
        private static readonly Queue<TPCANMsg> received = new Queue<TPCANMsg>();
        private static readonly Dictionary<byte, Node> nodes = new Dictionary<byte, Node>();

        /// <summary>One CANopen node: its object dictionary and the segmented transfer under way.</summary>
        private class Node
        {
            public Dictionary<uint, byte[]> objects = new Dictionary<uint, byte[]>();
            public uint transferKey;
            public List<byte> download;
            public int downloadSize;
            public byte[] upload;
            public int uploadOffset;
        }

        public static TPCANStatus Initialize(byte Channel, TPCANBaudrate Btr0Btr1, TPCANType HwType, uint IOPort, ushort Interrupt)
        {
            // Only PCAN_USBBUS1 initializes in this stub, and the baud rate, hardware type, port
            // and interrupt are ignored; PCAN-Basic opens whatever attached hardware the handle
            // names and uses those settings.
            if (Channel != PCAN_USBBUS1)
                return TPCANStatus.PCAN_ERROR_INITIALIZE;
            lock (sync)
                initialized.Add(Channel);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Uninitialize(byte Channel)
        {
            lock (sync)
            {
                if (!initialized.Remove(Channel))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                received.Clear();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Reset(byte Channel)
        {
            lock (sync)
            {
                if (!initialized.Contains(Channel))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                received.Clear();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetStatus(byte Channel)
        {
            lock (sync)
                return initialized.Contains(Channel) ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_INITIALIZE;
        }

        public static TPCANStatus Read(byte Channel, out TPCANMsg MessageBuffer, out TPCANTimestamp TimestampBuffer)
        {
            TimestampBuffer = new TPCANTimestamp();
            lock (sync)
            {
                MessageBuffer = NewFrame(0);
                if (!initialized.Contains(Channel))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                if (received.Count == 0)
                    return TPCANStatus.PCAN_ERROR_QRCVEMPTY;
                MessageBuffer = received.Dequeue();
                TimestampBuffer.millis = (uint)Environment.TickCount;
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Write(byte Channel, ref TPCANMsg MessageBuffer)
        {
            lock (sync)
            {
                if (!initialized.Contains(Channel))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                uint id = MessageBuffer.ID;
                // Nothing goes onto a bus in this stub: a frame with COB-ID 0x601 to 0x67F gets an
                // SDO answer queued for Read, any other frame is dropped, and OK is returned
                // either way, while PCAN-Basic transmits every frame.
                if (id > 0x600 && id < 0x680)
                    AnswerSdo((byte)(id - 0x600), MessageBuffer.DATA);
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus SetValue(byte Channel, TPCANParameter Parameter, ref uint Buffer, uint BufferLength)
        {
            // The parameter and value are ignored and OK returned in this stub, unlike PCAN-Basic,
            // which applies the setting.
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetValue(byte Channel, TPCANParameter Parameter, out uint Buffer, uint BufferLength)
        {
            // Every parameter reads as 0 in this stub; PCAN-Basic returns the channel's actual
            // setting.
            Buffer = 0;
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetValue(byte Channel, TPCANParameter Parameter, StringBuilder Buffer, uint BufferLength)
        {
            Buffer.Clear();
            // Every text parameter gives this one fixed name in this stub, while PCAN-Basic
            // returns the asked-for text, such as the API or channel version.
            Buffer.Append("PCAN-USB stand-in");
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetErrorText(TPCANStatus Error, ushort Language, StringBuilder Buffer)
        {
            Buffer.Clear();
            // The enum member's name takes the place of PCAN-Basic's descriptive message, and
            // Language is ignored.
            Buffer.Append(Error.ToString());
            return TPCANStatus.PCAN_ERROR_OK;
        }

        private static TPCANMsg NewFrame(uint id)
        {
            TPCANMsg frame = new TPCANMsg();
            frame.ID = id;
            frame.LEN = 8;
            frame.DATA = new byte[8];
            frame.arrValue = new byte[100];
            return frame;
        }

        /// <summary>Queues node's SDO answer (COB-ID 0x580 + node) to the request in data.</summary>
        private static void AnswerSdo(byte nodeId, byte[] data)
        {
            Node node;
            if (!nodes.TryGetValue(nodeId, out node))
                nodes[nodeId] = node = new Node();

            TPCANMsg answer = NewFrame(0x580u + nodeId);
            uint key = (uint)(data[1] | data[2] << 8 | data[3] << 16);
            byte command = data[0];
            int toggle = command & 0x10;

            switch (command >> 5)
            {
                case 1: // initiate download
                    if ((command & 0x02) != 0)
                    {
                        int size = (command & 0x01) != 0 ? 4 - ((command >> 2) & 3) : 4;
                        byte[] value = new byte[size];
                        Array.Copy(data, 4, value, 0, size);
                        node.objects[key] = value;
                    }
                    else
                    {
                        node.transferKey = key;
                        node.download = new List<byte>();
                        node.downloadSize = BitConverter.ToInt32(data, 4);
                    }
                    answer.DATA[0] = 0x60;
                    break;
                case 0: // download segment
                    if (node.download == null) { Abort(ref answer, ABORT_BAD_COMMAND); break; }
                    key = node.transferKey;
                    int used = 7 - ((command >> 1) & 7);
                    for (int i = 1; i <= used; i++)
                        node.download.Add(data[i]);
                    answer.DATA[0] = (byte)(0x20 | toggle);
                    if ((command & 0x01) != 0)
                    {
                        // The size announced in the initiate frame must match the bytes received.
                        if (node.downloadSize == node.download.Count)
                            node.objects[key] = node.download.ToArray();
                        else
                            Abort(ref answer, ABORT_LENGTH);
                        node.download = null;
                    }
                    break;
                case 2: // initiate upload
                    byte[] stored;
                    if (!node.objects.TryGetValue(key, out stored)) { Abort(ref answer, ABORT_NO_OBJECT); break; }
                    if (stored.Length <= 4)
                    {
                        answer.DATA[0] = (byte)(0x43 | (4 - stored.Length) << 2);
                        Array.Copy(stored, 0, answer.DATA, 4, stored.Length);
                    }
                    else
                    {
                        answer.DATA[0] = 0x41;
                        BitConverter.GetBytes((uint)stored.Length).CopyTo(answer.DATA, 4);
                        node.transferKey = key;
                        node.upload = stored;
                        node.uploadOffset = 0;
                    }
                    break;
                case 3: // upload segment
                    if (node.upload == null) { Abort(ref answer, ABORT_BAD_COMMAND); break; }
                    key = node.transferKey;
                    int count = Math.Min(7, node.upload.Length - node.uploadOffset);
                    Array.Copy(node.upload, node.uploadOffset, answer.DATA, 1, count);
                    node.uploadOffset += count;
                    answer.DATA[0] = (byte)toggle;
                    if (node.uploadOffset == node.upload.Length)
                    {
                        answer.DATA[0] |= (byte)(0x01 | (7 - count) << 1);
                        node.upload = null;
                    }
                    break;
                default:
                    Abort(ref answer, ABORT_BAD_COMMAND);
                    break;
            }
            // An upload segment carries data in bytes 1..7; every other answer echoes index and subindex.
            if ((command >> 5) != 3 || answer.DATA[0] == 0x80)
            {
                answer.DATA[1] = (byte)key;
                answer.DATA[2] = (byte)(key >> 8);
                answer.DATA[3] = (byte)(key >> 16);
            }
            received.Enqueue(answer);
        }

        private static void Abort(ref TPCANMsg answer, uint code)
        {
            answer.DATA[0] = 0x80;
            BitConverter.GetBytes(code).CopyTo(answer.DATA, 4);
        }
    }
}
