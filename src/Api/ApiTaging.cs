namespace DorreTor.Api
{
    /// <summary>
    /// Tags grouped by owner: user tags and image tags.
    /// </summary>
    public class ApiTaging
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public ApiTag[] user { get; set; }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public ApiTag[] image { get; set; }
    }
}
