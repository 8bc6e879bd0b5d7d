// Stand-in for the DorreTor server: the program's API (<script>.php?a=<action>), its pictures,
// theme packs and web pages, the weather feed, the FAQ page and the QQ/Weibo share calls, for
// running the client against this machine:
//     dotnet run --project stubs/server --urls http://localhost:5080
// Every URL in an answer is built from the request's own host, so any host and port will do.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using DorreTor.StubServer;

var app = WebApplication.CreateBuilder(args).Build();

app.MapGet("/img/{width:int}x{height:int}/{color}.jpg", (int width, int height, string color) =>
    Results.Bytes(Media.Picture(Math.Clamp(width, 8, 4096), Math.Clamp(height, 8, 4096), Convert.ToInt32(color, 16)), "image/jpeg"));

app.MapGet("/down/{key}.jpg", (string key) =>
{
    Item item;
    lock (Catalogue.Lock)
    {
        item = Catalogue.Items.FirstOrDefault(o => o.Key == key);
        if (item == null) return Results.NotFound();
        item.Down++;
    }
    return Results.Bytes(Api.Wallpaper(item), "image/jpeg");
});

app.MapGet("/upload/{id}.jpg", (int id) =>
{
    lock (Catalogue.Lock)
    {
        var upload = Catalogue.Uploads.FirstOrDefault(o => o.Id == id);
        return upload == null ? Results.NotFound() : Results.Bytes(upload.Images[0], "image/jpeg");
    }
});

app.MapGet("/theme/{tid:int}.themepack", (int tid) =>
{
    var bytes = Api.ThemePack(tid);
    return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "application/vnd.ms-cab-compressed");
});

app.Map("/bing.php", async (HttpContext context) => await Call.Answer(context, Api.Weather));
app.MapGet("/windows-faq.html", async (HttpContext context) => await Call.Answer(context, c => Pages.Faq()));
app.Map("/vip.html", async (HttpContext context) => await Call.Answer(context, Pages.Vip));

// QQ: {ret, msg}, 0 when the share went out.
app.MapPost("/share/add_share", async (HttpContext context) => await Call.Answer(context, c =>
    string.IsNullOrEmpty(c.Value("access_token")) || string.IsNullOrEmpty(c.Value("openid"))
        ? new { ret = 100014, msg = "access token expired" }
        : new { ret = 0, msg = "ok" }));

// Weibo: {error_code, error}, or no error_code when the share went out.
app.MapPost("/2/statuses/upload_url_text.json", async (HttpContext context) => await Call.Answer(context, c =>
    string.IsNullOrEmpty(c.Value("access_token"))
        ? new { error_code = "21332", error = "invalid_access_token" }
        : new { error_code = (string)null, error = (string)null }));

app.Map("/{script}.php", async (HttpContext context, string script) => await Call.Answer(context, c =>
{
    var action = c.Value("a") ?? script;
    return (object)Pages.Handle(c, action) ?? Api.Handle(c, action);
}));

app.Run();

namespace DorreTor.StubServer
{
    /// <summary>
    /// An HTML answer, with the sign-in cookie to set when there is one.
    /// </summary>
    public record Page(string Html, string Cookie = null);

    /// <summary>
    /// One request: its query and url-encoded or multipart body, the user its lwc cookie (or the
    /// lwc the VIP page is posted) names, and the builders of the absolute URLs put into answers.
    /// </summary>
    public class Call
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public HttpContext Context;
        public string Base;
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public List<(string Name, string File, byte[] Data)> Parts = new List<(string, string, byte[])>();
        public User User;

        public bool IsPost
        {
            get { return HttpMethods.IsPost(this.Context.Request.Method); }
        }

        /// <summary>
        /// A query value, else a posted one.
        /// </summary>
        public string Value(string name)
        {
            var query = this.Context.Request.Query[name];
            if (query.Count > 0) return query[0];
            return this.Form.TryGetValue(name, out var value) ? value : null;
        }

        public int Int(string name)
        {
            return int.TryParse(this.Value(name), out var value) ? value : 0;
        }

        public string Url(string action)
        {
            return this.Base + "/windows_v3.php?a=" + action;
        }

        public string Image(int width, int height, int color)
        {
            return string.Format("{0}/img/{1}x{2}/{3:x6}.jpg", this.Base, width, height, color);
        }

        public static async Task Answer(HttpContext context, Func<Call, object> handler)
        {
            var call = new Call { Context = context, Base = context.Request.Scheme + "://" + context.Request.Host };
            var body = new MemoryStream();
            await context.Request.Body.CopyToAsync(body);
            var type = context.Request.ContentType ?? string.Empty;
            if (type.Contains("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                call.Parts = Media.Multipart(body.ToArray(), type);
                foreach (var part in call.Parts.Where(o => o.File == null))
                {
                    call.Form[part.Name] = Encoding.UTF8.GetString(part.Data);
                }
            }
            else
            {
                foreach (var pair in QueryHelpers.ParseQuery(Encoding.UTF8.GetString(body.ToArray())))
                {
                    call.Form[pair.Key] = pair.Value[0];
                }
            }

            object answer;
            lock (Catalogue.Lock)
            {
                var token = context.Request.Cookies["lwc"] ?? call.Value("lwc");
                call.User = Catalogue.Users.FirstOrDefault(o => !string.IsNullOrEmpty(token) && o.Token == token);
                answer = handler(call);
            }

            if (answer == null)
            {
                context.Response.StatusCode = 404;
            }
            else if (answer is Page page)
            {
                if (page.Cookie != null) context.Response.Cookies.Append("lwc", page.Cookie, new CookieOptions { Path = "/" });
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.WriteAsync(page.Html);
            }
            else if (answer is string text)
            {
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.WriteAsync(text);
            }
            else
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(JsonSerializer.Serialize(answer, Json));
            }
        }
    }
}
