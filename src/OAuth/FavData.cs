using DorreTor.Data;

namespace DorreTor.OAuth
{
    /// <summary>
    /// The user's loved wallpapers (Api.user.love) for FavPage: ListViewModelEx's paging, refresh
    /// and sync, started from the url Request is given.
    /// </summary>
    public class FavData : ListViewModelEx
    {
        public new void Request(string url)
        {
            this.BaseUrl = url;
            this.NextUrl = url;
            base.Request(url);
        }

        public void Destroy()
        {
            this.Data.Clear();
        }
    }
}
