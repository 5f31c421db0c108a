/*
 * Builds 8-byte CAN frames (TPCANMsg from the PCAN-Basic library) for SDO reads and writes and a
 * global LSS mode switch, and stages them in an in-memory send queue; a second queue holds frames
 * handed in from outside. Each Write/Read/LSS method fills a fresh frame and enqueues it under
 * lockObj, and the caller later pulls frames one at a time through DeQueueData. FrameUsbQueue is a
 * thin wrapper over Queue<TPCANMsg> with no locking of its own, so BaseProtocol wraps its queue
 * operations in lockObj, except the count read in GetNumberSendFrame. Byte-swap helpers and
 * struct-to-byte marshaling sit alongside.
 */
using System;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using Peak.Can.Basic;

namespace CalreTor.Interface
{
    class BaseProtocol
    {
        /// <summary>
        /// Guards both queues, since FrameUsbQueue does no locking; code outside this class that
        /// drains queueRcvReq directly takes this same object.
        /// </summary>
        public readonly object lockObj = new object();
        /// <summary>
        /// Outgoing frames, filled by the Write/Read/LSS methods and drained oldest first by
        /// DeQueueData.
        /// </summary>
        public FrameUsbQueue queueSendReq = new FrameUsbQueue();
        /// <summary>
        /// Frames passed in through AddtoQueue; this class only fills and clears it, and reading is
        /// left to callers holding lockObj.
        /// </summary>
        public FrameUsbQueue queueRcvReq = new FrameUsbQueue();

        public BaseProtocol()
        {
        }

        #region WriteSDO
        /// <summary>
        /// Frame layout shared by the WriteSdo* methods: byte 0 is the command byte, bytes 1–2 the
        /// object index low byte first, byte 3 the subindex, and bytes 4–7 the value low byte first
        /// with unused bytes zero. ID goes out as given, and LEN holds the value's width (1 here)
        /// rather than the 8 bytes filled. Example: Idx 0x6060, SubIdx 0, Value 6 gives DATA 20 60
        /// 60 00 06 00 00 00.
        /// </summary>
        public void WriteSdoByte(UInt32 ID, UInt16 Idx, byte SubIdx, byte Value)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;
                frame.LEN = 1;

                frame.DATA[0] = 0x20;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.DATA[4] = Value;
                frame.DATA[5] = 0;
                frame.DATA[6] = 0;
                frame.DATA[7] = 0;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Same frame as WriteSdoByte; the cast keeps the two's-complement bits, so Value -1 is
        /// sent as 0xFF.
        /// </summary>
        public void WriteSdoSByte(UInt32 ID, UInt16 Idx, byte SubIdx, sbyte Value)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;
                frame.LEN = 1;

                frame.DATA[0] = 0x20;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.DATA[4] = (byte)(Value);
                frame.DATA[5] = 0;
                frame.DATA[6] = 0;
                frame.DATA[7] = 0;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Two-byte value, low byte first: Value 0x1234 puts 0x34 in DATA[4] and 0x12 in DATA[5],
        /// with LEN 2.
        /// </summary>
        public void WriteSdoWord(UInt32 ID, UInt16 Idx, byte SubIdx, UInt16 Value)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;
                frame.LEN = 2;

                frame.DATA[0] = 0x20;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.DATA[4] = (byte)(Value & 0xff);
                frame.DATA[5] = (byte)((Value & 0xff00) >> 8);
                frame.DATA[6] = 0;
                frame.DATA[7] = 0;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Value is widened to int before masking, so a negative value still yields its two bytes:
        /// -2 (0xFFFE) gives DATA[4] 0xFE and DATA[5] 0xFF.
        /// </summary>
        public void WriteSdoInt16(UInt32 ID, UInt16 Idx, byte SubIdx, Int16 Value)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;
                frame.LEN = 2;

                frame.DATA[0] = 0x20;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.DATA[4] = (byte)(Value & 0xff);
                frame.DATA[5] = (byte)((Value & 0xff00) >> 8);
                frame.DATA[6] = 0;
                frame.DATA[7] = 0;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Four-byte value across DATA[4..7], low byte first; 0x12345678 gives 78 56 34 12, with
        /// LEN 4.
        /// </summary>
        public void WriteSdoDWord(UInt32 ID, UInt16 Idx, byte SubIdx, UInt32 Value)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;
                frame.LEN = 4;

