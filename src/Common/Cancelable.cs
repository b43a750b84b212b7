namespace CALTAVIA.Common
{
    /// <summary>
    /// Something that can be cancelled once started.
    /// </summary>
    public interface Cancelable
    {
        bool Canceled { get; }

        void Cancel();
    }
}
