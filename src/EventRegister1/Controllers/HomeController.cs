/*
 * Serves the event pages of a registration site: an event's info page, a login gate, the
 * application form, the form's submission, a completion page and logout. Every action fetches its
 * data as JSON from a back-end API whose base address comes from the APIHref setting, and blocks
 * on the HTTP call with .Result. Image fields are turned into full URLs by prefixing the ImageUrl
 * setting. Login and Apply send the visitor back and forth depending on whether a member is signed
 * in. That check needs both a current member from MemberHelper and an existing profile from
 * MemberService.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Mvc;
using Activity.Models;
using Activity.Service;
using NorviNoUtility.Mail;
using Newtonsoft.Json;
using System.Text;
using Elmah;

namespace EventRegister1.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One client is shared by all requests and controller instances, so per-request settings
        /// such as headers must not be changed on it.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Profile lookup used by every action's login check. A member counts as logged in only if
        /// MemberHelper returns one and this service also finds a profile for its MemberID.
        /// </summary>
        MemberService memberservice;
        public HomeController()
        {
            this.memberservice = new MemberService();

        }
        /// <summary>
        /// 活動列表
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// 活動介紹頁面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Info(string id)
        {
            InfoViewModel infoViewModel = new InfoViewModel();
            // The id is appended to the route as given. A blank id still produces a request, and
            // that request ends on the OK or non-OK branch below.
            string url = ConfigurationManager.AppSettings["APIHref"] + "api/Activity/ActivityInfo/" + id;
            // Sets the protocol process-wide before the call so the API is reached over TLS 1.2.
            // The same line is repeated before each call in this controller.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpResponseMessage response = httpClient.GetAsync(url).Result;

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string result = response.Content.ReadAsStringAsync().Result;
                infoViewModel.ActivityInfo = JsonConvert.DeserializeObject<ActivityInfoModel>(result);
            }
            else
            {
                // Any non-OK status stops the page and sends the visitor to the error page.
                return Redirect("https://portal.example/Home/Error");
            }
            // An OK response whose id deserializes as 0 is treated as no such event and gets the
            // same error redirect.
            if (infoViewModel.ActivityInfo.id == 0)
            {
                return Redirect("https://portal.example/Home/Error");
            }
            // Each image field becomes ImageUrl plus the stored value. If the field is empty, the
            // result is just the ImageUrl prefix.
            infoViewModel.ActivityInfo.WebBannerImage = ConfigurationManager.AppSettings["ImageUrl"] + infoViewModel.ActivityInfo.WebBannerImage;
            infoViewModel.ActivityInfo.MobileBannerImage = ConfigurationManager.AppSettings["ImageUrl"] + infoViewModel.ActivityInfo.MobileBannerImage;
            infoViewModel.ActivityInfo.SEOImage = ConfigurationManager.AppSettings["ImageUrl"] + infoViewModel.ActivityInfo.SEOImage;
            infoViewModel.ActivityInfo.OrganizerImage = ConfigurationManager.AppSettings["ImageUrl"] + infoViewModel.ActivityInfo.OrganizerImage;
            // Builds the text "start-date (weekday) start-time ~ end-date (weekday) end-time" with
            // dates as yyyy-MM-dd and times as HH:mm. The weekday character comes from Week.
            infoViewModel.ActivityInfo.RegTime = infoViewModel.ActivityInfo.ActivityInfoRegStartDate.ToString("yyyy-MM-dd") + " (" + Week(infoViewModel.ActivityInfo.ActivityInfoRegStartDate) + ") " + infoViewModel.ActivityInfo.ActivityInfoRegStartDate.ToString("HH:mm") + " ~ " + infoViewModel.ActivityInfo.ActivityInfoRegEndDate.ToString("yyyy-MM-dd") + " (" + Week(infoViewModel.ActivityInfo.ActivityInfoRegEndDate) + ") " + infoViewModel.ActivityInfo.ActivityInfoRegEndDate.ToString("HH:mm");
            infoViewModel.ActivityInfo.InfoTime = infoViewModel.ActivityInfo.ActivityInfoTimeStartDate.ToString("yyyy-MM-dd") + " (" + Week(infoViewModel.ActivityInfo.ActivityInfoTimeStartDate) + ") " + infoViewModel.ActivityInfo.ActivityInfoTimeStartDate.ToString("HH:mm") + " ~ " + infoViewModel.ActivityInfo.ActivityInfoTimeEndDate.ToString("yyyy-MM-dd") + " (" + Week(infoViewModel.ActivityInfo.ActivityInfoTimeEndDate) + ") " + infoViewModel.ActivityInfo.ActivityInfoTimeEndDate.ToString("HH:mm");
            // The same range as RegTime but with the HH:mm parts left out, and ending with a
            // trailing space.
            infoViewModel.ActivityInfo.rightTime = infoViewModel.ActivityInfo.ActivityInfoRegStartDate.ToString("yyyy-MM-dd") + " (" + Week(infoViewModel.ActivityInfo.ActivityInfoRegStartDate) + ") ~ " + infoViewModel.ActivityInfo.ActivityInfoRegEndDate.ToString("yyyy-MM-dd") + " (" + Week(infoViewModel.ActivityInfo.ActivityInfoRegEndDate) + ") ";
            // Maps the numeric type to a label: 1 is in-person, 2 is in-person plus online, 3 is
            // online. Any other value leaves ActivityInfoType as it was deserialized.
            switch (infoViewModel.ActivityInfo.ActivityInfoTypes)
            {
                case 1:
                    infoViewModel.ActivityInfo.ActivityInfoType = "實體活動";
                    break;
                case 2:
                    infoViewModel.ActivityInfo.ActivityInfoType = "實體&線上同步活動";
                    break;
                case 3:
                    infoViewModel.ActivityInfo.ActivityInfoType = "線上活動";
                    break;
                default:
                    break;
            }

            // Points the event's link at this site's apply page, so Href must hold the id that
            // Apply expects.
            infoViewModel.ActivityInfo.Href = ConfigurationManager.AppSettings["EventHref"] + "home/apply/" + infoViewModel.ActivityInfo.Href;
            if (infoViewModel.ActivityInfo.IsShowOrtherActivity)
            {
                // Related events are requested by ActivityID, not by the id from the route.
                string ortherurl = ConfigurationManager.AppSettings["APIHref"] + "api/Activity/OrtherActivityInfo/" + infoViewModel.ActivityInfo.ActivityID.ToString();
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpResponseMessage response1 = httpClient.GetAsync(ortherurl).Result;
                if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string result = response1.Content.ReadAsStringAsync().Result;
                    infoViewModel.OrtherActivities = JsonConvert.DeserializeObject<List<ActivityInfoModel>>(result);
                }

                // Each related event gets the same type label, registration range and banner
                // prefix as the main event. Its link goes to this site's info page rather than the
                // apply page.
                foreach (var item in infoViewModel.OrtherActivities.ToList())
                {
                    switch (item.ActivityInfoTypes)
                    {
                        case 1:
                            item.ActivityInfoType = "實體活動";
                            break;
                        case 2:
                            item.ActivityInfoType = "實體&線上同步活動";
                            break;
                        case 3:
                            item.ActivityInfoType = "線上活動";
                            break;
                        default:
                            break;
                    }
                    item.RegTime = item.ActivityInfoRegStartDate.ToString("yyyy-MM-dd") + " (" + Week(item.ActivityInfoRegStartDate) + ") " + item.ActivityInfoRegStartDate.ToString("HH:mm") + " ~ " + item.ActivityInfoRegEndDate.ToString("yyyy-MM-dd") + " (" + Week(item.ActivityInfoRegEndDate) + ") " + item.ActivityInfoRegEndDate.ToString("HH:mm");
                    item.WebBannerImage = ConfigurationManager.AppSettings["ImageUrl"] + item.WebBannerImage;
                    item.Href = ConfigurationManager.AppSettings["EventHref"] + "home/info/" + item.Href;
                }
            }

            // Only sets a flag for the view here; Info does not require a login.
            bool isLogin = false;
            var member = MemberHelper.GetMember();
            if (member != null)
            {
                var memberProfile = this.memberservice.GetMember(member.MemberID);
                if (memberProfile != null)
                {
                    isLogin = true;
                }
            }
            // The view receives the flag under the name isLogin, with a lower-case i.
            ViewBag.isLogin = isLogin;
            return View(infoViewModel);
        }

        /// <summary>
        /// 活動報名頁面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Login(string id)
        {
            //登入過
            var member = MemberHelper.GetMember();
            bool isLogin = false;
            if (member != null)
            {
                var memberProfile = this.memberservice.GetMember(member.MemberID);
                if (memberProfile != null)
                {
                    isLogin = true;
                }
            }
            if (isLogin)
            {
                return RedirectToAction("Apply", new { id = id});
            }

            //未登入過，必須登入

            ActivityViewModel activityViewModel = new ActivityViewModel();
            // With a blank id no API call is made, and the view gets an empty ActivityViewModel
            // with no href set.
            if (!string.IsNullOrWhiteSpace(id))
            {
                string url = ConfigurationManager.AppSettings["APIHref"] + "api/Activity/" + id;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpResponseMessage response = httpClient.GetAsync(url).Result;


                // A non-OK response leaves the empty model in place, and the image prefixing below
                // still runs on its fields.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string result = response.Content.ReadAsStringAsync().Result;
                    activityViewModel = JsonConvert.DeserializeObject<ActivityViewModel>(result);
                }


                activityViewModel.BannerWebImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.BannerWebImage;
                activityViewModel.BannerMobileImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.BannerMobileImage;
                activityViewModel.OrganizerImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.OrganizerImage;
                // Link the login page offers back to the apply page for this event.
                ViewBag.href = ConfigurationManager.AppSettings["EventHref"] + "home/apply/" + id;
            }
            return View(activityViewModel);
        }

        /// <summary>
        /// 活動報名頁面
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
       public ActionResult Apply(string id)
        {
            // Apply and Login redirect to each other. A signed-out visitor is sent to Login, and a
            // signed-in one is sent from Login to here. As long as both use the same check, this
            // cannot loop.
            bool isLogin = false;
            var member = MemberHelper.GetMember();
            if (member != null)
            {
                var memberProfile = this.memberservice.GetMember(member.MemberID);
                if (memberProfile != null)
                {
                    ViewBag.IsLogin = true;
                    // Display name prefers UserName and falls back to NickName when UserName is
                    // null, empty or whitespace.
                    ViewBag.Name = string.IsNullOrWhiteSpace(member.UserName) ? member.NickName : member.UserName;
                    ViewBag.EMail = member.Email;
                    ViewBag.HomePhone = memberProfile.HomePhone;
                    ViewBag.MobilePhone = memberProfile.MobilePhone;
                    ViewBag.MemberID = member.MemberID;
                    isLogin = true;
                }
            }

            // The member's contact details are only put in ViewBag on the logged-in path, because
            // the form needs them prefilled.
            if (!isLogin)
            {
                return RedirectToAction("Login", new { id = id});
            }

            ActivityViewModel activityViewModel = new ActivityViewModel();
            string url = ConfigurationManager.AppSettings["APIHref"] + "api/Activity/" + id;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpResponseMessage response = httpClient.GetAsync(url).Result;


            // Unlike Info, a non-OK response does not redirect. Processing continues with an empty
            // model.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string result = response.Content.ReadAsStringAsync().Result;
                activityViewModel = JsonConvert.DeserializeObject<ActivityViewModel>(result);
            }
            activityViewModel.BannerWebImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.BannerWebImage;
            activityViewModel.BannerMobileImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.BannerMobileImage;
            activityViewModel.SEOImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.SEOImage;
            activityViewModel.OrganizerImage = ConfigurationManager.AppSettings["ImageUrl"] + activityViewModel.OrganizerImage;




            // Sessions must not be null, and each session Time must be at least ten characters
            // long, or Substring below throws.
            var results =
                activityViewModel.Sessions.Select(x => x.Time).ToList();

            activityViewModel.GroupDate = new List<string>();
            foreach (string result in results)
            {

                // Groups sessions by the first ten characters of their Time string. For example,
                // two sessions whose Time values share the same first ten characters produce a
                // single GroupDate entry once Distinct runs.
                string sr = result.Substring(0, 10);
                activityViewModel.GroupDate.Add(sr);
            }
            activityViewModel.GroupDate = activityViewModel.GroupDate.Distinct().ToList();
            return View(activityViewModel);
        }

        /// <summary>
        /// 活動報名提交
        /// </summary>
        /// <param name="registerViewModel"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Register(RegisterViewModel registerViewModel)
        {
            // Returns JSON with IsSuccessful and ResultMessage for the page's script. Each failed
            // check returns early, in this order: not logged in, no session chosen, no attendees.
            RegisterResultDto registerResultDto = new RegisterResultDto();
            var member = MemberHelper.GetMember();
            bool isLogin = false;
            if (member != null)
            {
                var memberProfile = this.memberservice.GetMember(member.MemberID);
                if (memberProfile != null)
                {
                    isLogin = true;
                }
            }
            // The login check is repeated on the post because the session may have ended after the
            // form was shown.
            if (!isLogin)
            {
                registerResultDto.IsSuccessful = false;
                registerResultDto.ResultMessage = "請重新登入會員";
                return Json(registerResultDto);

            }

            // SessionID 0 means no session was picked.
            if (registerViewModel.SessionID == 0)
            {
                registerResultDto.IsSuccessful = false;
                registerResultDto.ResultMessage = "請選擇場次";
                return Json(registerResultDto);
            }
            // Only the case where both counts are zero is rejected. One adult and zero children,
            // for example, passes this check.
            if (registerViewModel.AdultCount == 0 && registerViewModel.ChildCount == 0)
            {
                registerResultDto.IsSuccessful = false;
                registerResultDto.ResultMessage = "請確認參加人數";
                return Json(registerResultDto);
            }


            #region Api
            string url = ConfigurationManager.AppSettings["APIHref"] + "api/Activity/";

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Each selected identity and information source is wrapped in a mapping object for the
            // API body. A null selection becomes an empty list.
            List<RegisterIdentityMappingModel> IdentityMappings = new List<RegisterIdentityMappingModel>();
            if (registerViewModel.Identitys != null)
            {
                foreach (var Identity in registerViewModel.Identitys)
                {
                    RegisterIdentityMappingModel registerIdentityMappingModel = new RegisterIdentityMappingModel();
                    registerIdentityMappingModel.Identity = Identity;
                    IdentityMappings.Add(registerIdentityMappingModel);
                }
            }

            List<RegisterSourceOfInformationMapping> InformationMappings = new List<RegisterSourceOfInformationMapping>();

            if (registerViewModel.Sources != null)
            {
                foreach (var Source in registerViewModel.Sources)
                {
                    RegisterSourceOfInformationMapping registerSourceOfInformationMapping = new RegisterSourceOfInformationMapping();
                    registerSourceOfInformationMapping.Information = Source;
                    InformationMappings.Add(registerSourceOfInformationMapping);
                }
            }


            // The member comes from the login session, never from the posted form, and the client
            // IP is taken from the request.
            var postData = new
            {
                SessionID = registerViewModel.SessionID,
                MemberID = member.MemberID,
                IP = this.Request.UserHostAddress,
                AdultCount = registerViewModel.AdultCount,
                ChildCount = registerViewModel.ChildCount,
                IdentityMappings = IdentityMappings,
                InformationMappings = InformationMappings


            };
            string jsonDataToSend = JsonConvert.SerializeObject(postData);
            var content = new StringContent(jsonDataToSend, Encoding.UTF8, "application/json");
            // Posts to the base activity route. Only an OK status is read as a registration
            // result. Any other status returns the system-error message.
            HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                //取回結果
                string result = response.Content.ReadAsStringAsync().Result;
                registerResultDto = JsonConvert.DeserializeObject<RegisterResultDto>(result);
                // The confirmation mail goes out only when the API reports success and the member
                // has an e-mail address. Subject and body template come from the API's response.
                if (registerResultDto.IsSuccessful)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(member.Email))
                        {
                            string MailContnet = registerResultDto.Content;
                            string Name = string.IsNullOrWhiteSpace(member.UserName) ? member.NickName : member.UserName;
                            string ImagePath = ConfigurationManager.AppSettings["ImageUrl"];
                            // Fills the {UserName} and {ImagePath} placeholders in the template.
                            // Other placeholders are left as they are.
                            MailContnet = MailContnet.Replace("{UserName}", Name);

                            MailContnet = MailContnet.Replace("{ImagePath}", ImagePath);

                            MailHelper.SendMail(ConfigurationManager.AppSettings["MailFrom"], "", member.Email, "", registerResultDto.Subject, MailContnet, ConfigurationManager.AppSettings["MailHost"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while sending mail is logged with Elmah and not raised. The
                        // caller still gets the API's result, so a successful registration stays
                        // successful.
                        ErrorLog.GetDefault(this.HttpContext.ApplicationInstance.Context).Log(new Error(ex));
                        return Json(registerResultDto);
                    }
                }
            }
            else
            {
                registerResultDto.IsSuccessful = false;
                registerResultDto.ResultMessage = "系統錯誤";
                return Json(registerResultDto);
            }

            #endregion
            return Json(registerResultDto);
        }

        /// <summary>
        /// 報名完成
        /// </summary>
        /// <returns></returns>
        public ActionResult Complete(int id)
        {
            // Without a member, the view shows an error and gets the id back so it can offer a way
            // to log in. No API call is made in that case.
            var member = MemberHelper.GetMember();
            if (member == null)
            {
                ViewBag.ErrorMessage = "沒有登入會員";
                ViewBag.isLogin = false;
                ViewBag.id = id;
                return View();
            }
            ViewBag.MemberID = member.MemberID;
            ViewBag.isLogin = true;
            RegisterCompleteDto registerCompleteDto = new RegisterCompleteDto();
            // Registration details are looked up by both member and session. The id parameter here
            // is a session id, not an event id.
            string url = ConfigurationManager.AppSettings["APIHref"] + "api/Activity/RegisterInfo/memberid/" + member.MemberID.ToString() + "/sessionid/" + id.ToString();

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpResponseMessage response = httpClient.GetAsync(url).Result;


            // A non-OK response leaves an empty DTO, and only the image fields are filled in with
            // the bare ImageUrl prefix.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string result = response.Content.ReadAsStringAsync().Result;
                registerCompleteDto = JsonConvert.DeserializeObject<RegisterCompleteDto>(result);
            }


            registerCompleteDto.BannerWebImage = ConfigurationManager.AppSettings["ImageUrl"] + registerCompleteDto.BannerWebImage;
            registerCompleteDto.BannerMobileImage = ConfigurationManager.AppSettings["ImageUrl"] + registerCompleteDto.BannerMobileImage;
            registerCompleteDto.OrganizerImage = ConfigurationManager.AppSettings["ImageUrl"] + registerCompleteDto.OrganizerImage;
            // Same UserName-then-NickName fallback as Apply and the mail text.
            ViewBag.Name = string.IsNullOrWhiteSpace(member.UserName) ? member.NickName : member.UserName;
            return View(registerCompleteDto);
        }



        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Logout(string id)
        {
            // After logging out, the visitor lands on the Login page for the same event. The
            // member is now signed out, so Login shows its form instead of redirecting.
            MemberHelper.Logout();
            return RedirectToAction("Login", new { id = id });
        }

        /// <summary>
        /// 日期為星期幾
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private string Week(DateTime date)
        {
            // Indexed by DayOfWeek, where Sunday is 0 and Saturday is 6. For example, a Wednesday
            // gives index 3 and returns "三".
            string[] day = new string[] { "日", "一", "二", "三", "四", "五", "六" };
            string result = day[Convert.ToInt32(date.DayOfWeek)];
            return result;
        }
    }
}
