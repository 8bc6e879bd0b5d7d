/*
 * Lets the user pick a three-level area (a top-level entry, one of its children, one of that
 * child's children) and stores the chosen ids, joined with '|', in RegistryHelper.WeatherArea. The
 * constructor reads the stored value once, and the window is its own DataContext so bindings see
 * Cities and the three index properties. When the window loads, the area tree is fetched from the
 * configured weather URL and the stored ids are turned into the indices City1, City2 and City3.
 * Confirming rebuilds the id string from those indices, saves it, raises Changed and closes the
 * window.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DorreTor.Api;
using DorreTor.Module;

namespace DorreTor {
    /// <summary>
    /// WeatherSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WeatherSettingsWindow {
        /// <summary>
        /// Value read once at construction. It is used both to preselect the lists and to decide
        /// whether the confirmed choice differs.
        /// </summary>
        private readonly string _area;
        public  WeatherSettingsWindow() {
            this.InitializeComponent();
            Cities = new ObservableCollection<ApiCity>();
            _area = RegistryHelper.WeatherArea;
            this.DataContext = this;
            this.Loaded += this.WeatherSettingsWindow_Loaded;
        }

        void WeatherSettingsWindow_Loaded(object sender,RoutedEventArgs e) {
            // Asynchronous fetch of the area tree. If the callback gets null, nothing is added,
            // but InitCitySelect still runs; with an empty list it finds no match and every index
            // stays at -1.
            JsonParser.ParseUrl<ApiCity[]>(System.Configuration.ConfigurationManager.AppSettings["WeatherUrl"] + "?a=area",cities => {
                                                                                        if (cities != null)
                                                                                            cities.Each(Cities.Add);
                                                                                        InitCitySelect();
                                                                                    });
        }

        /// <summary>
        /// Maps each stored id to its index at one level, then descends into that entry's childs.
        /// Each index is set before the next level is searched, so a partial match leaves deeper
        /// indices at -1.
        /// </summary>
        public void InitCitySelect() {
            // For example "a|b|c" gives three ids. Any other part count leaves all three indices
            // at -1.
            var cities = _area.Split('|');
            if (cities.Count() != 3)
                return;
            var city1 = Cities.FirstOrDefault(o => o.id.Equals(cities[0]));
            if (city1 == null)
                return;
            City1 = Cities.IndexOf(city1);
            var city2 = city1.childs.FirstOrDefault(o => o.id.Equals(cities[1]));
            if (city2 == null)
                return;
            City2 = city1.childs.IndexOf(city2);
            var city3 = city2.childs.FirstOrDefault(o => o.id.Equals(cities[2]));
            if (city3 == null)
                return;
            City3 = city2.childs.IndexOf(city3);
        }

        public ObservableCollection<ApiCity> Cities { get; set; }

        /// <summary>
        /// A default of -1 means nothing is selected at this level. The same holds for City2 and
        /// City3.
        /// </summary>
        public static readonly DependencyProperty City1Property = DependencyProperty.Register("City1",typeof(int),typeof(WeatherSettingsWindow),new PropertyMetadata(-1));
        public int City1
        {
            get { return (int)GetValue(City1Property); }
            set { SetValue(City1Property,value); }
        }

        public static readonly DependencyProperty City2Property = DependencyProperty.Register("City2",typeof(int),typeof(WeatherSettingsWindow),new PropertyMetadata(-1));
        public int City2
        {
            get { return (int)GetValue(City2Property); }
            set { SetValue(City2Property,value); }
        }

        public static readonly DependencyProperty City3Property = DependencyProperty.Register("City3",typeof(int),typeof(WeatherSettingsWindow),new PropertyMetadata(-1));
        public int City3
        {
            get { return (int)GetValue(City3Property); }
            set { SetValue(City3Property,value); }
        }

        private void SureClick(object sender,RoutedEventArgs e) {
            // Only the deepest index is checked. The code relies on City1 and City2 being valid
            // whenever City3 is 0 or more.
            if (City3 < 0) {
                MessageBox.Show("必须选择一个城市");
                return;
            }
            // Ids are joined in the same order that InitCitySelect splits them.
            var city = string.Join("|",new[] { Cities[City1].id, Cities[City1].childs[City2].id, Cities[City1].childs[City2].childs[City3].id });
            RegistryHelper.WeatherArea = city;
            // Picking the same area again gives false, so subscribers can skip a refresh.
            var changed = !_area.Equals(city);
            if (this.Changed != null)
                this.Changed(changed);
            this.Close();
        }

        public delegate void ChangedDelegate(bool changed);
        public event ChangedDelegate Changed;
    }
}
