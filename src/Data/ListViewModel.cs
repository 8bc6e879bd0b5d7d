/*
 * Collects pages of API items into Data for a bound list. The URL constructor fetches the first
 * page, the list constructor fills from an already parsed page, and LoadingMoreCommand fetches
 * NextUrl. Request and its callback share Busy and NextUrl, so a Request made while one is pending
 * is dropped.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor.Data {
	public class ListViewModel : NotifyBaseClass {

		protected string BaseUrl;
		protected string NextUrl;
		public ObservableCollection<object> Data { get; set; }

		public ListViewModel() {
			Data=new ObservableCollection<object>();
			// Outside design mode Data starts empty; the designer gets ten placeholder items
			// instead.
			if(!IsInDesignMode) return;
			for(var i=0;i<10;i++)Data.Add(new ApiItem {image=new ApiImage {small="http://images.example/cc/11805227.jpg"}});
		}

		public ListViewModel(string url,string name=null) : this() {
			BaseUrl=url;
			NextUrl=url;
			Title=name??"爱壁纸";
			if(IsInDesignMode) return;
			Request(NextUrl);
		}

		public ListViewModel(ApiList list) : this() {
			if(list.link!=null) {
				BaseUrl=list.link.self;
				NextUrl=list.link.next;
			}
			Title=list.name??"爱壁纸";
			if(!IsInDesignMode) Fill(list);
		}

		protected void Request(string url) {
			// A null or blank NextUrl means there is no further page, so loading more does
			// nothing.
			if(Busy||string.IsNullOrWhiteSpace(url)) return;
			Busy=true;
			JsonParser.ParseUrl<ApiList>(url,list => {
				Busy=false;
				if(list==null) return;
				Fill(list);
				// A null result leaves NextUrl unchanged, so the next call retries the same page; a
				// missing link ends paging.
				NextUrl=list.link!=null?list.link.next:null;
			});
		}

		protected virtual void Fill(ApiList list) {
			list.data.Each(o => Data.Add(o));
		}


		public RelayCommand LoadingMoreCommand => new RelayCommand(() => {
			Request(NextUrl);
		});

		public RelayCommand<object> ItemClickCommand => new RelayCommand<object>(i => {
			// Detail receives every ApiItem in Data plus the clicked one; clicks on other item
			// types are ignored.
			if(i is ApiItem) App.NavigationWindow.Navigate(new Detail(Data.OfType<ApiItem>(),i as ApiItem));
		});
	}
}
