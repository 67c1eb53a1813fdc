namespace CommonLibStandard
{
    /// <summary>
    /// Options for download operations
    /// </summary>
    public class DownloadOptions
    {
        /// <summary>
        /// Optional bucket name
        /// </summary>
        public string BucketName { get; set; }
    }
}
