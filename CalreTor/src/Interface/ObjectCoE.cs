/*
 * Defines data layouts: an empty class, a record of SDO address fields, and two sequential structs
 * that FwData passes by reference to the bootloader library.
 */
using System;
using System.Runtime.InteropServices;

namespace CalreTor.Interface
{
    class ObjectCoE
    {
    }

    struct _OBJECT_SDO_
    {

        public UInt32 NodeId;
        public UInt16 Index;
        public Byte SubIdx;
        public UInt16 Lenght;


    }


    /// <summary>
    /// Sequential layout keeps the fields in declaration order, so the native side finds each one
    /// at the offset it expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TBootloaderParameters
    {
        public UInt32 uiBootID;
        public UInt32 uiEraseID;
        public UInt32 uiReadID;
        public UInt32 uiWriteID;
        public UInt32 uiNodeID;
        public UInt32 uiCheckSumID;
        public UInt32 uiRunID;
        /// <summary>
        /// By default bool is marshaled as a 4-byte BOOL, and that size fixes the offsets of the
        /// two address fields that follow it.
        /// </summary>
        public bool bUseID;
        public UInt32 ulBootloaderStartAddress;
        public UInt32 ulBootloaderEndAddress;

    } ;


    [StructLayout(LayoutKind.Sequential)]
    public struct TMCUMemoryZone
    {
        public UInt32 ulStartAddress;
        public UInt32 ulEndAddress;
        public int iInstructionsxRow;
        public int iRowsxSector;
        public int iAddressesxInstruction;
        public int iBytesxInstruction;

     }

}
