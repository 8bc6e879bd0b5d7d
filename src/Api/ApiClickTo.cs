namespace DorreTor.Api
{
    /// <summary>
    /// Response shape for a click-through target: the app entry and the list of links.
    /// </summary>
    public class ApiClickto
    {
        /// <summary>
        /// Gets or sets the analyze.
        /// </summary>
        /// <value>
        /// The analyze.
        /// </value>
        public string analyze { get; set; }

        /// <summary>
        /// Gets or sets the apps.
        /// </summary>
        /// <value>
        /// The apps.
        /// </value>
        public ApiClicktoApp apps { get; set; }

        /// <summary>
        /// Gets or sets the urls.
        /// </summary>
        /// <value>
        /// The urls.
        /// </value>
        public ApiClicktoUrl[] urls { get; set; }
    }

    /// <summary>
    /// Store and desktop entries for the target app, as named by the service.
    /// </summary>
    public class ApiClicktoApp
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the windows store.
        /// </summary>
        /// <value>
        /// The windows store.
        /// </value>
        public string windows_store { get; set; }

        /// <summary>
        /// Gets or sets the windows application.
        /// </summary>
        /// <value>
        /// The windows application.
        /// </value>
        public string windows_app { get; set; }
    }

    /// <summary>
    /// One named link; key identifies the entry.
    /// </summary>
    public class ApiClicktoUrl
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>
        /// The link.
        /// </value>
        public string link { get; set; }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string key { get; set; }
    }


}
