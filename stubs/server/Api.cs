// Stand-in for the DorreTor server: the JSON answers of <script>.php?a=<action>, in the shapes
// the client's Api models read, and the weather feed's bing.php.
using System.Text;
using System.Text.Json;

namespace DorreTor.StubServer
{
    public static class Api
    {
        static readonly Random Random = new Random();

        public static object Handle(Call c, string action)
        {
            switch (action)
            {
                case "initparam":
                    return Init(c);
                case "index":
                    return Index(c);
                case "analyze":
                    return Result(0);
                case "home":
                    return Home(c);
                case "lucky":
                    return List(c, "lucky", Catalogue.Items.OrderBy(o => Random.Next()).Take(Catalogue.PageSize), "试试手气", paged: false);
                case "auto":
                    return List(c, "auto", AutoSource(c).OrderBy(o => Random.Next()), "自动换壁纸", paged: false);
                case "categories":
                    return Catalogue.Categories.Select(o => new { name = o.Value, url = c.Url("category&tid=" + o.Key), icon = Small(c, Catalogue.Items.First(i => i.Tid == o.Key)), tid = o.Key, selected = false }).ToList();
                case "category":
                    return List(c, "category&tid=" + c.Int("tid"), Catalogue.Items.Where(o => o.Tid == c.Int("tid")), Catalogue.Categories.GetValueOrDefault(c.Int("tid")));
                case "specials":
                    return Specials(c);
                case "special":
                    return Topic(c, Catalogue.Topics.FirstOrDefault(o => o.Number == c.Value("id")));
                case "ranking":
                    return c.Value("by") == "loved"
                        ? List(c, "ranking&by=loved", Catalogue.Items.OrderByDescending(o => o.Loved), "收藏排行")
                        : List(c, "ranking&by=down", Catalogue.Items.OrderByDescending(o => o.Down), "下载排行");
                case "tags":
                    // The cloud gives another handful each time it is asked; a keyword gives every match.
                    return c.Value("kw") == null
                        ? Catalogue.AllTags().OrderBy(o => Random.Next()).Take(10).Select(o => Tag(c, o)).ToList()
                        : Catalogue.AllTags().Where(o => o.Contains(c.Value("kw"))).Select(o => Tag(c, o)).ToList();
                case "search":
                    return Search(c);
                case "themes":
                    return Themes(c);
                case "number":
                    return Number(c);
                case "showinfo":
                    return Detail(c, Catalogue.Items.FirstOrDefault(o => o.Key == c.Value("key")));
                case "love_create":
                case "love_remove":
                    return Love(c, Catalogue.ItemById(c.Int("id")), action == "love_create");
                case "user_init":
                    return Pages.UserData(c, c.User);
                case "loved":
                    return List(c, "loved", c.User == null ? new List<Item>() : c.User.Loved.AsEnumerable().Reverse().Select(Catalogue.ItemById), "我的收藏");
                case "addtag":
                    return AddTag(c, Catalogue.ItemById(c.Int("id")));
                case "share":
                    return Share(c, Catalogue.ItemById(c.Int("id")));
                case "sync_state":
                case "sync":
                    // Nobody is a VIP member here (the goods page answers unpaid): the sync is refused.
                    return new { sync = false, info = c.User == null ? "请先登录" : "本功能只有VIP会员才能使用。", data = new object[0] };
                case "auto_options":
                    return AutoOptions(c);
                case "version":
                    return new { version_code = 33, version_name = "3.3", client_id = 1004, descripation = "当前已是最新版本。", download = string.Empty };
                case "loadimage":
                    return Splash(c, 0);
                case "advert_welcome":
                    return Splash(c, Catalogue.Items.Count / 2);
                case "exchange_apps":
                    return new object[0];
                case "feedback":
                    return Keep(c, Catalogue.Feedback, Result(1, "请输入反馈内容"), Result(0, "谢谢您的反馈。"));
                case "error":
                    return Keep(c, Catalogue.Reports, Result(0, "出错报告为空"), Result(1, "已收到出错报告"));
                case "board":
                case "board_new":
                case "board_posts":
                case "board_reply":
                    return Board(c, action);
                case "artist_upload":
                case "artist_history":
                case "artist_delete":
                    return Artist(c, action);
                case "puzzle_score":
                    return PuzzleBest(c);
                case "puzzle_play":
                    return PuzzlePlayed(c);
            }
            return null;
        }

