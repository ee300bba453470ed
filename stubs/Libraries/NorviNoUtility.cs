// Stand-in for the maker's library NorviNoUtility, which can't be had here: the members that the
// site calls to read the signed-in member and to send mail.
using System.Net.Mail;
using System.Text;
using System.Web;
using TalvoVik2017;

namespace NorviNoUtility.Models
{
    /// <summary>
    /// The member that the member portal's "profile" cookie carries.
    /// </summary>
    public class MemberModel
    {
        public string Account { get; set; }

        public int MemberID { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }

        public string Email { get; set; }
    }
}

namespace NorviNoUtility.Member
{
    public static class MemberHelper
    {
        private static readonly string[] Keys = { "uid=", "mid=", "uname=", "unick=", "em=" };

        /// <summary>
        /// Reads the cookie "profile" of the current request: the parts uid=, mid=, uname=, unick=
        /// and em= (an optional sem= follows), joined by '&amp;', each encrypted with encryptPwd.
        /// Returns null when there is no cookie or a part does not decrypt.
        /// </summary>
        public static Models.MemberModel GetMember(string encryptPwd)
        {
            var cookie = HttpContext.Current?.Request.Cookies["profile"];
            if (cookie == null)
                return null;

            var parts = cookie.Value.Split('&');
            var values = new string[Keys.Length];
            for (int i = 0; i < Keys.Length; i++)
            {
                if (i >= parts.Length || !parts[i].StartsWith(Keys[i]))
                    return null;
                var result = StringHelper.decrypt(parts[i].Substring(Keys[i].Length), encryptPwd);
                if (!result.Item1)
                    return null;
                values[i] = result.Item2;
            }

            int memberId;
            if (!int.TryParse(values[1], out memberId))
                return null;
            return new Models.MemberModel { Account = values[0], MemberID = memberId, UserName = values[2], NickName = values[3], Email = values[4] };
        }
    }
}

namespace NorviNoUtility.Mail
{
    public static class MailHelper
    {
        /// <summary>
        /// Sends an HTML mail through the SMTP server on host. An empty fromName or cc is left out.
        /// SMTP errors are thrown to the caller.
        /// </summary>
        public static void SendMail(string from, string fromName, string to, string cc, string subject, string body, string host)
        {
            using (var message = new MailMessage())
            using (var client = new SmtpClient(host))
            {
                message.From = string.IsNullOrEmpty(fromName) ? new MailAddress(from) : new MailAddress(from, fromName);
                message.To.Add(to);
                if (!string.IsNullOrEmpty(cc))
                    message.CC.Add(cc);
                message.Subject = subject;
                message.SubjectEncoding = Encoding.UTF8;
                message.Body = body;
                message.BodyEncoding = Encoding.UTF8;
                message.IsBodyHtml = true;
                client.Send(message);
            }
        }
    }
}
