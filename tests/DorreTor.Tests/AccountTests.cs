using System;
using System.Linq;
using DorreTor.Module;
using DorreTor.OAuth;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The account as Auth keeps it ("config.oauth") and the share providers' answers and calls.
    /// </summary>
    public class AccountTests
    {
        const string Login = @"{""user_id"":7,""is_vip"":true,""cookie"":""t 7"",""oauth"":[
{""source"":""tencent"",""oauth_url"":""http://s/oauth?source=tencent"",""access_token"":""qq7"",""openid"":""o7"",""share"":[{""call"":""add_share"",""id"":1,""name"":""QQ""}]},
{""source"":""weibo"",""oauth_url"":""http://s/oauth?source=weibo"",""access_token"":""wb7"",""openid"":""u7"",""share"":[{""call"":""upload_url_text"",""id"":2,""name"":""Weibo""}]}]}";

        [Fact]
        public void UserDataSurvivesTheConfigOauthRoundTrip()
        {
            // Auth.update writes Settings.Set<string>("config.oauth", Encode<UserData>); LoadFromFile reads it back.
            var saved = JsonParser.Encode<string>(JsonParser.Encode<UserData>(JsonParser.Parse<UserData>(Login)));
            var data = JsonParser.Parse<UserData>(JsonParser.Parse<string>(saved));
            Assert.Equal(7, data.user_id);
            Assert.True(data.is_vip);
            Assert.Equal("t 7", data.cookie);
            Assert.Equal("http://s/oauth?source=weibo", data.oauth[1].oauth_url);
            Assert.Equal(2, data.oauth[1].share[0].id);
            // A logout answer reaches Auth.Logout through user_id -1.
            Assert.Equal(-1, JsonParser.Parse<UserData>(@"{""user_id"":-1}").user_id);
        }

        [Fact]
        public void ShareCallsNameMethodsAuthFindsOnTheirProviders()
        {
            var providers = new ISend[] { new QQ(), new Sina() }.ToDictionary(o => o.getKey());
            foreach (var o in JsonParser.Parse<UserData>(Login).oauth)
            {
                var i = providers[o.source];
                i.setOAuth(o);
                Assert.True(i.available());
                foreach (var p in o.share)
                {
                    Assert.NotNull(i.GetType().GetMethod(p.call, new[] { typeof(string), typeof(string), typeof(string), typeof(Action<IResult>) }));
                }
            }
        }

        [Fact]
        public void ProviderAnswersTellSuccessExpiredTokenAndMessage()
        {
            IResult ok = JsonParser.Parse<QQResult>(@"{""ret"":0,""msg"":""ok""}");
            IResult expired = JsonParser.Parse<QQResult>(@"{""ret"":100015,""msg"":""expired""}");
            IResult failed = JsonParser.Parse<QQResult>(@"{""ret"":3,""msg"":""bad""}");
            Assert.True(ok.isSucceeded());
            Assert.True(!expired.isSucceeded() && expired.isTokenExpire());
            Assert.True(!failed.isSucceeded() && !failed.isTokenExpire());
            Assert.Equal("bad", failed.message());

            IResult posted = JsonParser.Parse<SinaResult>(@"{""id"":1,""text"":""t""}");
            IResult invalid = JsonParser.Parse<SinaResult>(@"{""error_code"":""21332"",""error"":""invalid_access_token""}");
            IResult repeated = JsonParser.Parse<SinaResult>(@"{""error_code"":""20019"",""error"":""repeat""}");
            Assert.True(posted.isSucceeded());
            Assert.True(!invalid.isSucceeded() && invalid.isTokenExpire());
            Assert.True(!repeated.isSucceeded() && !repeated.isTokenExpire());
            Assert.Equal("repeat", repeated.message());
        }
    }
}
