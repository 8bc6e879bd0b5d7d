/*
 * Wraps DataContractJsonSerializer to turn JSON from a stream, string or URL into T, and T back
 * into JSON. Every method swallows exceptions and returns default(T), an empty string or nothing
 * instead.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;

namespace DorreTor.Module
{
    /// <summary>
    /// 用于处理JSON对象的序列化.
    /// 使用 System.Runtime.Serialization.Json 的 DataContractJsonSerializer
    /// </summary>
    public class JsonParser
    {
        public static T Parse<T>(Stream stream)
        {
            try
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
                return (T)jsonSerializer.ReadObject(stream);
            }
            catch { }
            return default(T);
        }

        public static T Parse<T>(string jsonString)
        {
            try
            {
                // Null or empty input skips the serializer and falls through to default(T).
                if (!string.IsNullOrEmpty(jsonString))
                {
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
                    {
                        DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(T));
                        return (T)jsonSerializer.ReadObject(ms);
                    }
                }
            }
            catch { }
            return default(T);
        }

        public static void Encode<T>(Stream stream, T obj)
        {
            try
            {
                DataContractJsonSerializer seria = new DataContractJsonSerializer(typeof(T));
                // The stream is left open and positioned after the written JSON.
                seria.WriteObject(stream, obj);
            }
            catch { }
        }

        public static string Encode<T>(T obj)
        {
            try
            {
                DataContractJsonSerializer seria = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream())
                {
                    seria.WriteObject(ms, obj);
                    // WriteObject leaves the position at the end, so without rewinding ReadToEnd
                    // would return an empty string.
                    ms.Seek(0, SeekOrigin.Begin);
                    using (StreamReader stream = new StreamReader(ms))
                    {
                        return stream.ReadToEnd();
                    }
                }
            }
            catch { }
            return string.Empty;
        }

        public static void ParseUrl<T>(string url, Action<T> action)
        {
      try
      {
        // The try covers only the GetAsync call; malformed JSON reaching the callback still
        // invokes action, with default(T).
        Http.GetAsync(url, (json) =>
        {
          action(Parse<T>(json));
        });
      }
      catch { }
        }

        public static T ParseUrlSync<T>(string url)
        {
            try
            {
                // A failed request and a failed parse both end as default(T), so callers cannot
                // tell them apart.
                return Parse<T>(Http.Get(url));
            }
            catch { }
            return default(T);
        }
    }
}
