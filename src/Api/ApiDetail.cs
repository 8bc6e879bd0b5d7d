/*
 * Property bags for one item's detail answer, with no logic of their own. ApiDetail gathers the
 * other types: image sizes in ApiImage, share strings in ApiShare, the user's love state in
 * ApiItemUser wrapping ApiLove, and totals in ApiCounts.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
    public class ApiDetail
    {
        public string name { get; set; }

        public string key { get; set; }

        public string number { get; set; }

        public string dlview { get; set; }

        /// <summary>
        /// An int, while the totals in ApiCounts, loved among them, are held as strings.
        /// </summary>
        public int love_count { get; set; }

        public int group_id { get; set; }

        public ApiImage image { get; set; }

        public List<ApiTag> tags { get; set; }

        public ApiShare share { get; set; }

        public ApiItemUser user { get; set; }

        public ApiCounts counts { get; set; }
    }
    public class ApiImage
    {
        public string big { get; set; }

        public string original { get; set; }

        public string small { get; set; }
    }
    public class ApiShare
    {
        public string url { get; set; }

        public string pic { get; set; }

        public string api { get; set; }
    }
    public class ApiLove
    {
        /// <summary>
        /// Only status is a flag; create and remove are kept as strings.
        /// </summary>
        public bool status { get; set; }

        public string create { get; set; }

        public string remove { get; set; }
    }
    public class ApiItemUser
    {
        public ApiLove love { get; set; }

        public string addtag { get; set; }
    }
    public class ApiCounts
    {
        public string loved { get; set; }

        public string share { get; set; }

        public string down { get; set; }

        public string puzzle { get; set; }
    }
}
