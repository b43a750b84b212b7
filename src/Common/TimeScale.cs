namespace CALTAVIA.Common
{
    /// <summary>
    /// The speed of scaled time; 1 unless the caller sets it.
    /// </summary>
    public static class TimeScale
    {
        private static volatile float mValue = 1f;

        public static float Value
        {
            get
            {
                return mValue;
            }
            set
            {
                mValue = value;
            }
        }
    }
}
