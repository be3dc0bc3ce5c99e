/*
 * Canvas base for game sprites that exposes X, Y and Z as dependency properties, each mirrored by
 * its change callback into Canvas.Left, Canvas.Top or Canvas.ZIndex, so storyboards can move a
 * sprite by animating X and Y. It also offers static image loaders that read from relative paths
 * or from cached resource streams. Each sprite owns one hidden MediaElement, which bullet adds to
 * its children; looping playback works by restarting that element from its MediaEnded handler.
 */
using System;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace gamekz
{
    public class GameBase : Canvas
    {
        /// <summary>
        /// The change callback writes the new value into Canvas.Left on the same object, which is
        /// how an animation of X actually moves the sprite.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(GameBase), new PropertyMetadata(new PropertyChangedCallback(changeXProperty)));

        public Point GetPosition()
        {
            // The int casts truncate toward zero, so a left of 12.9 comes back as 12.
            return new Point((int)Canvas.GetLeft(this), (int)Canvas.GetTop(this));
        }

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set
            {
                // NaN and unchanged values are ignored, so no change callback runs and Canvas.Left
                // keeps its last value.
                if (!Double.IsNaN(value) && value != X)
                {
                    SetValue(XProperty, value);
                }
            }
        }

        private static void changeXProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(LeftProperty, e.NewValue);
        }


        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(GameBase), new PropertyMetadata(new PropertyChangedCallback(changeYProperty)));

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set
            {
                if (!Double.IsNaN(value) && value != Y)
                {
                    SetValue(YProperty, value);
                }
            }
        }
        private static void changeYProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(TopProperty, e.NewValue);
        }

        public static readonly DependencyProperty ZProperty = DependencyProperty.Register("Z", typeof(int), typeof(GameBase), new PropertyMetadata(new PropertyChangedCallback(changeZProperty)));

        public int Z
        {
            get { return (int)GetValue(ZProperty); }
            set
            {
                if (value != Z)
                {
                    SetValue(ZProperty, value);
                }
            }
        }

        private static void changeZProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Copying into ZIndex lets Z decide which sibling sprites are drawn on top.
            d.SetValue(ZIndexProperty, e.NewValue);
        }


        /// <summary>
        /// The element is collapsed and excluded from hit testing, so it never draws or takes
        /// input; AutoPlay starts playback as soon as a source is set.
        /// </summary>
        internal MediaElement sound = new MediaElement { IsHitTestVisible = false, Visibility = Visibility.Collapsed, AutoPlay = true };

        public static BitmapImage GetImage(string uri)
        {
            return new BitmapImage(new Uri(uri, UriKind.Relative))
            { CreateOptions = BitmapCreateOptions.None };
        }
        public static BitmapImage GetImageFromStream(StreamResourceInfo stream)
        {
            BitmapImage b = new BitmapImage();
            b.CreateOptions = BitmapCreateOptions.None;
            b.SetSource(stream.Stream);
            // Rewinding after decoding lets the same StreamResourceInfo be decoded again later, as
            // bullet and mapUI do with their cached streams.
            stream.Stream.Position = 0;
            return b;
        }
        public double SoundVolume { get { return sound.Volume; } set { sound.Volume = value; } }
        public void MakeSound(string uri, bool loop)
        {
            sound.Source = new Uri(uri, UriKind.Relative);
            // Playback always restarts from the beginning, even when the same source is already
            // set.
            sound.Position = new System.TimeSpan(0);
            SoundStart(loop);
        }
        public void MakeSound(Stream ms, bool loop)
        {
            sound.SetSource(ms);
            sound.Position = new System.TimeSpan(0);
            SoundStart(loop);
        }
        public void SoundStart(bool loop)
        {
            // Detaching first keeps at most one handler attached across repeated calls; the
            // handler is attached again only when looping is asked for.
            sound.MediaEnded -= new RoutedEventHandler(sound_MediaEnded);
            if (loop)
            {
                sound.MediaEnded += new RoutedEventHandler(sound_MediaEnded);
            }
            sound.Play();
        }
        public void SoundStop()
        {
            // Detaching before stopping means a later non-looping play of this element won't be
            // restarted by a leftover handler.
            sound.MediaEnded -= new RoutedEventHandler(sound_MediaEnded);
            sound.Stop();
        }
        public void sound_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinds whichever element raised the event and plays it again, which is what repeats
            // a looping sound.
            MediaElement ME = sender as MediaElement;
            ME.Position = new System.TimeSpan(0);
            ME.Play();
        }


    }
}