        static object Result(int state, string info = null, int count = 0)
        {
            return new { state, info = info ?? string.Empty, count };
        }

        public static byte[] Wallpaper(Item item)
        {
            return Media.Picture(1920, 1080, item.Color);
        }

        /// <summary>
        /// Every wallpaper of a category as a slide show.
        /// </summary>
        public static byte[] ThemePack(int tid)
        {
            var items = Catalogue.Items.Where(o => o.Tid == tid).ToList();
            if (items.Count == 0) return null;
            var theme = new StringBuilder()
                .AppendLine("[Theme]").AppendLine("DisplayName=" + Catalogue.Categories[tid] + "合集").AppendLine()
                .AppendLine("[Control Panel\\Desktop]").AppendLine(string.Format("Wallpaper=%ThemeDir%DesktopBackground\\{0}.jpg", items[0].Number))
                .AppendLine("TileWallpaper=0").AppendLine("WallpaperStyle=10").AppendLine()
                .AppendLine("[Slideshow]").AppendLine("Interval=1800000").AppendLine("Shuffle=0").AppendLine("ImagesRootPath=%ThemeDir%DesktopBackground").AppendLine()
                .AppendLine("[VisualStyles]").AppendLine("Path=%ResourceDir%\\Themes\\Aero\\Aero.msstyles").AppendLine("ColorStyle=NormalColor").AppendLine("Size=NormalSize").AppendLine()
                .AppendLine("[MasterThemeSelector]").AppendLine("MTSM=DABJDKT").ToString();
            var files = new List<(string, byte[])> { ("DorreTor.theme", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(theme)).ToArray()) };
            files.AddRange(items.Select(o => ("DesktopBackground\\" + o.Number + ".jpg", Wallpaper(o))));
            return Media.Cabinet(files);
        }

        static string Small(Call c, Item item)
        {
            return c.Image(320, 180, item.Color);
        }

        /// <summary>
        /// The full-size picture, counted as a download when fetched.
        /// </summary>
        static string Down(Call c, Item item)
        {
            return c.Base + "/down/" + item.Key + ".jpg";
        }

        static object Tag(Call c, string name)
        {
            return new { name, url = c.Url("search&kw=" + Uri.EscapeDataString(name)) };
        }

        static Dictionary<string, object> Item(Call c, Item item)
        {
            return new Dictionary<string, object>
            {
                ["group_id"] = item.Id,
                ["number"] = item.Number,
                ["key"] = item.Key,
                ["detail"] = c.Url("showinfo&key=" + item.Key),
                ["image"] = new { big = c.Image(1280, 720, item.Color), original = Down(c, item), small = Small(c, item) },
                ["share"] = new { url = Down(c, item), pic = c.Image(1280, 720, item.Color), api = c.Url("share&id=" + item.Id) },
                ["user"] = new
                {
                    love = new { status = c.User != null && c.User.Loved.Contains(item.Id), create = c.Url("love_create&id=" + item.Id), remove = c.Url("love_remove&id=" + item.Id) },
                    addtag = c.Url("addtag&id=" + item.Id),
                },
                ["counts"] = new { loved = item.Loved.ToString(), share = item.Share.ToString() },
            };
        }

        /// <summary>
        /// An ApiList page: p is the page, link.next is absent on the last one.
        /// </summary>
        static Dictionary<string, object> List(Call c, string action, IEnumerable<Item> items, string name, string type = "image", bool paged = true)
        {
            var all = items.Where(o => o != null).ToList();
            int p = paged ? Math.Max(0, c.Int("p")) : 0;
            var page = paged ? all.Skip(p * Catalogue.PageSize).Take(Catalogue.PageSize) : all;
            return new Dictionary<string, object>
            {
                ["name"] = name ?? string.Empty,
                ["type"] = type,
                ["data"] = page.Select(o => Item(c, o)).ToList(),
                ["link"] = new
                {
                    self = c.Url(action + (paged ? "&p=" + p : string.Empty)),
                    next = !paged ? c.Url(action) : (p + 1) * Catalogue.PageSize < all.Count ? c.Url(action + "&p=" + (p + 1)) : null,
                },
            };
        }

