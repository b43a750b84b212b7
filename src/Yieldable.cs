using CALTAVIA.Common;

namespace CALTAVIA.Worker
{
    /// <summary>
    /// Worker任务接口
    ///
    /// 此接口将逻辑相关的代码剥离出来,脚本层直接从此接口派生需要的任务类型。
    /// 每种需要实现的Worker任务应该实现此接口;
    ///
    /// 并且应该提供工厂方法,最好返回Job对象的使用包装类型，使调用者
    /// 不用显式使用RunJob，WaitAll，WaitOne等方法，看起来更自然。
    /// </summary>
    public interface Yieldable : Cancelable
    {
        /// <summary>
        /// 是否执行完成了,若true,Job将不会在继续执行
        /// </summary>
        bool FinishJob { get; }

        /// <summary>
        /// Whether this wait is over; FinishJob reports whether the whole job should also stop.
        /// </summary>
        bool Finished { get; }

        /// <summary>
        /// 当job交出控制权时调用.
        /// </summary>
        void OnYield(Job job, Worker worker);

        /// <summary>
        /// 当渲染帧开始时调用.
        /// </summary>
        void OnFrame(Job job, Worker worker);
    }
}
