namespace WelraTra.Plots.Numerics
{
    /// <summary>
    /// Collects the minimum and maximum of the samples of one channel that fall into one resample point.
    /// (ExplorerPlugins' RawDataExplorationCache holds a private bucket of the same shape.)
    /// </summary>
    internal sealed class Bucket
    {
        public int Minimum;
        public int Maximum;
        public int CurrentBucketCount;

        public Bucket()
        {
            this.ResetBucket();
        }

        /// <summary>
        /// Empties the bucket: no sample counted, minimum and maximum ready for the next sample.
        /// </summary>
        public void ResetBucket()
        {
            this.Minimum = int.MaxValue;
            this.Maximum = int.MinValue;
            this.CurrentBucketCount = 0;
        }

        /// <summary>
        /// Empties the bucket (as <see cref="ResetBucket"/>).
        /// </summary>
        public void Clear()
        {
            this.ResetBucket();
        }

        /// <summary>
        /// Empties the bucket (as <see cref="ResetBucket"/>).
        /// </summary>
        public void ClearValue()
        {
            this.ResetBucket();
        }
    }
}