        static Dictionary<string, object> WithWord(Dictionary<string, object> list, Call c, string word)
        {
            list["word"] = word ?? string.Empty;
            list["tags"] = Catalogue.AllTags().Where(o => !string.IsNullOrEmpty(word) && o.Contains(word)).Select(o => Tag(c, o)).ToList();
            return list;
        }

        static object Init(Call c)
        {
            long device;
            if (!long.TryParse(c.Value("device_id"), out device) || device <= 0) device = ++Catalogue.Devices;
            int width = c.Int("bizhi_width"), height = c.Int("bizhi_height");
            return new { device_id = device, model_id = 1, bizhi_width = width > 0 ? width : 1920, bizhi_height = height > 0 ? height : 1080 };
        }

        static object Index(Call c)
        {
            return new
            {
                home = c.Url("home"),
                tryluck = c.Url("lucky"),
                theme = Catalogue.Categories.Select(o => new { name = o.Value + "主题", api = c.Url("themes&tid=" + o.Key) }).ToList(),
                imagehelp = new { api = c.Url("board") },
                tag = new { cloud = c.Url("tags"), search = c.Url("tags&kw={kw}"), image = c.Url("search&kw={kw}"), image2 = c.Url("search&kw={kw}") },
                more = new
                {
                    version = c.Url("version"),
                    loadimage = c.Url("loadimage"),
                    advert_welcome = c.Url("advert_welcome"),
                    exchange_apps = c.Url("exchange_apps"),
                    number_download = c.Url("number&id={id}"),
                    showinfo = c.Url("showinfo&key={key}"),
                    feedback = c.Url("feedback"),
                    imagehelp = c.Url("board_new"),
                    artist_history = c.Url("artist_history"),
                    artist_upload = c.Url("artist_upload"),
                    auto_wallpaper = c.Url("auto"),
                    background = new { image = c.Image(1920, 1080, 0x2C3E50) },
                },
                user = new
                {
                    init = c.Url("user_init"),
                    login = c.Url("login"),
                    account = c.Url("account"),
                    register = c.Url("register"),
                    goods = c.Url("goods"),
                    love = c.Url("loved"),
                    sync_state = c.Url("sync_state"),
                    sync = c.Url("sync"),
                    auto_wallpaper_options = c.Url("auto_options"),
                },
                game = new
                {
                    puzzle = new
                    {
                        @event = new { get_score = c.Url("puzzle_score"), set_score = c.Url("puzzle_play") },
                        get_score = c.Url("puzzle_score"),
                        set_score = c.Url("puzzle_play"),
                    },
                },
                browse = new[]
                {
                    new { id = "category", name = "分类", api = c.Url("categories") },
                    new { id = "special", name = "专题", api = c.Url("specials") },
                    new { id = "download_ranking", name = "下载排行", api = c.Url("ranking&by=down") },
                    new { id = "love_ranking", name = "收藏排行", api = c.Url("ranking&by=loved") },
                },
            };
        }

        static object Home(Call c)
        {
            var list = List(c, "home", Catalogue.Items.AsEnumerable().Reverse(), "最新");
            list["special"] = Catalogue.Topics.Select(o => new { name = o.Name, detail = c.Url("special&id=" + o.Number) }).ToList();
            return list;
        }

        static object Specials(Call c)
        {
            int p = Math.Max(0, c.Int("p"));
            return new
            {
                data = Catalogue.Topics.Skip(p * Catalogue.PageSize).Take(Catalogue.PageSize).Select(o => new { name = o.Name, detail = c.Url("special&id=" + o.Number) }).ToList(),
                link = new { self = c.Url("specials&p=" + p), next = (p + 1) * Catalogue.PageSize < Catalogue.Topics.Count ? c.Url("specials&p=" + (p + 1)) : null },
            };
        }

