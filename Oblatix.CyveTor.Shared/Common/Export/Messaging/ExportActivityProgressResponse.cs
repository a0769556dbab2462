namespace Oblatix.CyveTor.Common.Export.Messaging
{
    /// <summary>
    /// Export progress as CurrentProgress out of MaximumProgress, for example 3 of 10.
    /// </summary>
    public class ExportActivityProgressResponse
    {
        public ExportActivityProgressResponse(int currentProgress, int maximumProgress)
        {
            CurrentProgress = currentProgress;
            MaximumProgress = maximumProgress;
        }

        public int CurrentProgress { get; }
        public int MaximumProgress { get; }
    }
}
