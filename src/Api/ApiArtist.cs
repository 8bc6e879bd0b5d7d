namespace DorreTor.Api
{
    /// <summary>
    /// Response shape for one artist entry; the field names match the service's JSON keys and must
    /// not be renamed.
    /// </summary>
    public class ApiArtist
    {
        /// <summary>
        /// Gets or sets the group_id.
        /// </summary>
        /// <value>
        /// The group_id.
        /// </value>
        public int group_id { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public string image { get; set; }

        /// <summary>
        /// Gets or sets the delete.
        /// </summary>
        /// <value>
        /// The delete.
        /// </value>
        public string delete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow delete].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow delete]; otherwise, <c>false</c>.
        /// </value>
        public bool allow_delete { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string status { get; set; }

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        public string details { get; set; }

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public string number { get; set; }
    }
}