        static object Topic(Call c, Topic topic)
        {
            if (topic == null) return new { };
            var list = List(c, "special&id=" + topic.Number, topic.Items.Select(o => Catalogue.ItemById(11800000 + o)), topic.Name, "list");
            list["description"] = topic.Description;
            return list;
        }

        static object Search(Call c)
        {
            var kw = c.Value("kw") ?? string.Empty;
            var items = Catalogue.Items.Where(o => kw.Length > 0 && (o.Name.Contains(kw) || o.Number == kw || o.Tags.Any(t => t.Contains(kw))));
            return WithWord(List(c, "search&kw=" + Uri.EscapeDataString(kw), items, kw), c, kw);
        }

        static object Themes(Call c)
        {
            int tid = c.Int("tid");
            var first = Catalogue.Items.FirstOrDefault(o => o.Tid == tid);
            if (first == null) return new { };
            return new { name = Catalogue.Categories[tid], data = new[] { new { name = Catalogue.Categories[tid] + "合集", pic = Small(c, first), url = c.Base + "/theme/" + tid + ".themepack" } } };
        }

        /// <summary>
        /// A wallpaper's number gives a one-item list; a topic's number gives the topic ("list").
        /// </summary>
        static object Number(Call c)
        {
            var id = (c.Value("id") ?? string.Empty).Trim();
            var item = Catalogue.Items.FirstOrDefault(o => o.Number == id);
            if (item != null) return List(c, "number&id=" + id, new[] { item }, item.Name);
            return Topic(c, Catalogue.Topics.FirstOrDefault(o => o.Number == id));
        }

        static object Detail(Call c, Item item)
        {
            if (item == null) return new { };
            var detail = Item(c, item);
            detail["tags"] = item.Tags.Select(o => Tag(c, o)).ToList();
            return detail;
        }

        /// <summary>
        /// state 1 when done, count is the new loved count.
        /// </summary>
        static object Love(Call c, Item item, bool create)
        {
            if (item == null) return Result(0, "没有这张壁纸");
            if (c.User == null) return Result(0, "请先登录");
            if (create && !c.User.Loved.Contains(item.Id))
            {
                c.User.Loved.Add(item.Id);
                item.Loved++;
            }
            else if (!create && c.User.Loved.Remove(item.Id))
            {
                item.Loved--;
            }
            return Result(1, create ? "添加收藏成功" : "取消收藏成功", item.Loved);
        }

        static object AddTag(Call c, Item item)
        {
            if (item == null) return new { };
            var mine = c.User == null ? new List<string>() : c.User.Tags.GetValueOrDefault(item.Id) ?? new List<string>();
            if (!c.IsPost)
            {
                return new { user = mine.Select(o => Tag(c, o)).ToList(), image = item.Tags.Select(o => Tag(c, o)).ToList() };
            }
            var word = (c.Value("word") ?? string.Empty).Trim();
            if (word.Length == 0) return Result(1, "标签不能为空");
            if (!item.Tags.Contains(word)) item.Tags.Add(word);
            if (c.User != null && !mine.Contains(word))
            {
                mine.Insert(0, word);
                c.User.Tags[item.Id] = mine;
            }
            return Result(0, "添加成功", item.Tags.Count);
        }

        /// <summary>
        /// share.api: counts a share of the item through one of the share targets user_init hands out.
        /// </summary>
        static object Share(Call c, Item item)
        {
            if (item == null) return Result(1, "没有这张壁纸");
            if (c.Int("source_id") != Pages.QQ && c.Int("source_id") != Pages.Weibo) return Result(1, "不支持的分享方式");
            item.Share++;
            return Result(0, "分享成功", item.Share);
        }

        /// <summary>
        /// Keeps a posted content (feedback, crash reports); a blank one is refused.
        /// </summary>
        static object Keep(Call c, List<string> kept, object refused, object done)
        {
            var content = (c.Value("content") ?? string.Empty).Trim();
            if (content.Length == 0) return refused;
            kept.Add(content);
            return done;
        }

