/*
 * Contract for a panel that holds a queue of TPCANMsg frames, targets one node id, reports whether
 * it is active, and can be shown, hidden, entered or left.
 */
using Peak.Can.Basic;
using System;


namespace CalreTor.Interface
{
    interface IPanel 
    {
         TPCANMsg DeQueueData();

         void AddtoQueue(TPCANMsg fr);

         void ClearQueue();

         int GetNumberSendFrame();

         void StopCommandAndHidePanel();
         void ShowCmdPanel();

         void SetNodeId(UInt32 NodeId);

         void EnterPanel();

        void ExitPanel();
        Boolean isPanelActive();

        void ClearAllData();

        void FunctionRaisesEvent(ushort nCode);

    }
}
