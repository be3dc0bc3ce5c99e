/*
 * Downloads a zip package with one WebClient and reads numbered entries from it (1.png, 2.png, …
 * or 1.wma, 2.wma, …) until the first missing number. The entries found are handed to loadComplate
 * subscribers as one list. Download progress is passed on through loadProgressCheanged. Each load
 * call attaches its completion handler, and that handler detaches itself when it runs, so a load
 * should finish before the next one starts on the same Loader. loadHandler is invoked without a
 * null check, so a loadComplate subscriber must be attached before any load completes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Resources;
using System.IO;
using System.Windows;

namespace gamekz
{
    public class Loader
    {

        public delegate void loadComplateEventHandler(List<StreamResourceInfo> resources);
        public delegate void loadProgressChangedHandler(int prosent);
        private loadComplateEventHandler loadHandler;
        public event loadComplateEventHandler loadComplate
        {
            add { this.loadHandler += value; }
            remove { this.loadHandler -= value; }
        }

        private loadProgressChangedHandler progressChanged;
        public event loadProgressChangedHandler loadProgressCheanged
        {
            add{progressChanged += value;}
            remove { progressChanged -= value; }
        }

        WebClient wc;

        public Loader()
        {
            wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Forwards WebClient's percentage (0–100) only when a progress listener is attached.
            if (progressChanged != null) progressChanged(e.ProgressPercentage);
        }
        /// <summary>
        /// 开始加载资源
        /// </summary>
        /// <param name="uri"></param>
        public void loadPng(string uri)
        {
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wcPng_OpenReadCompleted);
            // The relative path gets "../" in front, so "res/a.zip" is requested as
            // "../res/a.zip", resolved against the WebClient's base address.
            wc.OpenReadAsync(new Uri( "../" + uri, UriKind.Relative));
        }
        public void loadPngAbs(string uri)
        {
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wcPng_OpenReadCompleted);
            wc.OpenReadAsync(new Uri(uri, UriKind.Absolute));
        }
        public void loadWma(string uri)
        {
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wcWma_OpenReadCompleted);
            wc.OpenReadAsync(new Uri( "../" + uri, UriKind.Relative));
        }
        public void loadWmaAbs(string uri)
        {
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wcWma_OpenReadCompleted);
            wc.OpenReadAsync(new Uri(uri, UriKind.Absolute));
        }
        /// <summary>
        /// WebClient加载Wma资源的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wcWma_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Detached again, so a later load on this Loader runs only its own handler.
            wc.OpenReadCompleted -= new OpenReadCompletedEventHandler(wcWma_OpenReadCompleted);
            // When a download fails, loadComplate is raised with an empty list, as for a zip
            // without 1.wma.
            if (e.Error == null)
            {
                complate(e.Result, ".wma");
            }
            else
            {
                loadHandler(new List<StreamResourceInfo>());
            }
        }

        /// <summary>
        /// WebClient加载Png资源的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wcPng_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Removed before the result is handled, so a later loadWma on this Loader does not
            // also trigger the png path.
            wc.OpenReadCompleted -= new OpenReadCompletedEventHandler(wcPng_OpenReadCompleted);
            if (e.Error == null)
            {
                complate(e.Result, ".png");
            }
            else
            {
                // A failed download still raises loadComplate, with an empty list, so callers
                // cannot tell it apart from a package that has no 1.png.
                loadHandler(new List<StreamResourceInfo>());
            }
        }
        /// <summary>
        /// 加载完成后执行事件的处理逻辑
        /// </summary>
        /// <param name="result">Result是从WebClient中返回的加载好的结果。</param>
        /// <param name="ext">ext是资源类型</param>
        private void complate(Stream result, string ext)
        {
            List<StreamResourceInfo> resources = new List<StreamResourceInfo>();
            // The downloaded stream is wrapped with a null content type so that
            // Application.GetResourceStream can look up entries inside it by name.
            var zipStream = new StreamResourceInfo(result, null);
            // Numbers are tried from 1 upward and the loop stops at the first gap. For example, a
            // zip with 1.png, 2.png and 4.png yields two resources. At most 999 entries are read.
            for (int i = 1; i < 1000; i++)
            {
                StreamResourceInfo png = Application.GetResourceStream(zipStream, new Uri(i.ToString() + ext, UriKind.Relative));
                if (png != null)
                {
                    resources.Add(png);
                }
                else
                {
                    break;
                }
            }
            // Raised once per load, even when the list is empty.
            loadHandler(resources);
        }
    }

    /// <summary>
    /// ems is static, so every user of cacheRes shares the same list.
    /// </summary>
    public class cacheRes
    {
        /// <summary>
        /// 缓存目录.
        /// </summary>
        public static List<StreamResourceInfo> ems = new List<StreamResourceInfo>();
    }
}
