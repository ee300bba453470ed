// Stand-in for ELMAH (elmah.corelibrary is not served by NuGet here): the members that the site
// calls. An error logged is written, with its time, type, message and stack trace, to the web
// host's standard error (.run/fastcgi.log when started by run.sh).
using System;
using System.Web;

namespace Elmah
{
    public class Error
    {
        public Error(Exception e)
        {
            Exception = e;
            Time = DateTime.Now;
        }

        public Exception Exception { get; }

        public DateTime Time { get; }
    }

    public class ErrorLog
    {
        public static ErrorLog GetDefault(HttpContext context)
        {
            return new ErrorLog();
        }

        public void Log(Error error)
        {
            Console.Error.WriteLine("ELMAH {0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}{4}", error.Time, error.Exception.GetType(), error.Exception.Message, Environment.NewLine, error.Exception.StackTrace);
        }
    }
}
