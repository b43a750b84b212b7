/*
 * Describes how an asynchronous operation reports its outcome: AsyncFeedback exposes success,
 * error state and an ErrorMsg, and AsyncResult<T> adds taking the produced value. ErrorMsg pairs a
 * code with any payload and is built only through its static members.
 */
using System;
using CALTAVIA.Common;

namespace CALTAVIA.Worker.Yield
{
    public class ErrorMsg
    {
        public const string CODE_EXCEPTION = "EXCEPTION";

		public static readonly ErrorMsg DEF = new ErrorMsg("DEFAULT_ERROR", "默认错误");

		public string Code { get;private set; }
		public object Msg { get; private set; }

        public T MsgAs<T>()
        {
            // A wrong payload type throws InvalidCastException, and a null payload with a
            // value-type T throws on unboxing.
            return (T)Msg;
        }

        private ErrorMsg(string code, object msg)
		{
			Code = code;
			Msg = msg;
		}
	

		public static ErrorMsg ForCode(string code, object msg = null)
		{
			return new ErrorMsg(code, msg);
		}

        public static ErrorMsg ForException(Exception e)
        {
            return ForCode(CODE_EXCEPTION, e);
        }
    }

    /// <summary>
    /// 异步操作反馈、出错时可以通过此接口获取到出错的信息.
    /// </summary>
    public interface AsyncFeedback : Yieldable, Common.Cancelable
    {
        bool Successful { get;}
        bool Erring { get; }
        ErrorMsg ErrorMsg { get; }
    }

    /// <summary>
    /// 异步获取结果的接口.
    /// </summary>
    public interface AsyncResult<T> : AsyncFeedback
    {
        /// <summary>
        /// 获取执行结果
        /// </summary>
        /// <returns>The result.</returns>
        T TakeResult();
    }
}