        /// <summary>
        /// Splash pictures and welcome ads: today's catalogue picture and tomorrow's (the first one
        /// first days into the year), each shown for its local day in Unix seconds (UTC).
        /// </summary>
        static List<object> Splash(Call c, int first)
        {
            long today = new DateTimeOffset(DateTime.Today).ToUnixTimeSeconds();
            return Enumerable.Range(0, 2).Select(day =>
            {
                var item = Catalogue.Items[(DateTime.Today.DayOfYear + first + day) % Catalogue.Items.Count];
                object Image(int width, int height) => new { url = c.Image(width, height, item.Color), size = Media.Picture(width, height, item.Color).Length };
                return (object)new
                {
                    stime = today + day * 86400,
                    etime = today + (day + 1) * 86400,
                    link = Down(c, item),
                    view = c.Url("analyze"),
                    number = item.Number,
                    heng = Image(1920, 1080),
                    shu = Image(1080, 1920),
                };
            }).ToList();
        }

        class Source
        {
            public bool open { get; set; }
            public int[] data { get; set; }
        }

        class Sources
        {
            public Source local { get; set; } = new Source { open = true };
            public Source loved { get; set; } = new Source { open = false };
            public Source category { get; set; } = new Source { open = false, data = new int[0] };
        }

        /// <summary>
        /// Saved or posted sources, with every part the client reads present.
        /// </summary>
        static Sources ReadSources(string json)
        {
            Sources sources = null;
            try
            {
                sources = JsonSerializer.Deserialize<Sources>(json ?? "null");
            }
            catch (JsonException)
            {
            }
            sources ??= new Sources();
            sources.local ??= new Source { open = true };
            sources.loved ??= new Source();
            sources.category ??= new Source();
            sources.category.data ??= new int[0];
            return sources;
        }

        /// <summary>
        /// The user's saved auto-change sources (GET), or saves the posted options (POST).
        /// </summary>
        static object AutoOptions(Call c)
        {
            if (!c.IsPost) return ReadSources(c.User?.Options);
            if (c.User == null) return Result(1, "请先登录");
            c.User.Options = JsonSerializer.Serialize(ReadSources(c.Value("options")));
            return Result(0, "上传完毕");
        }

        /// <summary>
        /// The pictures auto-change picks from: the loved ones and chosen categories of the sources
        /// it sends (else the user's saved ones), or the whole catalogue when they name none.
        /// </summary>
        static List<Item> AutoSource(Call c)
        {
            var pool = new List<Item>();
            var json = c.Value("options") ?? c.User?.Options;
            if (json != null)
            {
                var sources = ReadSources(json);
                if (sources.loved.open && c.User != null) pool.AddRange(c.User.Loved.Select(Catalogue.ItemById));
                if (sources.category.open) pool.AddRange(Catalogue.Items.Where(o => sources.category.data.Contains(o.Tid)));
            }
            return pool.Count > 0 ? pool.Distinct().ToList() : Catalogue.Items;
        }

        static object PostJson(Call c, Post post)
        {
            return new
            {
                user_id = post.User == null ? 0 : post.User.Id,
                content = post.Content,
                created = post.Created.ToString("yyyy-MM-dd HH:mm"),
                posts = c.Url("board_posts&id=" + (post.Parent == 0 ? post.Id : post.Parent)),
                top = c.Url("board_reply&id=" + post.Id),
                nick_name = post.User == null ? "游客" : post.User.Name,
                face = c.Image(64, 64, 0x888888),
                top_hits = post.Tops,
                reply_num = Catalogue.Posts.Count(o => o.Parent == post.Id),
            };
        }