                frame.DATA[0] = 0x20;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.DATA[4] = (byte)(Value & 0xff);
                frame.DATA[5] = (byte)((Value & 0xff00) >> 8);
                frame.DATA[6] = (byte)((Value & 0xff0000) >> 16);
                frame.DATA[7] = (byte)((Value & 0xff000000) >> 24);
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Masking with the uint constant 0xff000000 promotes Value to long, so a negative value's
        /// top byte is still taken as is: -1 gives FF FF FF FF.
        /// </summary>
        public void WriteSdoInt32(UInt32 ID, UInt16 Idx, byte SubIdx, Int32 Value)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;
                frame.LEN = 4;

                frame.DATA[0] = 0x20;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.DATA[4] = (byte)(Value & 0xff);
                frame.DATA[5] = (byte)((Value & 0xff00) >> 8);
                frame.DATA[6] = (byte)((Value & 0xff0000) >> 16);
                frame.DATA[7] = (byte)((Value & 0xff000000) >> 24);
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Request frame with command byte 0x40 and only the address filled; DATA[4..7] stay zero
        /// and LEN keeps its default. The index and subindex are also copied into wIndex and
        /// u8SubIndex on the frame.
        /// </summary>
        public void ReadSdo(UInt32 ID, UInt16 Idx, byte SubIdx)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;

                frame.DATA[0] = 0x40;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.wIndex = Idx;
                frame.u8SubIndex = SubIdx;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Same request as ReadSdo, also tagging the frame with nPage in nPageActive.
        /// </summary>
        public void ReadSdoEx(UInt32 ID, UInt16 Idx, byte SubIdx,byte nPage)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = ID;

                frame.DATA[0] = 0x40;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.wIndex = Idx;
                frame.u8SubIndex = SubIdx;
                frame.nPageActive = nPage;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// The 8-byte value does not go into DATA. Command byte 0x21 and the address fill
        /// DATA[0..3] and LEN is 8. The value's bytes go into the 100-byte arrValue buffer, with
        /// wIndex, u8SubIndex and nPageActive set as in ReadSdoEx.
        /// </summary>
        public void WriteSdoUInt64(UInt32 ID, UInt16 Idx, byte SubIdx, byte nPage, UInt64 Val)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.LEN = 8;
                frame.DATA = new byte[8];
                frame.arrValue = new byte[100];

                frame.ID = ID;
                frame.DATA[0] = 0x21;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.wIndex = Idx;
                frame.u8SubIndex = SubIdx;
                frame.nPageActive = nPage;

                byte[] arr;
                arr = BitConverter.GetBytes(Val);

                // BitConverter gives bytes in host order, and copying them back to front puts the
                // most significant byte first on a little-endian host. For example,
                // 0x0102030405060708 fills arrValue[0..7] with 01 02 … 08 and leaves bytes 8–99
                // zero.
                for (int i = 0; i < arr.Length; i++)
                    frame.arrValue[i] = arr[arr.Length - 1 - i];

                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Same layout as WriteSdoUInt64; a negative value is stored by its two's-complement bytes,
        /// so -1 fills arrValue[0..7] with 0xFF.
        /// </summary>
        public void WriteSdoInt64(UInt32 ID, UInt16 Idx, byte SubIdx, byte nPage, Int64 Val)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.LEN = 8;
                frame.DATA = new byte[8];
                frame.arrValue = new byte[100];

                frame.ID = ID;
                frame.DATA[0] = 0x21;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.wIndex = Idx;
                frame.u8SubIndex = SubIdx;
                frame.nPageActive = nPage;

                byte[] arr;
                arr = BitConverter.GetBytes(Val);

                for (int i = 0; i < arr.Length; i++)
                    frame.arrValue[i] = arr[arr.Length - 1 - i];

                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Sends a string through the arrValue layout of WriteSdoUInt64. ASCII encoding turns each
        /// non-ASCII character into '?', and Val must encode to at most 100 bytes to fit arrValue.
        /// </summary>
        public void WriteSdoArrData(UInt32 ID, UInt16 Idx, byte SubIdx, byte nPage, string Val)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.LEN = 8;
                frame.DATA = new byte[8];
                frame.arrValue = new byte[100];

                frame.ID = ID;
                frame.DATA[0] = 0x21;
                frame.DATA[1] = (byte)(Idx & 0xff);
                frame.DATA[2] = (byte)((Idx & 0xff00) >> 8);
                frame.DATA[3] = SubIdx;
                frame.wIndex = Idx;
                frame.u8SubIndex = SubIdx;
                frame.nPageActive = nPage;

                byte[] arr;
                arr = System.Text.Encoding.ASCII.GetBytes(Val);

