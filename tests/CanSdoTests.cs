/*
 * Runs SDO writes and reads from BaseProtocol's send queue through CANPeakDeviceManager into the
 * PCAN stub, whose in-memory node answers them. SendAllAndRead drains the queue before one
 * ReadMessages call, so every request in a test is answered before its reply is checked. The stub
 * keeps its object dictionary in a static field that Dispose does not clear, so values outlive
 * each test, while Uninitialize empties the receive queue.
 */
using System;
using System.Text;
using CalreTor.Interface;
using CANDevicePeak;
using Peak.Can.Basic;
using Xunit;

namespace Gripper.Tests
{
    /// <summary>
    /// The CAN layer as MainWindow joins it: a panel's BaseProtocol queues the frames, the timer
    /// hands each one to CANPeakDeviceManager.SendSdo and routes what ReadMessages returns.
    /// </summary>
    public class CanSdoTests : IDisposable
    {
        /// <summary>
        /// Requests go out on COB-ID 0x600 + 32 = 0x620 and answers come back on 0x5A0; the stub
        /// serves any node id from 1 to 0x7F.
        /// </summary>
        private const uint Node = 32;
        private readonly CANPeakDeviceManager device = new CANPeakDeviceManager();
        private readonly BaseProtocol panel = new BaseProtocol();

        public CanSdoTests()
        {
            Assert.Equal(TPCANStatus.PCAN_ERROR_OK, device.Initialize());
        }

        public void Dispose()
        {
            device.Uninitialize();
        }

        private TPCANMsg SendAllAndRead()
        {
            // The stub queues one answer for each SDO request it receives, so by the time
            // ReadMessages runs every answer is waiting.
            while (panel.GetNumberSendFrame() > 0)
                Assert.Equal((uint)TPCANStatus.PCAN_ERROR_OK, device.SendSdo(panel.DeQueueData()));
            return device.ReadMessages();
        }

        [Fact]
        public void ExpeditedWriteReadsBackAsReadReply()
        {
            panel.WriteSdoDWord(Node, 0x6081, 0, 0x12345678);
            panel.WriteSdoInt32(Node, 0x607A, 0, -2);
            panel.ReadSdo(Node, 0x6081, 0);
            TPCANMsg reply = SendAllAndRead();

            // Three answers are queued here (two write acknowledgements, then the upload reply),
            // yet a single ReadMessages call is expected to return the read reply.
            Assert.Equal(1, reply.u8IsReadMsg);
            Assert.Equal(0x6081, reply.wIndex);
            Assert.Equal(0, reply.u8SubIndex);
            Assert.Equal(0x12345678u, BitConverter.ToUInt32(reply.DATA, 4));

            panel.ReadSdo(Node, 0x607A, 0);
            reply = SendAllAndRead();
            Assert.Equal(0x607A, reply.wIndex);
            Assert.Equal(-2, BitConverter.ToInt32(reply.DATA, 4));
            // With nothing left, both ReadMessages and DeQueueData are expected to give a message
            // whose DATA is null.
            Assert.Null(device.ReadMessages().DATA);
            Assert.Null(panel.DeQueueData().DATA);
        }

        [Fact]
        public void SegmentedWriteReadsBackInPanelControlByteOrder()
        {
            // Model 1, year byte 0x43, batch 0x000102, serial 0x0304, revision 5 (0x2FFE layout).
            const ulong identity = 0x0143000102030405;
            // Eight bytes exceed the four an expedited transfer holds, so this write and the read
            // after it go through segmented SDO transfers.
            panel.WriteSdoUInt64(Node, 0x2FFE, 0, 0, identity);
            panel.ReadSdo(Node, 0x2FFE, 0);
            TPCANMsg reply = SendAllAndRead();

            Assert.Equal(1, reply.u8IsReadMsg);
            Assert.Equal(0x2FFE, reply.wIndex);
            Assert.Equal(7, reply.nNumBytesRead);
            Assert.Equal(identity, BitConverter.ToUInt64(reply.arrValue, 0));
            Assert.Equal(1, reply.arrValue[7]);
            Assert.Equal(0x43, reply.arrValue[6]);

            // A longer value announces its own size; the bytes go out last array entry first.
            TPCANMsg name = new TPCANMsg { ID = Node, LEN = 12, DATA = new byte[] { 0x21, 0x08, 0x10, 0, 0, 0, 0, 0 }, arrValue = new byte[100] };
            Encoding.ASCII.GetBytes("LKJIHGFEDCBA").CopyTo(name.arrValue, 0);
            Assert.Equal((uint)TPCANStatus.PCAN_ERROR_OK, device.SendSdo(name));
            panel.ReadSdo(Node, 0x1008, 0);
            reply = SendAllAndRead();
            Assert.Equal(11, reply.nNumBytesRead);
            Assert.Equal("ABCDEFGHIJKL", Encoding.ASCII.GetString(reply.arrValue, 0, 12));
        }

        [Fact]
        public void ReadOfUnknownObjectIsAbortedAndNotQueued()
        {
            panel.ReadSdo(Node, 0x5FF0, 3);
            // The stub answers an unknown index with an abort (command 0x80, code 0x06020000),
            // which ReadMessages is expected not to hand back.
            Assert.Null(SendAllAndRead().DATA);
        }
    }
}
