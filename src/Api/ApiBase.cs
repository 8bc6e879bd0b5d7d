namespace DorreTor.Api
{
    /// <summary>
    /// Shared root for responses that may carry an echo message from the service.
    /// </summary>
    public class ApiBase
    {
        /// <summary>
        /// Gets or sets the echo_message.
        /// </summary>
        /// <value>
        /// The echo_message.
        /// </value>
        public ApiEcho echo_message { get; set; }
    }

}
