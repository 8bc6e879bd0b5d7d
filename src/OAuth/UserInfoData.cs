using DorreTor.Data;

namespace DorreTor.OAuth
{
    /// <summary>
    /// What UserInfoControl shows of Auth.Current.oAuth: Title is "登录" while logged out, else the
    /// user's id (marked VIP for members).
    /// </summary>
    public class UserInfoData : NotifyBaseClass
    {
        private bool isLogin;

        private bool isVip;

        public UserInfoData()
        {
            this.Refresh();
        }

        public bool IsLogin
        {
            set { this.Set(ref this.isLogin, value, p => p.IsLogin); }
            get { return this.isLogin; }
        }

        public bool IsVip
        {
            set { this.Set(ref this.isVip, value, p => p.IsVip); }
            get { return this.isVip; }
        }

        public void Refresh()
        {
            this.IsLogin = Auth.Current.Available;
            this.IsVip = Auth.Current.IsVip;
            if (this.IsLogin)
            {
                this.Title = string.Format(this.IsVip ? "VIP会员 {0}" : "用户 {0}", Auth.Current.oAuth.user_id);
            }
            else
            {
                this.Title = "登录";
            }
        }
    }
}
