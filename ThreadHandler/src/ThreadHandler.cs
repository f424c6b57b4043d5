using System.Threading;

namespace ThreadHandler {
    public class ThreadHandler {
        // Points to a thread which is created at the constructor
        private readonly Thread _thread;

        // Constructs the thread with the given thread function.
        public ThreadHandler(string name,  ThreadStart func) {
            // A null func throws ArgumentNullException here.
            _thread = new Thread(func);

            // Name the thread for easier debugging
            _thread.Name = name;

            // Don't keep the process running if the main thread finishes
            _thread.IsBackground = true;

            // Initial thread priority is normal
            _thread.Priority = ThreadPriority.Normal;
        }

        // Changes the scheduling priority of the thread which points to the current ThreadHandler object
        public void SetThreadPriority(ThreadPriority priority) {
            // Allowed before Start; throws ThreadStateException once the thread has finished.
            _thread.Priority = priority;
        }

        // This function wakes the thread and passes the control to the thread
        public void Start() {
            // Callable once; a second Start throws ThreadStateException because a Thread cannot be
            // restarted.
            _thread.Start();
        }
    }
}
