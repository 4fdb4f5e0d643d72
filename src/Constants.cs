/*
 * Names and size of the shared memory block, events and mutex used to exchange event data between
 * processes.
 */
using System;

namespace OlbConnector
{
    static class Constants
    {
        public const Int32 DataSharedMemorySize = 0x2800;   //  10240
        public const string DataSharedMemoryName = "Global\\CbEventInfo";
        public const string BackupEventName = "Global\\CbEventData";
        public const string CommandEventName = "CBCommandEvent";
        public const string SharedMemoryMutexName = "Global\\CbEventMutex";
    }
}
