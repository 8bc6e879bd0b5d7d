using System.Collections.Generic;

namespace DorreTor.Api
{
    /// <summary>
    /// A named group of themes.
    /// </summary>
    public class ApiTheme
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public List<Theme> data { get; set; }
    }

}