        /// <summary>
        /// The request board: board (the requests), board_new (post one: state 1 when posted, as
        /// the client reads more.imagehelp), board_posts (a request and its replies), board_reply
        /// (reply, or top=1 for the post it names: state 0 when done).
        /// </summary>
        static object Board(Call c, string action)
        {
            int p = Math.Max(0, c.Int("p"));
            var post = Catalogue.Posts.FirstOrDefault(o => o.Id == c.Int("id"));
            switch (action)
            {
                case "board":
                    var requests = Catalogue.Posts.Where(o => o.Parent == 0).OrderByDescending(o => o.Id).ToList();
                    return new
                    {
                        link = new { self = c.Url("board&p=" + p), next = (p + 1) * Catalogue.PageSize < requests.Count ? c.Url("board&p=" + (p + 1)) : null },
                        data = requests.Skip(p * Catalogue.PageSize).Take(Catalogue.PageSize).Select(o => PostJson(c, o)).ToList(),
                    };
                case "board_new":
                    var content = (c.Value("content") ?? string.Empty).Trim();
                    if (content.Length == 0) return Result(0, "内容不能为空");
                    Catalogue.AddPost(0, c.User, content);
                    return Result(1, "发布成功");
                case "board_posts":
                    if (post == null) return new { };
                    var replies = Catalogue.Posts.Where(o => o.Parent == post.Id).ToList();
                    var page = replies.Skip(p * Catalogue.PageSize).Take(Catalogue.PageSize).Select(o => PostJson(c, o)).ToList();
                    if (p == 0) page.Insert(0, PostJson(c, post));
                    return new
                    {
                        api = c.Url("board_reply&id=" + post.Id),
                        link = new { self = c.Url("board_posts&id=" + post.Id + "&p=" + p), next = (p + 1) * Catalogue.PageSize < replies.Count ? c.Url("board_posts&id=" + post.Id + "&p=" + (p + 1)) : null },
                        data = page,
                    };
                default:
                    if (post == null) return Result(1, "帖子不存在");
                    if (c.Value("top") == "1")
                    {
                        post.Tops++;
                        return Result(0, string.Empty, post.Tops);
                    }
                    var reply = (c.Value("content") ?? string.Empty).Trim();
                    if (reply.Length == 0) return Result(1, "内容不能为空");
                    Catalogue.AddPost(post.Id, c.User, reply);
                    return Result(0, "回复成功");
            }
        }

        /// <summary>
        /// Uploads: artist_upload (multipart tags[] and image[]), artist_history, artist_delete.
        /// </summary>
        static object Artist(Call c, string action)
        {
            var mine = Catalogue.Uploads.Where(o => o.User == c.User).ToList();
            switch (action)
            {
                case "artist_upload":
                    var images = c.Parts.Where(o => o.File != null && o.Data.Length > 0).Select(o => o.Data).ToList();
                    if (images.Count == 0) return Result(1, "没有收到图片");
                    var tags = c.Parts.Where(o => o.File == null && o.Name.StartsWith("tags")).Select(o => Encoding.UTF8.GetString(o.Data)).ToList();
                    Catalogue.Uploads.Add(new Upload { Id = Catalogue.NextId(), User = c.User, Tags = tags, Images = images, Created = DateTime.Now });
                    return Result(0, "上传成功，请等待审核。", images.Count);
                case "artist_delete":
                    Catalogue.Uploads.RemoveAll(o => o.User == c.User && o.Id == c.Int("group_id"));
                    return Result(0, "已删除");
                default:
                    return mine.OrderByDescending(o => o.Id).Select(o => new
                    {
                        group_id = o.Id,
                        image = c.Base + "/upload/" + o.Id + ".jpg",
                        delete = c.Url("artist_delete"),
                        allow_delete = true,
                        status = "审核中",
                        details = string.Format("标签：{0}\n图片：{1} 张\n上传时间：{2:yyyy-MM-dd HH:mm}", string.Join("，", o.Tags), o.Images.Count, o.Created),
                        number = string.Empty,
                    }).ToList();
            }
        }

        /// <summary>
        /// Each signed-in player's best play of a game and type, best first.
        /// </summary>
        static List<Score> Ranking(string game, int type)
        {
            return Catalogue.Scores.Where(o => o.Game == game && o.Type == type && o.User != null)
                .GroupBy(o => o.User).Select(o => o.OrderBy(s => s.Time).ThenBy(s => s.Step).First())
                .OrderBy(o => o.Time).ThenBy(o => o.Step).ToList();
        }

