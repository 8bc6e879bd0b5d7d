/*
 * Checks that JsonParser.Parse turns the three start-up answers into ApiInit, ApiRoot and ApiHome,
 * and that unusable answers come back as null instead of throwing. The first test parses a
 * well-formed sample of each answer and spot-checks fields down through nested objects and arrays;
 * the second feeds in mistyped values, an empty string and an HTML page, and expects null each
 * time.
 */
using DorreTor.Api;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The start chain's three answers (init, index, home) as Welcome reads them.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// A verbatim string, so each doubled quote is one quote in the JSON; the {kw}, {id} and
        /// {key} placeholders are plain text, and the test expects them back unexpanded.
        /// </summary>
        const string Index = @"{""echo_message"":{""data"":""hi"",""type"":1},""home"":""http://s/home"",""tryluck"":""http://s/luck"",
""theme"":[{""name"":""t"",""api"":""http://s/theme"",""pic"":""http://s/t.jpg"",""url"":""http://s/t.themepack"",""size"":12}],
""imagehelp"":{""api"":""http://s/ih""},""tag"":{""cloud"":""http://s/cloud"",""search"":""http://s/ts?kw={kw}"",""image"":""http://s/ti?kw={kw}"",""image2"":""http://s/ti2?kw={kw}""},
""more"":{""version"":""http://s/v"",""number_download"":""http://s/n?id={id}"",""showinfo"":""http://s/i?key={key}"",""auto_wallpaper"":""http://s/auto"",""background"":{""image"":""http://s/bg.jpg""}},
""user"":{""init"":""http://s/ui"",""login"":""http://s/login"",""love"":""http://s/love"",""auto_wallpaper_options"":""http://s/opt""},
""browse"":[{""id"":""category"",""name"":""分类"",""api"":""http://s/cat""},{""id"":""special"",""name"":""专题"",""api"":""http://s/sp""}]}";

        [Fact]
        public void StartAnswersParseIntoTheProgramsModels()
        {
            // Only device_id and model_id are asserted, so the remaining fields only need to parse
            // without error.
            var init = JsonParser.Parse<ApiInit>(@"{""device_id"":42,""rotate"":1,""expires"":3600,""model_id"":7,""bizhi_width"":1920,""bizhi_height"":1080}");
            Assert.Equal(42, init.device_id);
            Assert.Equal(7, init.model_id);

            var root = JsonParser.Parse<ApiRoot>(Index);
            Assert.Equal("http://s/home", root.home);
            Assert.Equal("hi", root.echo_message.data);
            // Reaches into the first element of the theme array, so the theme list must come back
            // filled and in order.
            Assert.Equal("http://s/t.themepack", root.theme[0].url);
            Assert.Equal("http://s/ts?kw={kw}", root.tag.search);
            // Two levels deep, through more and then background.
            Assert.Equal("http://s/bg.jpg", root.more.background.image);

            // The record's number is the zero-padded string "0003" while group_id is a JSON
            // number, so the model has to accept both kinds.
            var home = JsonParser.Parse<ApiHome>(@"{""special"":[{""name"":""s"",""detail"":""http://s/d""}],
""data"":[{""group_id"":3,""number"":""0003"",""key"":""k3"",""image"":{""small"":""http://s/3s.jpg"",""big"":""http://s/3b.jpg"",""original"":""http://s/3.jpg""}}],
""link"":{""next"":""http://s/home?p=2""}}");
            Assert.Equal("k3", home.data[0].key);
            Assert.Equal("http://s/3b.jpg", home.data[0].image.big);
            Assert.Equal("http://s/home?p=2", home.link.next);
            Assert.Equal("http://s/d", home.special[0].detail);
        }

        [Fact]
        public void AWronglyTypedOrMissingAnswerParsesAsNull()
        {
            // Welcome retries on null: a null int, a string for an object, no answer at all.
            Assert.Null(JsonParser.Parse<ApiInit>(@"{""device_id"":null}"));
            // data should be an array of records; a plain string there makes the whole answer
            // null.
            Assert.Null(JsonParser.Parse<ApiHome>(@"{""data"":""none""}"));
            Assert.Null(JsonParser.Parse<ApiRoot>(""));
            // Text that is not JSON at all, such as an error page, also yields null.
            Assert.Null(JsonParser.Parse<ApiRoot>("<html>error</html>"));
        }
    }
}
