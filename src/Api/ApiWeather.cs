namespace DorreTor.Api
{
    /// <summary>
    /// Weather response; every value arrives as a string, temperatures included, so parse before
    /// doing arithmetic.
    /// </summary>
    public class ApiWeather
    {
        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>
        /// The city.
        /// </value>
        public string city { get; set; }

        /// <summary>
        /// Gets or sets the GMT_date.
        /// </summary>
        /// <value>
        /// The GMT_date.
        /// </value>
        public string gmt_date { get; set; }

        /// <summary>
        /// Gets or sets the pub_date.
        /// </summary>
        /// <value>
        /// The pub_date.
        /// </value>
        public string pub_date { get; set; }

        /// <summary>
        /// Current conditions, with the day's low and high.
        /// </summary>
        public class Condition
        {
            /// <summary>
            /// Gets or sets the low.
            /// </summary>
            /// <value>
            /// The low.
            /// </value>
            public string low { get; set; }

            /// <summary>
            /// Gets or sets the high.
            /// </summary>
            /// <value>
            /// The high.
            /// </value>
            public string high { get; set; }

            /// <summary>
            /// Gets or sets the temp.
            /// </summary>
            /// <value>
            /// The temp.
            /// </value>
            public string temp { get; set; }

            /// <summary>
            /// Gets or sets the image.
            /// </summary>
            /// <value>
            /// The image.
            /// </value>
            public string image { get; set; }

            /// <summary>
            /// Gets or sets the text.
            /// </summary>
            /// <value>
            /// The text.
            /// </value>
            public string text { get; set; }

            /// <summary>
            /// Gets or sets the wind.
            /// </summary>
            /// <value>
            /// The wind.
            /// </value>
            public string wind { get; set; }

            /// <summary>
            /// Gets or sets the humidity.
            /// </summary>
            /// <value>
            /// The humidity.
            /// </value>
            public string humidity { get; set; }
        }

        /// <summary>
        /// Sunrise and sunset times as text.
        /// </summary>
        public class Sun
        {
            /// <summary>
            /// Gets or sets the sunrise.
            /// </summary>
            /// <value>
            /// The sunrise.
            /// </value>
            public string sunrise { get; set; }

            /// <summary>
            /// Gets or sets the sunset.
            /// </summary>
            /// <value>
            /// The sunset.
            /// </value>
            public string sunset { get; set; }
        }

        /// <summary>
        /// Air quality; info and time describe the reading.
        /// </summary>
        public class Aqi
        {
            /// <summary>
            /// Gets or sets the aqi.
            /// </summary>
            /// <value>
            /// The aqi.
            /// </value>
            public string aqi { get; set; }

            /// <summary>
            /// Gets or sets the pm2_5.
            /// </summary>
            /// <value>
            /// The pm2_5.
            /// </value>
            public string pm2_5 { get; set; }

            /// <summary>
            /// Gets or sets the quality.
            /// </summary>
            /// <value>
            /// The quality.
            /// </value>
            public string quality { get; set; }

            /// <summary>
            /// Gets or sets the information.
            /// </summary>
            /// <value>
            /// The information.
            /// </value>
            public string info { get; set; }
            /// <summary>
            /// Gets or sets the time.
            /// </summary>
            /// <value>
            /// The time.
            /// </value>
            public string time { get; set; }
        }
        /// <summary>
        /// Gets or sets the condition.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        public Condition condition { get; set; }

        /// <summary>
        /// Gets or sets the sun.
        /// </summary>
        /// <value>
        /// The sun.
        /// </value>
        public Sun sun { get; set; }

        /// <summary>
        /// Gets or sets the aqi.
        /// </summary>
        /// <value>
        /// The aqi.
        /// </value>
        public Aqi aqi { get; set; }
    }
    /// <summary>
    /// A node in the city tree; childs holds sub-cities and may be null for a leaf.
    /// </summary>
    public class ApiCity
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string id { get; set; }

        public string name { get; set; }

        /// <summary>
        /// Gets or sets the childs.
        /// </summary>
        /// <value>
        /// The childs.
        /// </value>
        public System.Collections.Generic.List<ApiCity> childs { get; set; }
        /// <summary>
        /// Full display name of the city.
        /// </summary>
        public string full { get;  set; }
    }
}