        /// <summary>
        /// Keeps a play and answers the ApiGame standing: plays so far, and for a signed-in player
        /// the rank.
        /// </summary>
        static object Played(Call c, string game, int type, int time, int step)
        {
            var score = new Score { User = c.User, Game = game, Type = type, Time = time, Step = step };
            Catalogue.Scores.Add(score);
            int headcount = Catalogue.Scores.Count(o => o.Game == game && o.Type == type);
            if (c.User == null)
            {
                return new { headcount, notice = "登录后成绩才会计入排名。" };
            }
            var ranking = Ranking(game, type);
            var best = ranking.First(o => o.User == c.User);
            return new { headcount, rank = (ranking.IndexOf(best) + 1).ToString(), notice = best == score ? "新纪录！" : string.Empty };
        }

        static object PuzzleBest(Call c)
        {
            var best = Ranking("puzzle:" + c.Value("image_id"), c.Int("play_type")).FirstOrDefault();
            if (best == null) return new { };
            return new { nickname = best.User.Name, best_time = best.Time.ToString(), best_step = best.Step.ToString() };
        }

        /// <summary>
        /// play is the engine's score: {key, type, time (ms), step, replay}; the replay is not kept.
        /// </summary>
        static object PuzzlePlayed(Call c)
        {
            string key = null;
            int type = 0, time = 0, step = 0;
            try
            {
                var play = JsonDocument.Parse(c.Value("play") ?? "{}").RootElement;
                if (play.TryGetProperty("key", out var k)) key = k.GetString();
                if (play.TryGetProperty("type", out var t)) type = t.GetInt32();
                if (play.TryGetProperty("time", out var ms)) time = ms.GetInt32() / 1000;
                if (play.TryGetProperty("step", out var s)) step = s.GetInt32();
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                return Result(1, "成绩无法识别");
            }
            return Played(c, "puzzle:" + key, type, time, step);
        }

        /// <summary>
        /// bing.php: a=area (the city tree), a=location (province|city|district), a=weather2 (code).
        /// </summary>
        public static object Weather(Call c)
        {
            switch (c.Value("a"))
            {
                case "area":
                    return Catalogue.Cities.Select(CityJson).ToList();
                case "location":
                    // Province, city and district ids are the district's first 5, 7 and 9 digits.
                    var ip = c.Value("ip") ?? string.Empty;
                    var leaf = Catalogue.Locations.FirstOrDefault(o => ip.StartsWith(o.Prefix)).City ?? Catalogue.DefaultCity;
                    return string.Join("|", leaf.Substring(0, 5), leaf.Substring(0, 7), leaf);
                case "weather2":
                    var code = c.Value("code") ?? string.Empty;
                    var city = Catalogue.FindCity(Catalogue.Cities, code);
                    if (city == null) return null;
                    var seed = new Random(code.Sum(o => o) + DateTime.Today.DayOfYear);
                    int low = seed.Next(-5, 20), high = low + seed.Next(4, 12), aqi = seed.Next(20, 180);
                    var text = new[] { "晴", "多云", "阴", "小雨" }[seed.Next(4)];
                    return new
                    {
                        city = city.Name,
                        condition = new
                        {
                            image = c.Image(64, 64, text == "晴" ? 0xF2B134 : text == "小雨" ? 0x4A7FB5 : 0x9AA5B1),
                            temp = (low + (high - low) / 2) + "℃",
                            low = low + "℃",
                            high = high + "℃",
                            text,
                            wind = new[] { "北风", "东风", "南风", "西风" }[seed.Next(4)] + seed.Next(1, 5) + "级",
                            humidity = seed.Next(20, 90) + "%",
                        },
                        aqi = new { aqi = aqi.ToString(), pm2_5 = (aqi * 2 / 3).ToString(), info = aqi <= 50 ? "优" : aqi <= 100 ? "良" : "轻度污染" },
                    };
            }
            return null;
        }

        static object CityJson(City city)
        {
            return new { id = city.Id, name = city.Name, childs = city.Childs.Select(CityJson).ToList() };
        }
    }
}
