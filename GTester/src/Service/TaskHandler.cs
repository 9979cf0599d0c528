/*
 * Wraps a worker thread together with settable status, error text and percent-done fields, and
 * Abort stops that thread when one was given.
 */
using System.Threading;

namespace GTester.Service
{
    public class TaskHandler
    {
        private Thread thread;

        internal TaskHandler(Thread thread)
        {
            this.thread = thread;
        }
        public TaskStatus TaskStatus { get; set; }
        
        public string Error { get; set; }
        
        public double PercentDone { set; get; }
        
        public void Abort()
        {
            if (thread != null)
                thread.Abort();
        }
    }
}
