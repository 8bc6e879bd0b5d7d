/*
 * Popup for the slideshow settings, kept in the registry under FilmSleep and FilmLoop. Play saves
 * both values, closes the popup and only then raises OnPlay, so a listener reads the saved values.
 * Close discards any edits.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DorreTor.Module;

namespace DorreTor
{
    /// <summary>
    /// 幻灯片设置：切换间隔与循环，保存后播放
    /// </summary>
    public partial class FilmControl : UserControl
    {
        public event EventHandler OnPlay;

        public FilmControl()
        {
            InitializeComponent();
            // 与 FilmPage 读取的值和默认值相同
            slSleep.Value = (int)RegistryHelper.Get("FilmSleep", 5);
            cbLoop.IsChecked = (bool)RegistryHelper.Get("FilmLoop", true);
        }

        private void Play(object sender, RoutedEventArgs e)
        {
            RegistryHelper.Set("FilmSleep", (int)slSleep.Value);
            // A null IsChecked is stored as false.
            RegistryHelper.Set("FilmLoop", cbLoop.IsChecked == true);
            App.Root.PopupCancel(this);
            if (OnPlay != null)
            {
                OnPlay(this, EventArgs.Empty);
            }
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            App.Root.PopupCancel(this);
        }
    }
}
