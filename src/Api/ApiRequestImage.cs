using DorreTor.Data;

namespace DorreTor.Api
{
    /// <summary>
    /// Derives from NotifyBaseClass so top_hits changes can be pushed to bindings.
    /// </summary>
    public class ApiRequestImage : DorreTor.Data.NotifyBaseClass
    {
        /// <summary>
        /// Gets or sets the user_id.
        /// </summary>
        /// <value>
        /// The user_id.
        /// </value>
        public int user_id { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        public string content { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public string created { get; set; }

        /// <summary>
        /// Gets or sets the posts.
        /// </summary>
        /// <value>
        /// The posts.
        /// </value>
        public string posts { get; set; }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>
        /// The top.
        /// </value>
        public string top { get; set; }

        /// <summary>
        /// Gets or sets the name of the nick.
        /// </summary>
        /// <value>
        /// The name of the nick.
        /// </value>
        public string nick_name { get; set; }

        /// <summary>
        /// Gets or sets the face.
        /// </summary>
        /// <value>
        /// The face.
        /// </value>
        public string face { get; set; }

        /// <summary>
        /// Gets or sets the top_hits.
        /// </summary>
        /// <value>
        /// The top_hits.
        /// </value>
        public int top_hits { get; set; }

        /// <summary>
        /// Gets or sets the reply_num.
        /// </summary>
        /// <value>
        /// The reply_num.
        /// </value>
        public int reply_num { get; set; }

        /// <summary>
        /// Gets or sets the is_top.
        /// </summary>
        /// <value>
        /// The is_top.
        /// </value>
        public int is_top { get; set; }

        /// <summary>
        /// Gets or sets the tops.
        /// </summary>
        /// <value>
        /// The tops.
        /// </value>
        public ApiRequestImage[] tops { get; set; }
        /// <summary>
        /// Only top_hits is announced; the other fields do not raise change events.
        /// </summary>
        public void Notify()
        {
            this.Notify(p => p.top_hits);
        }
    }

    /// <summary>
    /// A page of posts plus a link for paging.
    /// </summary>
    public class ApiRequestImages
    {
        public ApiLink link { get; set; }
        public ApiRequestImage[] data { get; set; }
    }
    /// <summary>
    /// Same as the page shape, with the pinned posts and the api name added.
    /// </summary>
    public class ApiRequestImageChat
    {
        public string api { get; set; }
        public ApiRequestImage[] tops { get; set; }
        public ApiLink link { get; set; }
        public ApiRequestImage[] data { get; set; }
    }
}
