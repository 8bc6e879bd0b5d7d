/*
 * Keeps one error report as JSON in the settings folder and later posts it to a server.
 * WriteToTempFile replaces the file with a new report. FromTempFile reads it back.
 * SendMessageAsync runs SendMessage on a BackgroundWorker, which posts the UUID, version and
 * content as a form to Url. The file is deleted only when the server's reply has a positive state,
 * so a failed send leaves the report on disk for a later retry.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using DorreTor.Api;

namespace DorreTor.Module
{
    public class ErrorInfomation
    {
        [IgnoreDataMember]
        public static string Path { get { return System.IO.Path.Combine(Folder.SettingsFolder, "dorretor.log"); } }

        /// <summary>
        /// Any exception, such as a corrupt or locked file, is swallowed, so the caller sees null
        /// just as when no file exists.
        /// </summary>
        public static ErrorInfomation FromTempFile()
        {
            try
            {
                if (File.Exists(Path))
                {
                    using (var stream = new FileStream(Path, FileMode.Open, FileAccess.Read))
                    {
                        var serializer = new DataContractJsonSerializer(typeof(ErrorInfomation));
                        return serializer.ReadObject(stream) as ErrorInfomation;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// There is no try/catch here, so IO or serialization errors reach the caller.
        /// </summary>
        public static void WriteToTempFile(string url, string uuid, string version, string content)
        {
            if (File.Exists(Path))
            {
                File.Delete(Path);
            }
            using (var stream = new FileStream(Path, FileMode.Create, FileAccess.Write))
            {
                var serializer = new DataContractJsonSerializer(typeof(ErrorInfomation));
                serializer.WriteObject(stream, new ErrorInfomation() { Url = url, UUID = uuid, Version = version, Content = content });
            }
        }

        /// <summary>
        /// The boolean from SendMessage arrives in RunWorkerCompletedEventArgs.Result. When
        /// complate is null, the result is discarded.
        /// </summary>
        public void SendMessageAsync(RunWorkerCompletedEventHandler complate)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                e.Result = this.SendMessage();
            };
            if (complate != null)
            {
                worker.RunWorkerCompleted += complate;
            }
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns false when offline, on any exception (including a null UUID, Version or Content
        /// reaching EscapeDataString), or when the reply does not deserialize.
        /// </summary>
        bool SendMessage()
        {
            var result = false;
            try
            {
                if (Win32Api.IsInternetConnected)
                {
                    // Escaping keeps an '&' or '=' inside Content from splitting into extra form
                    // fields.
                    var postData = string.Format("uuid={0}&version={1}&content={2}", Uri.EscapeDataString(this.UUID),
                    Uri.EscapeDataString(this.Version), Uri.EscapeDataString(this.Content));
                    var data = Encoding.UTF8.GetBytes(postData);
                    var webRequest = Http.Create(Url);
                    // The timeout is in milliseconds, so 15000 is 15 seconds.
                    webRequest.Timeout = 15000;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    // This is the UTF-8 byte count, which differs from the string length for
                    // non-ASCII content.
                    webRequest.ContentLength = data.Length;
                    using (var streamWriter = webRequest.GetRequestStream())
                    {
                        streamWriter.Write(data, 0, data.Length);
                    }
                    var response = webRequest.GetResponse() as HttpWebResponse;

                    using (var stream = response.GetResponseStream())
                    {
                        var serializer = new DataContractJsonSerializer(typeof(ApiResult));
                        var apiResult = serializer.ReadObject(stream) as ApiResult;
                        if (apiResult != null)
                        {
                            result = apiResult.state > 0;
                        }
                    }
                    response.Close();
                }
                if (result)
                {
                    // Deleting only after success keeps the report available to FromTempFile for a
                    // retry.
                    File.Delete(Path);
                }
            }
            catch { }
            return result;
        }

        public string Url { get; set; }
        public string UUID { get; set; }
        public string Version { get; set; }
        public string Content { get; set; }
    }
}
