namespace DorreTor.Api
{
    /// <summary>
    /// A wallpaper source switch and the ids it covers; data may be null.
    /// </summary>
    public class ApiSource
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ApiSource"/> is open.
        /// </summary>
        /// <value>
        ///   <c>true</c> if open; otherwise, <c>false</c>.
        /// </value>
        public bool open { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public int[] data { get; set; }
    }

    public class ApiSources
    {
        /// <summary>
        /// Gets or sets the local.
        /// </summary>
        /// <value>
        /// The local.
        /// </value>
        public ApiSource local { get; set; }

        /// <summary>
        /// Gets or sets the loved.
        /// </summary>
        /// <value>
        /// The loved.
        /// </value>
        public ApiSource loved { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        public ApiSource category { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ApiSources"/> class.
        /// </summary>
        public ApiSources()
        {
            // Defaults: local source on, loved and category off; only category starts with an
            // empty id array, so local and loved data start null.
            local = new ApiSource() { open = true };
            loved = new ApiSource() { open = false };
            category = new ApiSource() { open = false, data = new int[] { } };
        }
    }
}
