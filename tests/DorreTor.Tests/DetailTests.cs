/*
 * Parses detail and tag answers into ApiDetail, ApiItem and ApiTaging, checks that
 * SubjectViewModel.RequestAd turns clickto entries into ad rows without duplicates, and checks
 * that ImageHelper.handle tells a file's image format from its first bytes. One Detail string
 * feeds two models, so both must keep parsing it.
 */
using System.Collections.Generic;
using System.IO;
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// Detail's answers (item detail, tags) and the rules its buttons rest on.
    /// </summary>
    public class DetailTests
    {
        /// <summary>
        /// Carries the fields of both readers at once: number, tags, share, group_id and
        /// user.addtag for ApiDetail, and key and user.love for ApiItem.
        /// </summary>
        const string Detail = @"{""name"":""n"",""key"":""k9"",""number"":""0009"",""dlview"":"""",""love_count"":4,""group_id"":9,
""image"":{""big"":""http://s/9b.jpg"",""original"":""http://s/9.jpg"",""small"":""http://s/9s.jpg""},
""tags"":[{""name"":""海"",""url"":""http://s/list?tag=1""}],""share"":{""url"":""http://s/p/9"",""pic"":""http://s/9s.jpg"",""api"":""http://s/share""},
""user"":{""love"":{""status"":true,""create"":""http://s/love/c"",""remove"":""http://s/love/r""},""addtag"":""http://s/tag?id=9""},
""counts"":{""loved"":""4"",""share"":""1"",""down"":""7"",""puzzle"":""0""}}";

        [Fact]
        public void DetailAndTagAnswersParseIntoTheProgramsModels()
        {
            // InfoData (number, tags), ShareControl (share), DetailTaging (user, group_id) read ApiDetail.
            var d = JsonParser.Parse<ApiDetail>(Detail);
            Assert.Equal("0009", d.number);
            Assert.Equal("http://s/list?tag=1", d.tags[0].url);
            Assert.Equal("http://s/share", d.share.api);
            Assert.Equal("http://s/tag?id=9", d.user.addtag);
            Assert.Equal(9, d.group_id);

            // ApiItem.fav reads the same answer as an ApiItem for the love urls.
            var item = JsonParser.Parse<ApiItem>(Detail);
            Assert.Equal("k9", item.key);
            Assert.Equal("http://s/love/r", item.user.love.remove);
            Assert.Equal("4", item.Loved);

            var taging = JsonParser.Parse<ApiTaging>(@"{""user"":[{""name"":""我的""}],""image"":[{""name"":""海"",""url"":""http://s/t""},{""name"":""天""}]}");
            Assert.Equal("我的", taging.user[0].name);
            Assert.Equal(2, taging.image.Length);
        }

        [Fact]
        public void ClicktoBecomesTheAdsOfDetailAndInfoWithoutRepeats()
        {
            // One clickto entry with an app and one url gives three ad rows: the store link built
            // from windows_store, then windows_app, then the url row with its key, each row
            // carrying the entry's analyze address.
            var clickto = JsonParser.Parse<List<ApiClickto>>(@"[{""analyze"":""http://s/a"",""apps"":{""name"":""App"",""windows_store"":""pfn"",""windows_app"":""http://s/app""},
""urls"":[{""name"":""看看"",""link"":""http://s/u"",""key"":""u1""}]}]");
            var ad = new List<AdData>();
            // A second call with the same answer must still leave 3 rows, not 6, and a null
            // clickto must return false and leave the list empty.
            Assert.True(SubjectViewModel.RequestAd(ad, clickto));
            // Detail asks again each time the ad shows: the list must not grow.
            Assert.True(SubjectViewModel.RequestAd(ad, clickto));
            Assert.Equal(3, ad.Count);
            Assert.Equal("ms-windows-store:PDP?PFN=pfn", ad[0].Link);
            Assert.Equal("http://s/app", ad[1].Link);
            Assert.Equal("u1", ad[2].Key);
            Assert.All(ad, a => Assert.Equal("http://s/a", a.Analyze));
            Assert.False(SubjectViewModel.RequestAd(ad, null));
            Assert.Empty(ad);
        }

        [Fact]
        public void DownloadsWithoutExtensionAreToldByTheirFirstBytes()
        {
            // ConvertImageToJpeg copies a JPEG and re-encodes the rest; an unreadable file is null.
            var file = Path.GetTempFileName();
            try
            {
                // The header bytes of a JPEG and of a RIFF/WEBP file must be recognised without an
                // extension, and HTML text must give Unknown.
                File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10 });
                Assert.Equal(ImageType.Jepg, ImageHelper.handle(file).format);
                File.WriteAllBytes(file, System.Text.Encoding.ASCII.GetBytes("RIFF\0\0\0\0WEBPVP8 "));
                Assert.Equal(ImageType.Webp, ImageHelper.handle(file).format);
                File.WriteAllText(file, "<html>404</html>");
                Assert.Equal(ImageType.Unknown, ImageHelper.handle(file).format);
            }
            finally
            {
                File.Delete(file);
            }
            // Once the file is deleted, handle must return null rather than throw.
            Assert.Null(ImageHelper.handle(file));
        }
    }
}
