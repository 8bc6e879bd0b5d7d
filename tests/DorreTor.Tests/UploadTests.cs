/*
 * Checks that the upload tab's answers parse into a list of ApiArtist and into ApiResult, and that
 * Common.ConvertFileToMemory returns a file's full contents. It also checks that this conversion
 * gives null once the file is gone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorreTor.Api;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The upload tab's answers as HistoryPage and UploadPage read them, and the file reading its pages rest on.
    /// </summary>
    public class UploadTests
    {
        [Fact]
        public void HistoryAnswerParsesIntoApiArtists()
        {
            // The first record has an empty number and allow_delete true, and the second has
            // "0002" and false, so both states of each field are covered.
            var list = JsonParser.Parse<List<ApiArtist>>(@"[{""group_id"":3,""image"":""http://s/upload/3.jpg"",""delete"":""http://s/del"",""allow_delete"":true,""status"":""审核中"",""details"":""标签：山"",""number"":""""},
{""group_id"":2,""image"":""http://s/upload/2.jpg"",""delete"":""http://s/del"",""allow_delete"":false,""status"":""已通过"",""details"":""d"",""number"":""0002""}]");
            Assert.Equal(2, list.Count);
            Assert.Equal(3, list[0].group_id);
            Assert.Equal("http://s/del", list[0].delete);
            Assert.True(list[0].allow_delete);
            Assert.Equal("标签：山", list[0].details);
            // An empty JSON string has to stay an empty string, not become null.
            Assert.Equal(string.Empty, list[0].number);
            Assert.False(list[1].allow_delete);
            Assert.Equal("0002", list[1].number);
            Assert.Equal("http://s/upload/2.jpg", list[1].image);
        }

        [Fact]
        public void UploadAnswerTellsSuccessByStateZero()
        {
            // The state value alone tells success (0) from failure (1); info carries the message
            // that can be shown.
            Assert.Equal(0, JsonParser.Parse<ApiResult>(@"{""state"":0,""info"":""上传成功，请等待审核。"",""count"":7}").state);
            var failed = JsonParser.Parse<ApiResult>(@"{""state"":1,""info"":""没有收到图片"",""count"":0}");
            Assert.Equal(1, failed.state);
            Assert.Equal("没有收到图片", failed.info);
        }

        [Fact]
        public void ConvertFileToMemoryGivesTheWholeFileFromItsStartAndNullForNoFile()
        {
            // ReadyPage and UploadPage decode each picked picture from this stream.
            var file = Path.GetTempFileName();
            // (byte)o wraps every 256 values, so for example index 300 holds 44; the file's length
            // and byte order are both checked.
            var bytes = Enumerable.Range(0, 20000).Select(o => (byte)o).ToArray();
            File.WriteAllBytes(file, bytes);
            using (var stream = Common.ConvertFileToMemory(file))
            {
                Assert.Equal(0, stream.Position);
                // The cast assumes the returned stream is a MemoryStream; ToArray returns every
                // byte whatever the position.
                Assert.Equal(bytes, ((MemoryStream)stream).ToArray());
            }
            File.Delete(file);
            // The same path after deletion gives null rather than an exception.
            Assert.Null(Common.ConvertFileToMemory(file));
        }
    }
}
