namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Counts the finished items of a read or write and keeps its last status text.
    /// </summary>
    public class ProgressTracker
    {
        public long ItemCount { get; private set; }

        public long FinishedItems { get; private set; }

        public string Status { get; private set; }

        public void Init(long itemCount)
        {
            ItemCount = itemCount;
            FinishedItems = 0;
        }

        public void SetStatus(string status)
        {
            Status = status;
        }

        public void FinishedItem()
        {
            FinishedItems++;
        }

        public ProgressTracker CreateSubtracker()
        {
            return new ProgressTracker();
        }
    }
}
