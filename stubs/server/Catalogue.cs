// Stand-in for the DorreTor server: the small catalogue it ships (wallpapers, categories, tags,
// topics, themes, cities) and what it keeps in memory for the life of the process (users,
// favourites, added tags, the request board, uploads, game scores, feedback, crash reports).
namespace DorreTor.StubServer
{
    public class Item
    {
        public int Id;
        public string Number;
        public string Name;
        public int Tid;
        public int Color;
        public List<string> Tags;
        public int Loved;
        public int Down;
        public int Share;

        public string Key
        {
            get { return string.Format("{0}-{1:000}", this.Id, this.Id % 1000); }
        }
    }

    public class Topic
    {
        public string Number;
        public string Name;
        public string Description;
        public int[] Items;
    }

    public class User
    {
        public int Id;
        public string Name;
        public string Token;
        public List<int> Loved = new List<int>();
        public Dictionary<int, List<string>> Tags = new Dictionary<int, List<string>>();
        public string Options;
    }

    public class Post
    {
        public int Id;
        public int Parent;
        public User User;
        public string Content;
        public DateTime Created;
        public int Tops;
    }

    public class Upload
    {
        public int Id;
        public User User;
        public List<string> Tags;
        public List<byte[]> Images;
        public DateTime Created;
    }

    public class Score
    {
        public User User;
        public string Game;
        public int Type;
        public int Time;
        public int Step;
    }

    public class City
    {
        public string Id;
        public string Name;
        public City[] Childs = new City[0];
    }

    public static class Catalogue
    {
        public const int PageSize = 6;

        public static readonly Dictionary<int, string> Categories = new Dictionary<int, string>
        {
            { 1, "风景" }, { 2, "动漫" }, { 3, "动物" }, { 4, "城市" },
        };

        public static readonly List<Item> Items = new List<Item>
        {
            NewItem(1, "雪山晨光", 1, 0x4A7FB5, "雪山", "风景", "蓝色"),
            NewItem(2, "海边日落", 1, 0xD9793B, "海", "日落", "风景"),
            NewItem(3, "森林小径", 1, 0x3E8A4F, "森林", "绿色", "风景"),
            NewItem(4, "星空", 1, 0x2B2F6B, "星空", "夜晚", "蓝色"),
            NewItem(5, "猫咪", 3, 0xB58A5A, "猫", "动物", "可爱"),
            NewItem(6, "柴犬", 3, 0xC9953F, "狗", "动物", "可爱"),
            NewItem(7, "熊猫", 3, 0x6E7F66, "熊猫", "动物"),
            NewItem(8, "少女与樱花", 2, 0xD98BA8, "樱花", "动漫", "粉色"),
            NewItem(9, "机甲", 2, 0x5C6470, "机甲", "动漫"),
            NewItem(10, "城市夜景", 4, 0x3B3355, "夜晚", "城市", "灯光"),
            NewItem(11, "雨中街道", 4, 0x56707F, "雨", "城市"),
            NewItem(12, "古镇", 4, 0x8A6B4E, "古镇", "城市", "风景"),
        };

        public static readonly List<Topic> Topics = new List<Topic>
        {
            new Topic { Number = "2001", Name = "冬日暖阳", Description = "雪山、星空与夜色里的灯光，陪你过一个安静的冬天。", Items = new[] { 1, 4, 10, 12 } },
            new Topic { Number = "2002", Name = "萌宠合集", Description = "猫咪、柴犬和熊猫，每天看一眼心情都会变好。", Items = new[] { 5, 6, 7 } },
        };

        public static readonly City[] Cities =
        {
            NewCity("10101", "北京", NewCity("1010101", "北京", NewCity("101010100", "北京"), NewCity("101010200", "海淀"), NewCity("101010300", "朝阳"))),
            NewCity("10102", "上海", NewCity("1010201", "上海", NewCity("101020100", "上海"), NewCity("101020600", "浦东"))),
            NewCity("10128", "广东", NewCity("1012801", "广州", NewCity("101280101", "广州")), NewCity("1012806", "深圳", NewCity("101280601", "深圳"))),
        };

        /// <summary>
        /// The district an address is in: the first prefix it starts with, else DefaultCity.
        /// </summary>
        public static readonly (string Prefix, string City)[] Locations =
        {
            ("202.106.", "101010200"), ("202.96.209.", "101020100"), ("202.96.128.", "101280101"), ("202.96.134.", "101280601"),
        };
        public const string DefaultCity = "101010100";

        public static readonly object Lock = new object();
        public static readonly List<User> Users = new List<User>();
        public static readonly List<Post> Posts = new List<Post>();
        public static readonly List<Upload> Uploads = new List<Upload>();
        public static readonly List<Score> Scores = new List<Score>();
        public static readonly List<string> Feedback = new List<string>();
        public static readonly List<string> Reports = new List<string>();
        public static long Devices = 100000;
        static int ids = 1;

        static Catalogue()
        {
            var editor = AddUser("小编");
            var post = AddPost(0, editor, "求一张雪山日出的壁纸，要高清的！");
            AddPost(post.Id, editor, "编号 1001 的《雪山晨光》就很合适。");
        }

        static Item NewItem(int n, string name, int tid, int color, params string[] tags)
        {
            return new Item { Id = 11800000 + n, Number = (1000 + n).ToString(), Name = name, Tid = tid, Color = color, Tags = tags.ToList(), Loved = 3 * n, Down = 20 - n };
        }

        static City NewCity(string id, string name, params City[] childs)
        {
            return new City { Id = id, Name = name, Childs = childs };
        }

        public static int NextId()
        {
            return ids++;
        }

        public static Item ItemById(int id)
        {
            return Items.FirstOrDefault(o => o.Id == id);
        }

        public static User AddUser(string name)
        {
            var user = new User { Id = Users.Count + 1, Name = name, Token = Guid.NewGuid().ToString("N") };
            Users.Add(user);
            return user;
        }

        public static Post AddPost(int parent, User user, string content)
        {
            var post = new Post { Id = NextId(), Parent = parent, User = user, Content = content, Created = DateTime.Now };
            Posts.Add(post);
            return post;
        }

        /// <summary>
        /// Every tag in use, the most used first.
        /// </summary>
        public static List<string> AllTags()
        {
            return Items.SelectMany(o => o.Tags).GroupBy(o => o).OrderByDescending(o => o.Count()).Select(o => o.Key).ToList();
        }

        public static City FindCity(IEnumerable<City> cities, string id)
        {
            foreach (var city in cities)
            {
                if (city.Id == id) return city;
                var found = FindCity(city.Childs, id);
                if (found != null) return found;
            }
            return null;
        }
    }
}
