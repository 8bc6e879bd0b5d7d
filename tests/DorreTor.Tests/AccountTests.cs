/*
 * Checks that QQ and Weibo share answers, parsed into QQResult and SinaResult, report success, an
 * expired token and the message through the IResult calls ShareControl uses.
 */
using DorreTor.Module;
using DorreTor.OAuth;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The share providers' answers, as ShareControl reads them.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void ProviderAnswersTellSuccessExpiredTokenAndMessage()
        {
            IResult ok = JsonParser.Parse<QQResult>(@"{""ret"":0,""msg"":""ok""}");
            // For QQ, ret 0 succeeds and 100015 must count as an expired token, while another
            // nonzero ret such as 3 is a plain failure whose msg becomes the message.
            IResult expired = JsonParser.Parse<QQResult>(@"{""ret"":100015,""msg"":""expired""}");
            IResult failed = JsonParser.Parse<QQResult>(@"{""ret"":3,""msg"":""bad""}");
            Assert.True(ok.isSucceeded());
            Assert.True(!expired.isSucceeded() && expired.isTokenExpire());
            Assert.True(!failed.isSucceeded() && !failed.isTokenExpire());
            Assert.Equal("bad", failed.message());

            // For Weibo, an answer without error_code succeeds, 21332 counts as an expired token
            // and 20019 is a plain failure.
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
