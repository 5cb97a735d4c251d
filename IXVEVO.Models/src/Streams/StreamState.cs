using System.Threading;

namespace IXVEVO.Models.Streams
{
    /// <summary>
    /// Shared by the writer and the readers of one stream: the event is raised whenever data
    /// arrives, and Complete is set once the writer is done.
    /// </summary>
    public class StreamState
    {
        private readonly AutoResetEvent _streamStartedEvent = new AutoResetEvent(false);
        private volatile bool _complete;

        public bool Complete
        {
            get { return _complete; }
            set
            {
                _complete = value;
                _streamStartedEvent.Set();
            }
        }

        public WaitHandle StreamStartedEvent
        {
            get { return _streamStartedEvent; }
        }

        /// <summary>
        /// Wakes a reader waiting for data.
        /// </summary>
        public void DataWritten()
        {
            _streamStartedEvent.Set();
        }
    }
}
