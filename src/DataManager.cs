/*
 * Publishes session events to another process through a named shared-memory block, a named mutex
 * and a named auto-reset event, so Init must run before SendSessionEvent. Each event overwrites
 * the previous one at the start of the view; it is written under the mutex and then signalled.
 * Uninitialize releases whatever Init created.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace OlbConnector
{
    // Sends session events to the parent program (see README).
    class DataManager
    {
        private readonly string _sharedMemoryName;
        private readonly int _size;
        private readonly int _offset;
        private MemoryMappedFile _sharedMemory;
        private MemoryMappedViewAccessor _view;
        private EventWaitHandle _event;
        private Mutex _mutex;

        public DataManager(string sharedMemoryName, int size, int offset)
        {
            _sharedMemoryName = sharedMemoryName;
            _size = size;
            _offset = offset;
        }

        public void Init(string eventName, string mutexName)
        {
            _sharedMemory = MemoryMappedFile.CreateOrOpen(_sharedMemoryName, _size);
            // The view starts _offset bytes into the block and runs to its end, so position 0 in
            // writes is byte _offset of the mapping.
            _view = _sharedMemory.CreateViewAccessor(_offset, _size - _offset);
            _event = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
            _mutex = new Mutex(false, mutexName);
        }

        public void Uninitialize()
        {
            _mutex?.Dispose();
            _event?.Dispose();
            _view?.Dispose();
            _sharedMemory?.Dispose();
        }

        public void SendSessionEvent(SessionProgress progress, long processed, long total)
        {
            // A shorter record leaves bytes of an earlier, longer one after its NUL, so readers
            // must stop at the first NUL.
            byte[] data = Encoding.Unicode.GetBytes("{\"progress\": \"" + progress + "\", \"processed\": " + processed + ", \"total\": " + total + "}\0");
            _mutex.WaitOne();
            _view.WriteArray(0, data, 0, data.Length);
            _mutex.ReleaseMutex();
            _event.Set();
        }
    }
}
