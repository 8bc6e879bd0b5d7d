// Stand-in for the DorreTor server: the plain web pages the program shows in its WebBrowser
// (sign-in, account, register, VIP goods, share binding) and the FAQ and VIP pages. A page that
// signs someone in hands the account to the program through
// window.external.login_succeeded(userDataJson, isBack).
using System.Net;
using System.Text.Json;

namespace DorreTor.StubServer
{
    public static class Pages
    {
        /// <summary>
        /// The share targets' ids: the client reports them to share.api as source_id.
        /// </summary>
        public const int QQ = 1, Weibo = 2;

        public static Page Handle(Call c, string action)
        {
            switch (action)
            {
                case "login":
                case "register":
                    return Login(c, action);
                case "account":
                    return Account(c);
                case "goods":
                    return Goods(c);
                case "oauth":
                    return OAuth(c);
            }
            return null;
        }

        /// <summary>
        /// The UserData the program keeps: cookie is the lwc value that names the user to this
        /// server, oauth the two share accounts.
        /// </summary>
        public static object UserData(Call c, User user)
        {
            if (user == null) return new { user_id = -1, is_vip = false };
            return new
            {
                user_id = user.Id,
                is_vip = false,
                cookie = user.Token,
                oauth = new[]
                {
                    new
                    {
                        source = "tencent",
                        oauth_url = c.Url("oauth&source=tencent"),
                        access_token = "qq" + user.Id,
                        openid = "openid" + user.Id,
                        share = new[] { new { call = "add_share", id = QQ, name = "分享到QQ空间" } },
                    },
                    new
                    {
                        source = "weibo",
                        oauth_url = c.Url("oauth&source=weibo"),
                        access_token = "wb" + user.Id,
                        openid = "uid" + user.Id,
                        share = new[] { new { call = "upload_url_text", id = Weibo, name = "分享到新浪微博" } },
                    },
                },
            };
        }

        static Page Layout(string title, string body, string script = null, string cookie = null)
        {
            return new Page(string.Format(@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"" />
<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"" />
<title>{0}</title>
{2}
</head>
<body>
<h1>{0}</h1>
{1}
</body>
</html>", WebUtility.HtmlEncode(title), body, script == null ? string.Empty : "<script type=\"text/javascript\">\n" + script + "\n</script>"), cookie);
        }


        /// <summary>
        /// Sets the lwc cookie and hands the account to the program.
        /// </summary>
        static Page Succeeded(Call c, User user, string title, string text, bool back)
        {
            var json = JsonSerializer.Serialize(UserData(c, user));
            var script = string.Format("window.onload = function () {{\n    try {{ window.external.login_succeeded({0}, {1}); }} catch (e) {{ }}\n}};",
                JsonSerializer.Serialize(json), back ? "true" : "false");
            return Layout(title, "<p>" + WebUtility.HtmlEncode(text) + "</p>\n<p><a href=\"javascript:void(0);\" onclick=\"window.external.back();\">返回</a></p>", script, user.Token);
        }

        /// <summary>
        /// A plain sign-in: the name is the account and a new name makes a new one, so login and
        /// register are the same page.
        /// </summary>
        static Page Login(Call c, string action)
        {
            var title = action == "register" ? "注册" : "登录";
            var name = (c.Value("name") ?? string.Empty).Trim();
            if (!c.IsPost || name.Length == 0)
            {
                return Layout(title, string.Format(@"<form method=""post"" action=""{0}"">
<p><label>用户名 <input type=""text"" name=""name"" /></label></p>
<p><input type=""submit"" value=""{1}"" /></p>
</form>", c.Url(action), title));
            }
            var user = Catalogue.Users.FirstOrDefault(o => o.Name == name) ?? Catalogue.AddUser(name);
            return Succeeded(c, user, title + "成功", string.Format("欢迎你，{0}。", user.Name), false);
        }

        static Page Account(Call c)
        {
            if (c.User == null) return Login(c, "login");
            var script = "function logout() {\n    document.cookie = 'lwc=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT';\n    try { window.external.login_succeeded('{\"user_id\":-1}', true); } catch (e) { }\n}";
            var body = string.Format(@"<p>用户名：{0}</p>
<p>会员：普通用户</p>
<p>收藏：{1} 张</p>
<p><a href=""{2}"">会员业务</a></p>
<p><input type=""button"" value=""退出登录"" onclick=""logout();"" /></p>", WebUtility.HtmlEncode(c.User.Name), c.User.Loved.Count, c.Url("goods"));
            return Layout("我的账号", body, script);
        }

        /// <summary>
        /// The VIP goods page stands in for a payment service: nothing can be paid here, so nobody
        /// becomes a VIP member through it.
        /// </summary>
        static Page Goods(Call c)
        {
            if (c.User == null) return Layout("会员业务", "<p>请先<a href=\"" + c.Url("login") + "\">登录</a>。</p>");
            return Layout("会员业务", "<p>VIP会员：把收藏的壁纸同步到本地文件夹。</p>\n<p>支付服务暂不可用，未开通VIP会员。</p>");
        }

        /// <summary>
        /// Binds (again) a share account: hands the account with its tokens back to the program.
        /// </summary>
        static Page OAuth(Call c)
        {
            var source = c.Value("source") == "weibo" ? "新浪微博" : "QQ空间";
            if (c.User == null) return Login(c, "login");
            if (c.IsPost)
            {
                return Succeeded(c, c.User, "授权成功", "已授权分享到" + source + "。", true);
            }
            return Layout("授权", string.Format(@"<p>允许 DorreTor 分享到{0}？</p>
<form method=""post"" action=""{1}""><p><input type=""submit"" value=""授权"" /></p></form>", source, c.Url("oauth&source=" + (c.Value("source") ?? string.Empty))));
        }

        public static Page Faq()
        {
            return Layout("常见问题", @"<p><b>壁纸下载到哪里了？</b><br />在“设置”里可以看到并更改下载路径，点击路径可以直接打开文件夹。</p>
<p><b>怎样自动更换壁纸？</b><br />在“设置”的自动更换里选择壁纸来源和间隔时间，部分安全软件会弹出警告，请放心使用。</p>
<p><b>锁屏壁纸设置不成功？</b><br />设置锁屏壁纸需要管理员权限。</p>
<p><b>怎样隐藏桌面图标？</b><br />双击桌面空白处可以隐藏或显示桌面图标。</p>
<p><b>怎样按编号找壁纸？</b><br />在“浏览”里点击编号搜索，输入壁纸或专题的编号。</p>");
        }

        public static object Vip(Call c)
        {
            return Layout("VIP会员", "<p>VIP会员可以把收藏的壁纸同步到本地文件夹。</p>\n<p>请在程序的“会员业务”里开通。</p>");
        }
    }
}
