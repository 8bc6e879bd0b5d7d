/*
 * Parses the answers behind the main page's tabs and the request board into their models, and
 * drives the shared HttpDownloader.Current queue through DownloaderData, cancelling, a retry after
 * a failure, and a save and load. All the downloader tests use that one queue and clean up after
 * themselves, because leftover entries would show up in later checks on Queue, Data or IsTasking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The main page's tabs and the pages they open: their answers and the rules under them.
    /// </summary>
    public class MainPageTests
    {
        [Fact]
        public void TabAnswersParseIntoTheProgramsModels()
        {
            // browse "category", "special", tag.cloud, tag.image2 / number lookup, Theme.api, more.version.
            var categories = JsonParser.Parse<List<ApiCategory>>(@"[{""name"":""风景"",""url"":""http://s/c7"",""icon"":""http://s/7.png"",""tid"":7,""selected"":true}]");
            Assert.Equal("http://s/c7", categories[0].url);
            Assert.True(categories[0].tid == 7 && categories[0].selected);

            var specials = JsonParser.Parse<ApiSpecials>(@"{""data"":[{""name"":""专题"",""detail"":""http://s/sp1""}],""link"":{""next"":""http://s/sps?p=1""}}");
            Assert.Equal("http://s/sp1", specials.data[0].detail);
            Assert.Equal("http://s/sps?p=1", specials.link.next);

            Assert.Equal("http://s/t", JsonParser.Parse<List<ApiTag>>(@"[{""name"":""猫"",""url"":""http://s/t""}]")[0].url);

            // A list answer carries its type, items with three image sizes, related tags, paging
            // links and clickto; link.next is the next page's address.
            var list = JsonParser.Parse<ApiList>(@"{""name"":""猫"",""type"":""list"",""word"":""猫"",""description"":""d"",
""data"":[{""group_id"":5,""key"":""k5"",""image"":{""small"":""http://s/5s.jpg"",""big"":""http://s/5b.jpg"",""original"":""http://s/5.jpg""}}],
""tags"":[{""name"":""狗"",""url"":""http://s/dog""}],""link"":{""self"":""http://s/l"",""next"":""http://s/l?p=2""},""clickto"":[{""urls"":[{""name"":""看"",""link"":""http://s/u""}]}]}");
            Assert.Equal("list", list.type);
            Assert.Equal("http://s/5b.jpg", list.data[0].image.big);
            Assert.Equal("http://s/dog", list.tags[0].url);
            Assert.Equal("http://s/l?p=2", list.link.next);
            // Search and Specials take their ads from the first page's clickto (SubjectViewModel.RequestAd).
            Assert.Equal("http://s/u", list.clickto[0].urls[0].link);

            var theme = JsonParser.Parse<ApiTheme>(@"{""name"":""t"",""data"":[{""name"":""a"",""api"":""http://s/ta"",""pic"":""http://s/a.jpg"",""url"":""http://s/a.themepack"",""size"":12}]}");
            Assert.Equal("http://s/a.themepack", theme.data[0].url);

            var version = JsonParser.Parse<ApiVersion>(@"{""version_code"":34,""version_name"":""3.4"",""client_id"":1004,""descripation"":""新"",""download"":""http://s/setup.exe""}");
            Assert.Equal(34, version.version_code);
            Assert.Equal("http://s/setup.exe", version.download);
        }

        [Fact]
        public void RequestBoardAnswersParseIntoTheProgramsModels()
        {
            // Each board post carries its thread address (posts), a top address and the top_hits
            // and reply_num counts; link.next points at the next page.
            var board = JsonParser.Parse<ApiRequestImages>(@"{""link"":{""next"":""http://s/ih?p=2""},""data"":[{""user_id"":3,""content"":""求猫"",""created"":""今天"",
""posts"":""http://s/posts?id=1"",""top"":""http://s/top?id=1"",""nick_name"":""n"",""top_hits"":4,""reply_num"":2,""is_top"":0}]}");
            Assert.Equal("http://s/top?id=1", board.data[0].top);
            Assert.Equal(4, board.data[0].top_hits);
            Assert.Equal("http://s/ih?p=2", board.link.next);

            // api holds the thread's own address, tops lists posts kept apart from data, and an
            // empty link object must still parse.
            var chat = JsonParser.Parse<ApiRequestImageChat>(@"{""api"":""http://s/post?id=1"",""tops"":[{""content"":""置顶""}],""data"":[{""content"":""有""}],""link"":{}}");
            Assert.Equal("http://s/post?id=1", chat.api);
            Assert.Equal("置顶", chat.tops[0].content);

            var result = JsonParser.Parse<ApiResult>(@"{""state"":0,""count"":5,""info"":""ok""}");
            Assert.True(result.state == 0 && result.count == 5);
        }

        [Fact]
        public void RequestThreadRefreshWhileAPageLoadsKeepsTheThread()
        {
            // Busy stands for the next page still loading.
            var thread = new RequestImageChatData { Url = "http://localhost/posts?id=1", Busy = true };
            thread.Data.Add(new ApiRequestImage { content = "有" });
            thread.Reset();
            Assert.Single(thread.Data);
        }

        [Fact]
        public void DownloaderPageFollowsTheQueueAndItsCancel()
        {
            // Nothing listens on port 1: the operations stay queued until cancelled.
            Func<HttpOperation> create = () => HttpDownloader.Current.Create(new Uri("http://127.0.0.1:1/" + Guid.NewGuid() + ".jpg"), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg"));
            // before is created ahead of Load and added after it, so Load must take in operations
            // already queued and keep following new ones.
            var before = create();
            var data = new DownloaderData();
            data.Load();
            var added = create();
            Assert.Contains(before, data.Data);
            Assert.Contains(added, data.Data);

            // Cancelling must take the operation out of both the downloader's Queue and the page's
            // Data.
            HttpDownloader.Current.Cancel(before);
            Assert.DoesNotContain(before, data.Data);
            Assert.DoesNotContain(before, HttpDownloader.Current.Queue);

            // After Unload the page stops following the queue, so an operation created afterwards
            // must not appear in Data.
            data.Unload();
            var after = create();
            Assert.Empty(data.Data);
            HttpDownloader.Current.Cancel(added);
            HttpDownloader.Current.Cancel(after);
        }

        [Fact]
        public void AFailedDownloadStartsAgainWhenItsAddressIsAskedForAgain()
        {
            // The detail page's download button asks again for a picture whose download failed.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Answers exactly one request with 404, or returns false if none arrives within 10
            // seconds, so each call proves the downloader sent one more request.
            Func<bool> answerNotFound = () =>
            {
                var pending = listener.BeginGetContext(null, null);
                if (!pending.AsyncWaitHandle.WaitOne(10000)) return false;
                var context = listener.EndGetContext(pending);
                context.Response.StatusCode = 404;
                context.Response.Close();
                return true;
            };
            var uri = new Uri(prefix + Guid.NewGuid() + ".jpg");
            var op = HttpDownloader.Current.Create(uri, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg"));
            try
            {
                Assert.True(answerNotFound());
                // Waits up to 10 seconds (100 × 100 ms) for the operation to be marked Failed
                // after the 404.
                for (int i = 0; i < 100 && !op.Failed; i++) Thread.Sleep(100);

                // Asking again for the same address and target must return the same operation and
                // send a new request, which the second answerNotFound must receive.
                Assert.Same(op, HttpDownloader.Current.Create(uri, op.Taget));
                Assert.True(answerNotFound());
            }
            finally
            {
                // Cancelling in finally keeps the operation out of the shared queue even when an
                // assert fails.
                HttpDownloader.Current.Cancel(op);
                listener.Close();
            }
        }

        [Fact]
        public void UnfinishedDownloadsAreSavedAtExitAndRestartedOnceAtTheNextStart()
        {
            // App saves the queue on exit and loads it at the next start (same class: one queue at a time).
            var op = HttpDownloader.Current.Create(new Uri("http://127.0.0.1:1/" + Guid.NewGuid() + ".jpg"), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg"), HttpOperation.HttpOperationType.Wallpaper);
            op.Thumb = "http://s/9s.jpg";
            // After Save stores the pending operation, nothing is expected to be running.
            HttpDownloader.Current.Save();
            Assert.False(HttpDownloader.Current.IsTasking);

            HttpDownloader.Current.Load();
            // Load must bring back exactly one operation, with its Uri, Taget, Thumb and HttpType.
            var back = Assert.Single(HttpDownloader.Current.Queue);
            Assert.Equal(op.Uri, back.Uri);
            Assert.Equal(op.Taget, back.Taget);
            Assert.Equal("http://s/9s.jpg", back.Thumb);
            Assert.Equal(HttpOperation.HttpOperationType.Wallpaper, back.HttpType);

            HttpDownloader.Current.Cancel(back);
            // With the restored operation cancelled, a second Load must start nothing, so the
            // saved queue runs only once.
            HttpDownloader.Current.Load();
            Assert.False(HttpDownloader.Current.IsTasking);
        }
    }
}
