namespace DorreTor.Api
{
    /// <summary>
    /// Update info; version_code is the numeric value for comparing versions, version_name is for
    /// display only.
    /// </summary>
    public class ApiVersion
    {
        /// <summary>
        /// Gets or sets the version_code.
        /// </summary>
        /// <value>
        /// The version_code.
        /// </value>
        public int version_code { get; set; }

        /// <summary>
        /// Gets or sets the name of the version.
        /// </summary>
        /// <value>
        /// The name of the version.
        /// </value>
        public string version_name { get; set; }

        /// <summary>
        /// Gets or sets the client_id.
        /// </summary>
        /// <value>
        /// The client_id.
        /// </value>
        public int client_id { get; set; }

        /// <summary>
        /// Gets or sets the descripation.
        /// </summary>
        /// <value>
        /// The descripation.
        /// </value>
        public string descripation { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string download { get; set; }
    }

}
