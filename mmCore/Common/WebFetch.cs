/*
 * Fetches one URL on a thread-pool thread. It sends a GET when no form is given, otherwise a POST
 * of the form fields, and reads the reply as UTF-8. Run catches any failure, reports it through
 * ExceptionManager, and still raises OnFinished with an empty Result. The object passed to Fetch
 * comes back unchanged in FetchEventArgs.Data, so one handler can tell fetches apart.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading;

namespace mmCore.Common
{
    /// <summary>
    /// Downloads one page (a form POST when form values are given) on a thread-pool thread and
    /// raises OnFinished there, once per Fetch, also after a failure (with an empty Result).
    /// </summary>
    public class WebFetch
    {
        readonly string _mUrl;
        readonly List<Tuple<string, string>> _mForm;

        public event EventHandler<FetchEventArgs> OnFinished;

        public WebFetch(string url)
            : this(url, null)
        {
        }

        public WebFetch(string url, List<Tuple<string, string>> form)
        {
            _mUrl = url;
            _mForm = form;
        }

        public void Fetch()
        {
            Fetch(null);
        }

        public void Fetch(object data)
        {
            // The data is captured per call. Overlapping fetches on one instance each hand back
            // their own data, and their OnFinished calls can come in any order.
            ThreadPool.QueueUserWorkItem(o => Run(data));
        }

        void Run(object data)
        {
            string result = string.Empty;
            try
            {
                using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                {
                    if (_mForm == null)
                    {
                        result = wc.DownloadString(_mUrl);
                    }
                    else
                    {
                        var values = new NameValueCollection();
                        foreach (var field in _mForm)
                            values.Add(field.Item1, field.Item2);
                        result = Encoding.UTF8.GetString(wc.UploadValues(_mUrl, values));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.ReportError(ex);
            }

            var handler = OnFinished;
            if (handler != null)
                handler(this, new FetchEventArgs { Result = result, Data = data });
        }
    }
}
