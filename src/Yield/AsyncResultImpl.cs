/*
 * Holds the value of an asynchronous operation on top of the feedback state from
 * AsyncFeedbackImpl. Two waits can be combined with & into a WaitAll or with | into a WaitOne
 * through Jobs.
 */
namespace CALTAVIA.Worker.Yield
{
    public sealed class AsyncResultImpl<T> : AsyncFeedbackImpl, AsyncResult<T>
    {
        /// <summary>
        /// Kept as object so it can be volatile, which a field of unconstrained type T cannot be;
        /// an empty store reads back as default(T).
        /// </summary>
        volatile object mResult;

        /// <summary>
        /// TakeResult is implemented explicitly, so callers reach it through this interface-typed
        /// view.
        /// </summary>
        public AsyncResult<T> I { get { return this; } }
        public T Result { get { return mResult.IsNull() ? default(T) : (T)mResult; } }
        
        public AsyncResultImpl(T result = default(T))
        {
            mResult = result;
        }

        /// <summary>
        /// Hands the result over once: later takes read the cleared store as default(T), like Result.
        /// </summary>
        T AsyncResult<T>.TakeResult()
        {
            T ret = Result;
            mResult = null;
            return ret;
        }

        public void SetResult(T result)
        {
            mResult = result;
        }

        public void Succeed(T result)
        {
            // The value is stored before Succeed() so it is already in place once the operation
            // reports success.
            mResult = result;
            Succeed();
        }
        
        public static WaitAll operator &(AsyncResultImpl<T> a, AsyncResultImpl<T> b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(AsyncResultImpl<T> a, AsyncResultImpl<T> b)
        {
            return Jobs.WaitOne(a, b);
        }

        public static WaitAll operator &(AsyncResultImpl<T> a, Yieldable b)
        {
            return Jobs.WaitAll(a, b);
        }

        public static WaitOne operator |(AsyncResultImpl<T> a, Yieldable b)
        {
            return Jobs.WaitOne(a, b);
        }
    }
}
