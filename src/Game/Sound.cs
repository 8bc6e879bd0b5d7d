/*
 * Plays the game's sound effects through one MediaElement. The constructor resolves five mp3 paths
 * in the settings folder, writing them out from embedded resources when missing. Each Play method
 * switches the element's Source.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Controls;
using DorreTor.Module;
using DorreTor.Properties;

namespace DorreTor.Game
{
    public class Sound
    {
        readonly MediaElement _media;
        readonly string _press;
        readonly string _move;
        readonly string _winner;
        readonly string _cd;
        readonly string _go;

        public Sound(MediaElement media)
        {
            _press = Load("press");
            _move = Load("move");
            _winner = Load("winner");

            _cd = Load("cd");
            _go = Load("go");

            // Play is called once here, before any Source is set; the Play methods below only
            // change Source.
            media.Play();
            _media = media;
        }

        /// <summary>
        /// An existing file is reused as-is. Otherwise the resource of the same name is written to
        /// that path. If there is no such resource, the path is still returned even though the file
        /// does not exist.
        /// </summary>
        static string Load(string name)
        {
            var file = Path.Combine(Folder.SettingsFolder, "puzzle_" + name + ".mp3");
            if (File.Exists(file)) return file;

            var resourceManager = new ResourceManager(typeof (Resources));
            var data = (byte[])resourceManager.GetObject(name);
            if (data == null) return file;

            // FileMode.Create creates the file or replaces an existing one.
            using (var fs = new FileStream(file, FileMode.Create))
                fs.Write(data, 0, data.Length);
            return file;
        }

        public void Play(SoundType type)
        {
            // A value outside the five cases plays nothing.
            switch (type)
            {
                case SoundType.Press:
                    PlayPress();
                    break;
                case SoundType.Move:
                    PlayMove();
                    break;
                case SoundType.Winner:
                    PlayWinner();
                    break;
                case SoundType.Cd:
                    PlayCd();
                    break;
                case SoundType.Go:
                    PlayGo();
                    break;
            }
        }

        public void PlayPress()
        {
            _media.Source = new Uri(_press, UriKind.RelativeOrAbsolute);
        }

        public void PlayMove()
        {
            _media.Source = new Uri(_move, UriKind.RelativeOrAbsolute);
        }

        public void PlayWinner()
        {
            _media.Source = new Uri(_winner, UriKind.RelativeOrAbsolute);
        }

        public void PlayCd()
        {
            _media.Source = new Uri(_cd, UriKind.RelativeOrAbsolute);
        }

        public void PlayGo()
        {
            _media.Source = new Uri(_go, UriKind.RelativeOrAbsolute);
        }

        public enum SoundType
        {
            Press,
            Move,
            Winner,
            Cd,
            Go
        }
    }

}
