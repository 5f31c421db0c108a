using System;
using System.Runtime.InteropServices;

namespace Peak.Can.Basic
{
    #region Enumerations

    /// <summary>
    /// Represents a PCAN-USB device
    /// </summary>
    public enum TPCANDevice : byte
    {
        // Undefined, unknown or not selected PCAN device value
        PCAN_NONE = 0x00,            
        // PCAN Non-Plug And Play devices. NOT USED WITHIN PCAN-Basic API
        PCAN_PEAKCAN = 0x01,         
        // PCAN-ISA Sja1000-Based devices
        PCAN_ISA = 0x02,              
        // PCAN-Dongle Sja1000-Based devices
        PCAN_DNG = 0x03,			  
        // PCAN-PCI, PCAN-cPCI, PCAN-miniPCI, etc Sja1000-Based devices
        PCAN_PCI = 0x04,             
        // PCAN-USB, PCAN-USB Pro Sja1000-Based devices
        PCAN_USB = 0x05,              
        // PCAN-PC/104, PCAN-PC/104-Plus Sja1000-Based devices
        PCAN_PCC = 0x06,              
    } ;

    /// <summary>
    /// Represents the type of PCAN hardware to be initialized
    /// </summary>
    public enum TPCANType : byte
    {
        // PCAN-ISA 82C200
        PCAN_TYPE_ISA = 0x01,           
        // PCAN-ISA SJA1000
        PCAN_TYPE_ISA_SJA = 0x09,           
        // PCAN-ISA SJA1000
        PCAN_TYPE_ISA_PHYTEC = 0x04,    
        // PCAN-Dongle 82C200
        PCAN_TYPE_DNG = 0x02,           
        // PCAN-Dongle EPP 82C200
        PCAN_TYPE_DNG_EPP = 0x03,       
        // PCAN-Dongle SJA1000
        PCAN_TYPE_DNG_SJA = 0x05,       
        // PCAN-Dongle EPP SJA1000
        PCAN_TYPE_DNG_SJA_EPP = 0x06,   
    } ;

    /// <summary>
    /// Represents the different types of message that can be sent or received on a PCAN bus
    /// </summary>
    [Flags] 
    public enum TPCANMessageType : byte
    {
        // The PCAN message is a CAN Standard Frame (11-bit identifier)
        PCAN_MESSAGE_STANDARD = 0x00,        
        // The PCAN message is a CAN Remote-Transfer-Request Frame
        PCAN_MESSAGE_RTR = 0x01,             
        // The PCAN message is a CAN Extended Frame (29-bit identifier)
        PCAN_MESSAGE_EXTENDED = 0x02,        
        // The PCAN message represents a PCAN status message;
        PCAN_MESSAGE_STATUS = 0x80,          
   
    } ;

    /// <summary>
    /// Represents the Bit-rate mode (Bit Rate or BTR0BTR1) for a PCAN channel
    /// </summary>
    public enum TPCANMode : byte
        
    {
        // Standard bit-rate mode
        PCAN_MODE_STANDARD = 0x00,          
         // Extended bit-rate mode;
        PCAN_MODE_EXTENDED = 0x02,          
    } ;

      #endregion

    #region Structures

    /// <summary>
    /// Represents a PCAN message
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TPCANMsg
    {
        // 11/29-bit message identifier
        public UInt32 ID;
        // Type of the message
        [MarshalAs(UnmanagedType.U1)]
        public TPCANMessageType MSGTYPE;
        // Data Length Code of the message (0..8)
        public byte LEN;
        // Data of the message (DATA[0]..DATA[7])
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] DATA;
        // Extended fields
        [MarshalAs(UnmanagedType.U2)]
        public ushort wIndex ;
        /// <summary>
        /// Fields after DATA are marshalled in declaration order with sequential layout. ID 4 +
        /// MSGTYPE 1 + LEN 1 + DATA 8 + wIndex 2 + two bytes + two ushorts 4 + arrValue 100 = 122
        /// bytes, padded to 124 for 4-byte alignment.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte u8SubIndex;
        /// <summary>
        /// Byte flag, marshalled as a single byte.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte u8IsReadMsg;
        /// <summary>
        /// Each ushort is marshalled as exactly 2 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public ushort nPageActive;
        [MarshalAs(UnmanagedType.U2)]
        public ushort nNumBytesRead;
        /// <summary>
        /// Marshalled inline as exactly 100 bytes, so the array should be allocated with 100
        /// elements before the struct is marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public byte[] arrValue;
    } ;

    /// <summary>
    /// Represents a timestamp of a received PCAN message
    /// Total Microseconds = micros + 1000 * millis + 0x100000000 * 1000 * millis_overflow
    /// </summary>
    public struct TPCANTimestamp
    {
        // Base-value: milliseconds: 0.. 2^32-1
        public UInt32 millis;            
        // Roll-arounds of millis
        public UInt16 millis_overflow;     
        // Microseconds: 0..999
        public UInt16 micros;              
    }

      #endregion
}
