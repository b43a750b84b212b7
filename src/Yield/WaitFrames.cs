/*
 * Waits a given number of frames by counting OnFrame calls; cancelling finishes it early.
 */
namespace CALTAVIA.Worker.Yield
{
    public struct WaitFrames : Yieldable
    {
        uint totalFrames;
        uint currFrames;
        bool canceled;

        bool Yieldable.FinishJob { get { return false; } }

        bool Yieldable.Finished
        {
            get
            {
                if (canceled) return true;
                // For example, WaitFrames(2) finishes after the second OnFrame; WaitFrames(0) and
                // a default-constructed value finish at once.
                return currFrames >= totalFrames;
            }
        }

        bool Common.Cancelable.Canceled { get { return canceled; } }

        public WaitFrames(uint frames)
        {
            totalFrames = frames;
            currFrames = 0;
            canceled = false;
        }

        void Yieldable.OnYield(Job job, Worker worker)
        {
            // do nothing
        }

        void Yieldable.OnFrame(Job job, Worker worker)
        {
            ++currFrames;
        }

        void Common.Cancelable.Cancel()
        {
            canceled = true;
        }

        /// <summary>
        /// Being a struct, each operand is copied when combined, so the combined wait counts its
        /// own frames apart from the variables passed in.
        /// </summary>
        public static WaitAll operator &(WaitFrames a, WaitFrames b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(WaitFrames a, WaitFrames b)
        {
            return Jobs.WaitOne(a, b);
        }

        public static WaitAll operator &(WaitFrames a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(WaitFrames a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }
}
