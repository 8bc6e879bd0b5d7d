/*
 * Plain data classes for API responses: an echo message with a numeric type, a time-bounded image
 * entry with two LoadImage records, and an app entry whose key is derived from its image.
 */
using DorreTor.Module;
using System.Runtime.Serialization;

namespace DorreTor.Api
{
    public class ApiEcho
    {
        public const int TYPE_NONE = 0;
        public const int TYPE_ALERT = 1;
        public const int TYPE_TOAST = 2;

        public string data
        {
            get;
            set;
        }

        /// <summary>
        /// Plain int: the TYPE_ constants name 0 to 2, but nothing here limits it to them.
        /// </summary>
        public int type
        {
            get;
            set;
        }
    }

    public class ApiLoadImage
    {

        public long stime;
        public long etime;
        public string link;
        public string view;
        public string number;
        public LoadImage heng;
        public LoadImage shu;
    }

    public class LoadImage
    {
        public string url;
        public int size;
    }

    public class ApiExchangeApp
    {
        public string name;
        public string windows_store;
        public string windows_app;
        public string image;
        public string click;
        public string view;
        public string analyze;

        /// <summary>
        /// Recomputed from image on each read via Common.UserMd5 with "x2", while IgnoreDataMember
        /// keeps it out of data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
        public string key
        {
            get
            {
                return Common.UserMd5(this.image, "x2");
            }
        }

    }
}