                // Bytes are stored in reverse, so "AB" puts 'B' in arrValue[0] and 'A' in
                // arrValue[1].
                for (int i = 0; i < arr.Length; i++)
                    frame.arrValue[i] = arr[arr.Length - 1 - i];

                queueSendReq.AddToQueue(frame);
            }
        }
        #endregion
        #region PUBLIC Global CMD
        //This command is sent to all nodes (globally) to force the mode of all slaves either to “Configuration mode” or “Operation mode“. 
        public void LSSSwitchModeGlobal(byte OperationMode)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = 0x7E5; //2021
                // Byte 0 carries command 0x04 and byte 1 the caller's mode value, unchecked; LEN
                // keeps its default.
                frame.DATA[0] = 0x04;
                frame.DATA[1] = OperationMode;
                frame.DATA[2] = 0;
                frame.DATA[3] = 0;
                frame.DATA[4] = 0;
                frame.DATA[5] = 0;
                frame.DATA[6] = 0;
                frame.DATA[7] = 0;
                queueSendReq.AddToQueue(frame);
            }
        }
        /// <summary>
        /// Builds and queues exactly the same frame as LSSSwitchModeGlobal.
        /// </summary>
        public void LSSSwitchModeGlobal1(byte OperationMode)
        {
            lock (lockObj)
            {
                TPCANMsg frame = new TPCANMsg();
                frame.DATA = new byte[8];

                frame.ID = 0x7E5; //2021
                frame.DATA[0] = 0x04;
                frame.DATA[1] = OperationMode;
                frame.DATA[2] = 0;
                frame.DATA[3] = 0;
                frame.DATA[4] = 0;
                frame.DATA[5] = 0;
                frame.DATA[6] = 0;
                frame.DATA[7] = 0;
                queueSendReq.AddToQueue(frame);
            }
        }
        #endregion
        /// <summary>
        /// The count check and the dequeue happen under one lock, so another thread cannot empty
        /// the queue between them.
        /// </summary>
        public TPCANMsg DeQueueData()
        {
            lock (lockObj)
            {
                if (queueSendReq.nCount() > 0) return queueSendReq.DeToQueue();
            }
            // An empty queue gives an empty frame (DATA null).
            return new TPCANMsg();
        }
        /// <summary>
        /// Number of frames waiting to be sent, read without taking lockObj.
        /// </summary>
        public Int32 GetNumberSendFrame()
        {
            return queueSendReq.nCount();
        }
        /// <summary>
        /// Puts an incoming frame on the receive queue, not on the send queue that DeQueueData
        /// drains.
        /// </summary>
        public void AddtoQueue(TPCANMsg fr)
        {
            lock (lockObj)
            {
                queueRcvReq.AddToQueue(fr);
            }
        }
        /// <summary>
        /// Empties both queues under the lock; frames already taken by DeQueueData are unaffected.
        /// </summary>
        public void ClearAllQueue()
        {
            lock (lockObj)
            {
                if (queueSendReq.nCount() > 0) queueSendReq.ClearQueue();
                if (queueRcvReq.nCount() > 0) queueRcvReq.ClearQueue();
            }
        }
        #region SWAP Promise API
        public UInt16 SWAP16(UInt16 nValue)
        {
            return (UInt16)(((nValue & 0x00FF) << 8) | ((nValue & 0xFF00) >> 8));
        }
        /// <summary>
        /// Operands are widened to int and the result is cast back unchecked, so 0x00FF (255)
        /// becomes 0xFF00 (-256).
        /// </summary>
        public Int16 SWAPI16(Int16 nValue)
        {
            return (Int16)(((nValue & 0x00FF) << 8) | ((nValue & 0xFF00) >> 8));
        }
        /// <summary>
        /// Reverses the four bytes: 0x12345678 becomes 0x78563412.
        /// </summary>
        public UInt32 SWAP32(UInt32 nValue)
        {
            return ((nValue & 0x000000FF) << 24) | ((nValue & 0x0000FF00) << 8) | ((nValue & 0xFF000000) >> 24) | ((nValue & 0x00FF0000) >> 8);
        }
        /// <summary>
        /// Works on the value as uint so moving the top byte down does not sign-extend; -2
        /// (0xFFFFFFFE) becomes 0xFEFFFFFF, which is -16777217.
        /// </summary>
        public Int32 SWAPI32(Int32 nValue)
        {
            return (int)((((uint)nValue & 0x000000FF) << 24) | ((((uint)nValue) & 0x0000FF00) << 8) | (((uint)nValue & 0xFF000000) >> 24) | ((nValue & 0x00FF0000) >> 8));
        }
        /// <summary>
        /// Reverses the four bytes of the float's bit pattern and keeps the bits of each byte in
        /// order.
        /// </summary>
        public float SWAPFLOAT(float val)
        {
            byte[] x = BitConverter.GetBytes(val);
            byte[] y = new byte[x.Length];
            y[0] = x[3];
            y[1] = x[2];
            y[2] = x[1];
            y[3] = x[0];
            return BitConverter.ToSingle(y, 0);
        }
        #endregion
    }
    /// <summary>
    /// FIFO of frames over Queue&lt;TPCANMsg&gt; with no locking in its methods, plus helpers that
    /// marshal a frame to and from raw bytes.
    /// </summary>
    class FrameUsbQueue
    {
        private readonly object sync = new object();
        Queue<TPCANMsg> queue = new Queue<TPCANMsg>();

        public FrameUsbQueue()
        {
        }

        public void AddToQueue(TPCANMsg fr)
        {
            queue.Enqueue(fr);
        }

        /// <summary>
        /// Callers check nCount first: on an empty queue the null TPCANMsg? is cast to TPCANMsg,
        /// which throws InvalidOperationException.
        /// </summary>
        public TPCANMsg DeToQueue()
        {
            TPCANMsg? ans = null;
            if (queue.Count > 0)
                return queue.Dequeue();
            return (TPCANMsg)ans;
        }

        public Int32 nCount()
        {
            return queue.Count;
        }
        public void ClearQueue()
        {
            queue.Clear();
        }

        /// <summary>
        /// Serializes by marshaled layout: the struct is written to an unmanaged buffer of
        /// Marshal.SizeOf bytes, which is then copied into a managed array of the same size and
        /// freed.
        /// </summary>
        public byte[] getBytes(TPCANMsg str)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.StructureToPtr(str, ptr, true);
            System.Runtime.InteropServices.Marshal.Copy(ptr, arr, 0, size);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Reverses getBytes by copying SizeArr bytes from offset into an unmanaged buffer and
        /// reading a TPCANMsg back. SizeArr must not exceed the marshaled size, and offset +
        /// SizeArr must lie within arr.
        /// </summary>
        public TPCANMsg fromBytes(byte[] arr,int offset,int SizeArr)
        {
            TPCANMsg str = new TPCANMsg();

            int size = System.Runtime.InteropServices.Marshal.SizeOf(str);
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);

            System.Runtime.InteropServices.Marshal.Copy(arr, offset, ptr, SizeArr);
            str = (TPCANMsg)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, str.GetType());
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return str;
        }
        #region SWAP no IL Version
        public UInt16 SWAP16(UInt16 nValue)
        {
            return (UInt16)(((nValue & 0x00FF) << 8) | ((nValue & 0xFF00) >> 8));

        }
        public Int16 SWAPI16(Int16 nValue)
        {
            return (Int16)(((nValue & 0x00FF) << 8) | ((nValue & 0xFF00) >> 8));

        }
        public UInt32 SWAP32(UInt32 nValue)
        {
            return ((nValue & 0x000000FF) << 24) | ((nValue & 0x0000FF00) << 8) | ((nValue & 0xFF000000) >> 24) | ((nValue & 0x00FF0000) >> 8);
        }
        public Int32 SWAPI32(Int32 nValue)
        {
            return (int)((((uint)nValue & 0x000000FF) << 24) | ((((uint)nValue) & 0x0000FF00) << 8) | (((uint)nValue & 0xFF000000) >> 24) | ((nValue & 0x00FF0000) >> 8));
        }
        /// <summary>
        /// Unlike BaseProtocol.SWAPFLOAT, this mirrors all 32 bits. Byte i moves to position
        /// length-1-i and bit b within it moves to bit 7-b, so a byte 0x01 comes out as 0x80.
        /// </summary>
        public float SWAPFLOAT(float val)
        {
            byte[] x = BitConverter.GetBytes(val);
            byte[] y = new byte[x.Length];
            for (var i = 0; i < x.Length; i++)
            {
                for (var b = 0; b < 8; ++b)
                {
                    // (x[i] >> b) % 2 extracts bit b as 0 or 1, and 128 >> b is the mask for bit
                    // 7-b.
                    y[x.Length - i - 1] |= (byte)((((x[i] >> b) % 2)) * (128 >> b));
                }
            }
            return BitConverter.ToSingle(y, 0);
        }
        #endregion

    }

}
