/*
 * Declares cdecl P/Invoke entry points into CANbootloaderLib.dll. cblOpenCANInterface writes an
 * integer handle through its ref parameter, and every other function except cblInitCANbootloader,
 * cblMCUSetMemoryZones and DecryptHexencFile takes that handle as iCANInterfaceHandle. The
 * bootloader parameter and memory zone structs are passed by reference, so their sequential layout
 * must match the native definitions. Each function returns an int whose meaning is set by the
 * native library.
 */
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalreTor.Interface
{
    public class FwData
    {

        /// <summary>
        /// The struct is passed as a pointer to the caller's copy, and a ref struct is marshaled
        /// both in and out, so changes made by the library reach the caller.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblInitCANbootloader", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblInitCANbootloader(ref TBootloaderParameters ptBootloaderParameters);


        /// <summary>
        /// The five ushort arguments are passed through as numbers. On return, pCANInterfaceHandle
        /// holds the handle the other calls need.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblOpenCANInterface", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblOpenCANInterface(ushort uiCANFormat, ushort uiCANInterface, ushort uiDeviceNum, ushort uiChannelNum, ushort uiBaudRate, ref int pCANInterfaceHandle);

        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblCloseCANInterface", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblCloseCANInterface(int iCANInterfaceHandle);

        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblGetCANInterfaceStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblGetCANInterfaceStatus(int iCANInterfaceHandle);

        /// <summary>
        /// The three zones are passed by reference in the order code, data, config.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblMCUConnet", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblMCUConnet(int iCANInterfaceHandle, uint uiTimeOut, ref TMCUMemoryZone ptCode, ref TMCUMemoryZone ptData, ref TMCUMemoryZone ptConfig);


        /// <summary>
        /// The string is marshaled as a null-terminated ANSI string, which is the default CharSet
        /// for DllImport.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblLoadHEXFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblLoadHEXFile(int iCANInterfaceHandle, string pHEXFile);


        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblLoadHEXENCFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblLoadHEXENCFile(int iCANInterfaceHandle, char[] pHEXENCFile, char[] sTempFilePath);

        /// <summary>
        /// Each bool parameter is marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblUploadCode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblUploadCode(int iCANInterfaceHandle, bool bUpdateFlash, bool bUpdateEEPROM, bool bUpdateConfigs);

        /// <summary>
        /// The checksum comes back through the ref uint, not through the int return value.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblComputeMCUChecksum", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblComputeMCUChecksum(int iCANInterfaceHandle, ref uint pulMCUChecksum);

        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblComputeHostChecksum", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblComputeHostChecksum(int iCANInterfaceHandle, ref uint pulHostChecksum);

        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblRunMCU", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblRunMCU(int iCANInterfaceHandle);



        // Get Message From CAN


        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblReceiveRawCANMsg", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblReceiveRawCANMsg(int iCANInterfaceHandle, ref uint dwID, char[] b8DLC, char[] b8Data, uint u32Timeout);


        // This command is used for resetting CAN MSG

        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblResetCAN", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblResetCAN(int iCANInterfaceHandle);

        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblResetDrive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblResetDrive(int iCANInterfaceHandle, uint dwID);

        /// <summary>
        /// Takes the same three zone structs as cblMCUConnet, but without a handle.
        /// </summary>
        [DllImport("CANbootloaderLib.dll", EntryPoint = "cblMCUSetMemoryZones", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cblMCUSetMemoryZones(ref TMCUMemoryZone ptCode, ref TMCUMemoryZone ptData, ref TMCUMemoryZone ptConfig);

        [DllImport("CANbootloaderLib.dll", EntryPoint = "DecryptHexencFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DecryptHexencFile(char[] wcEncryptedFilePath, char[] wcTempFilePath);






    }
}
