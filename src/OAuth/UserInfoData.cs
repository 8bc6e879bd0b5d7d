using DorreTor.Data;

namespace DorreTor.OAuth
{
    /// <summary>
    /// What UserInfoControl shows of Auth.Current.oAuth: Title is "登录" while logged out, else the
    /// user's id (marked VIP for members).
    /// </summary>
    public class UserInfoData : NotifyBaseClass
    {
        public UserInfoData()
        {
            this.Refresh();
        }

        public void Refresh()
        {
            if (Auth.Current.Available)
            {
                this.Title = string.Format(Auth.Current.IsVip ? "VIP会员 {0}" : "用户 {0}", Auth.Current.oAuth.user_id);
            }
            else
            {
                this.Title = "登录";
            }
        }
    }
}
