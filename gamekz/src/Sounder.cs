using System;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Windows.Resources;

namespace gamekz
{
    /// <summary>
    /// Wraps a single MediaElement; each MakeSound call replaces whatever it was playing.
    /// </summary>
    public class sounder
    {
        public MediaElement sound = new MediaElement()
        {
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
            AutoPlay = true
        };

        public double SoundVolume
        {
            get { return sound.Volume; }
            set { sound.Volume = value; }
        }
        /// <summary>
        /// 播放音乐的方法
        /// </summary>
        /// <param name="uri">音乐的路径</param>
        /// <param name="loop">是否循环播放</param>
        public void MakeSound(string uri, bool loop)
        {
            sound.Source = new Uri(uri, UriKind.Relative);
            // Rewinds so a reused element starts from the beginning of the new source.
            sound.Position = TimeSpan.Zero;
            SoundStart(loop);
        }
        public void MakeSound(Stream ms, bool loop)
        {
            sound.SetSource(ms);
            sound.Position = TimeSpan.Zero;
            SoundStart(loop);
        }
        private void SoundStart(bool loop)
        {
            // Looping works by restarting on MediaEnded rather than through a built-in loop
            // setting. The handler is removed first so it is never attached twice, and a
            // non-looping sound that follows a looping one plays once.
            sound.MediaEnded -= new RoutedEventHandler(sound_MediaEnded);
            if (loop)
            {
                sound.MediaEnded += new RoutedEventHandler(sound_MediaEnded);
            }
            sound.Play();
        }

        public void SoundStop()
        {
            // Removing a handler that was never added does nothing, so this is also valid after a
            // non-looping play.
            sound.MediaEnded -= new RoutedEventHandler(sound_MediaEnded);
            sound.Stop();
        }
        /// <summary>
        /// 用于循环播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void sound_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinds and plays again, which is what makes the sound loop.
            MediaElement s = sender as MediaElement;
            s.Position = TimeSpan.Zero;
            s.Play();
        }

    }
}
