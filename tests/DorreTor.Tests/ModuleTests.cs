using System;
using System.Collections.Generic;
using System.IO;
using DorreTor.Api;
using DorreTor.Module;
using Microsoft.Win32;
using Xunit;

namespace DorreTor.Tests
{
    /// <summary>
    /// The Module pieces the start rests on: kept settings, registry values, picture addresses.
    /// </summary>
    // Mono keeps a registry key in one file that each open handle rewrites: tests that write
    // HKCU\Software\DorreTor run one at a time.
    [Collection("Registry")]
    public class ModuleTests
    {
        [Fact]
        public void SettingsKeepTheSplashAdsAndFallBackToTheDefault()
        {
            // MainPage writes "ad.welcome", WelcomeAd reads it back next start.
            var key = "test." + Guid.NewGuid().ToString("N");
            Settings.Set(key, new Dictionary<string, ApiLoadImage> { { "1,2,3,w", new ApiLoadImage { link = "http://s/l", heng = new LoadImage { size = 3 } } } });
            var ad = Settings.Get<Dictionary<string, ApiLoadImage>>(key, null)["1,2,3,w"];
            Assert.Equal("http://s/l", ad.link);
            Assert.Equal(3, ad.heng.size);

            Settings.Clear(key);
            Assert.Null(Settings.Get<Dictionary<string, ApiLoadImage>>(key));

            File.WriteAllText(Path.Combine(Folder.SettingsFolder, key + ".json"), "{broken");
            var def = new Dictionary<string, ApiLoadImage>();
            Assert.Same(def, Settings.Get(key, def));
            Settings.Clear(key);
        }

        [Fact]
        public void RegistryValuesComeBackAsTheDefaultsType()
        {
            // Bools are kept as text: IsShowWeather & co. cast what Get returns.
            var name = "test." + Guid.NewGuid().ToString("N");
            try
            {
                Assert.Equal(false, RegistryHelper.Get(name, false));
                RegistryHelper.Set(name, true);
                Assert.Equal(true, RegistryHelper.Get(name, false));
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\DorreTor", true))
                {
                    key.DeleteValue(name, false);
                }
            }
        }

        [Fact]
        public void IsWebPLooksAtThePathOfTheAddressOnly()
        {
            Assert.True(WebP.IsWebP("http://s/a.WebP?w=1"));
            Assert.False(WebP.IsWebP("http://s/a.jpg?f=.webp"));
            Assert.False(WebP.IsWebP(null));
        }
    }
}
