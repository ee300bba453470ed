/*
 * Reads the signed-in member and signs out through a shared member library and a "profile" cookie,
 * both keyed by the EncryptPwd app setting. GetMember copies the library's member into a
 * WebMember. Logout calls GetCookie to decrypt the "sem" part of the cookie and, when that is
 * non-empty, sends the cookie back already expired.
 */
using NorviNoUtility.Models;
using System;
using System.Web;

namespace Activity.Service
{
    public class MemberHelper
    {
        public static WebMember GetMember()
        {
            var context = HttpContext.Current;
            if (context != null)
            {
                // ToString on the setting needs EncryptPwd to be configured; a missing key throws
                // here.
                var member = NorviNoUtility.Member.MemberHelper.GetMember(System.Configuration.ConfigurationManager.AppSettings["EncryptPwd"].ToString());

                if (member != null)
                {
                    // UserID is not set, so it stays null on the returned WebMember.
                    return new WebMember()
                    {
                        UserName = member.UserName,
                        NickName = member.NickName,
                        Account = member.Account,
                        Email = member.Email,
                        MemberID= member.MemberID
                    };
             }
            }
            // Null both outside a web request and when the library finds no member.
            return null;
        }

        public static void Logout()
        {
            var context = HttpContext.Current;
            if (context != null)
            {
                var myCookie = context.Request.Cookies["profile"];

                var semail = GetCookie("sem", myCookie);

                if (semail != "")
                {
                    myCookie.HttpOnly = true;
                    // A date a year back makes the browser drop the cookie.
                    myCookie.Expires = DateTime.Now.AddYears(-1);
                    myCookie.Domain = ".member-portal.example";
                    context.Response.SetCookie(myCookie);
                }
            }
        }

        private static string GetCookie(string name, HttpCookie myCookie)
        {
            // No cookie gives an empty result, which Logout treats as nothing to clear.
            if (myCookie == null)
                return "";

            var strValue = myCookie.Value;
            var profileValue = string.Empty;
            var arraryValue = strValue.Split('&');

            switch (name)
            {
                case "uid":
                    profileValue = arraryValue[0].Substring(4);
                    break;
                case "mid":
                    profileValue = arraryValue[1].Substring(4);
                    break;
                case "uname":
                    profileValue = arraryValue[2].Substring(6);
                    break;
                case "unick":
                    profileValue = arraryValue[3].Substring(6);
                    break;
                case "em":
                    profileValue = arraryValue[4].Substring(3);
                    break;
                case "sem":
                    if (arraryValue.Length > 5)
                        profileValue = arraryValue[5].Substring(4);
                    break;
            }

            profileValue = TalvoVik2017.StringHelper.decrypt(profileValue, System.Configuration.ConfigurationManager.AppSettings["EncryptPwd"]).Item2;
            return profileValue;
        }
    }
}
