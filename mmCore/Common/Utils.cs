using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace mmCore.Common
{
    public static class Utils
    {
        /// <summary>
        /// Saves the resource at url to localFile on a worker thread; a failure is reported, not
        /// thrown.
        /// </summary>
        public static void Download(string url, string localFile)
        {
            RunReported(() =>
            {
                using (var wc = new WebClient())
                    wc.DownloadFile(url, localFile);
            });
        }

        /// <summary>
        /// Downloads the zip archive at url on a worker thread and extracts its files into folder.
        /// </summary>
        public static void DownloadAndExtract(string url, string folder)
        {
            RunReported(() =>
            {
                byte[] data;
                using (var wc = new WebClient())
                    data = wc.DownloadData(url);
                using (var zip = new ZipArchive(new MemoryStream(data)))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // Folders have no name; files land directly in folder.
                        if (string.IsNullOrEmpty(entry.Name))
                            continue;
                        using (var input = entry.Open())
                        using (var output = File.Create(Path.Combine(folder, entry.Name)))
                            input.CopyTo(output);
                    }
                }
            });
        }

        public static void OpenWebPage(string url)
        {
            var process = new Process();
            process.StartInfo.FileName = url;
            // Shell execute hands the URL to the default browser.
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }

        static void RunReported(Action action)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    ExceptionManager.ReportError(ex);
                }
            });
        }
    }
}
