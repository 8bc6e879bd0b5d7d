/*
 * Fills Data with the categories read from the address of the browse entry "category". A click on
 * a category opens a Search page on its url and name.
 */
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorreTor.Data
{
    /// <summary>
    /// 分类列表，取自 browse 中的 category
    /// </summary>
    public class CategoriesViewModel : NotifyBaseClass
    {
        public ObservableCollection<ApiCategory> Data { get; set; }

        public CategoriesViewModel()
        {
            Data = new ObservableCollection<ApiCategory>();
            var browse = App.CurrentApp.Api.GetBrowse("category");
            Title = browse.name;
            Busy = true;
            // Busy is cleared whether or not the request succeeded; a null answer leaves Data
            // empty.
            JsonParser.ParseUrl<List<ApiCategory>>(browse.api, (list) =>
            {
                Busy = false;
                if (list != null)
                {
                    list.Each(Data.Add);
                }
            });
        }

        /// <summary>
        /// 点击一个分类
        /// </summary>
        public RelayCommand<ApiCategory> ItemClickCommand
        {
            get
            {
                // A new command is built on every read of the property.
                return new RelayCommand<ApiCategory>((i) =>
                {
                    App.NavigationWindow.Navigate(new Search(i.url, i.name));
                });
            }
        }
    }
}
