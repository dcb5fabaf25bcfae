using System;

namespace mmCore.Common
{
    /// <summary>
    /// Hands errors caught anywhere, worker threads included, to whoever shows them.
    /// </summary>
    public static class ExceptionManager
    {
        public static event Action<Exception> OnException;

        public static void ReportError(Exception ex)
        {
            var handler = OnException;
            if (handler != null)
                handler(ex);
        }
    }
}
