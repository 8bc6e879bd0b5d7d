namespace DorreTor.Api
{
    /// <summary>
    /// Sync status, message and the items to sync.
    /// </summary>
    public class ApiSync
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ApiSync"/> is sync.
        /// </summary>
        /// <value>
        ///   <c>true</c> if sync; otherwise, <c>false</c>.
        /// </value>
        public bool sync { get; set; }

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string info { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public ApiSyncItem[] data { get; set; }
    }

    /// <summary>
    /// One sync entry, a key with its URL.
    /// </summary>
    public class ApiSyncItem
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string key { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string url { get; set; }
    }
}
