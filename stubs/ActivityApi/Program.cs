// Stand-in for the hosts that the site talks to and that can't be had here: the Activity API server
// (api/Activity/...), the member portal's sign-in page (Account/Login) and, in MemberDatabase.cs, the
// portal's SQL Server member database. Events come from seed.json and members from members.json;
// registrations live in memory. Started by run.sh with the site's EncryptPwd setting.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Activity.Models;

// Reads both seed files once at start and passes the member list to the member database listener
// on port 14330. The session view, registration and RegisterInfo all lock the registration list,
// and that lock also covers changes to each session's Applications count. The session view works
// on a JSON copy of the seeded activity, so removing hidden sessions never alters the seed.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var events = JsonSerializer.Deserialize<List<SeedEvent>>(File.ReadAllText("seed.json"), json);
var members = JsonSerializer.Deserialize<List<SeedMember>>(File.ReadAllText("members.json"), json);
var registrations = new List<Registration>();
string encryptPwd = app.Configuration["EncryptPwd"];

MemberDatabase.Start(members, 14330);
app.UseStaticFiles();

app.MapGet("api/Activity/ActivityInfo/{href}", (string href) =>
    events.Find(e => e.Info.Href == href) is { } e ? Results.Json(e.Info) : Results.NotFound());

app.MapGet("api/Activity/OrtherActivityInfo/{activityId:int}", (int activityId) =>
    events.Where(e => e.Activity.IsShow && e.Info.ActivityID != activityId).Select(e => e.Info));

app.MapGet("api/Activity/{href}", (string href) =>
{
    var e = events.Find(x => x.Activity.ActivityHrefName == href);
    if (e == null)
        return Results.NotFound();
    lock (registrations)
    {
        var activity = JsonSerializer.Deserialize<ActivityViewModel>(JsonSerializer.Serialize(e.Activity));
        activity.Sessions.RemoveAll(s => !s.IsShow || s.IsDelete);
        return Results.Json(activity);
    }
});

app.MapPost("api/Activity/", (RegisterRequest r) =>
{
    lock (registrations)
    {
        var e = events.Find(x => x.Activity.Sessions.Any(s => s.SessionID == r.SessionID));
        var session = e?.Activity.Sessions.Find(s => s.SessionID == r.SessionID);
        string refusal =
            session == null || !session.IsShow || session.IsDelete ? "查無此場次" :
            DateTime.Now < session.RegStartDate || DateTime.Now > session.RegEndDate ? "此場次不在報名期間內" :
            registrations.Any(x => x.MemberID == r.MemberID && x.Session == session) ? "您已報名過此場次" :
            session.Applications + r.AdultCount + r.ChildCount > session.Limit ? "此場次名額已滿" : null;
        if (refusal != null)
            return new RegisterResultDto { IsSuccessful = false, ResultMessage = refusal };

        var reg = new Registration(registrations.Count + 1, r.MemberID, r.IP, e.Activity, session, r.AdultCount, r.ChildCount,
            r.IdentityMappings ?? new(), r.InformationMappings ?? new());
        reg.IdentityMappings.ForEach(m => m.RegID = reg.RegID);
        reg.InformationMappings.ForEach(m => m.RegID = reg.RegID);
        registrations.Add(reg);
        session.Applications += r.AdultCount + r.ChildCount;

        string regNo = session.IsShowRegNo ? $"<li>報名序號：{reg.RegNo}</li>" : "";
        return new RegisterResultDto
        {
            IsSuccessful = true,
            ResultMessage = "報名成功",
            sessionid = session.SessionID,
            IsShowRegNo = session.IsShowRegNo,
            RegNo = reg.RegNo,
            Subject = $"【{e.Activity.ActivityName}】報名成功通知",
            Content = $"<p>{{UserName}} 您好：</p><p>您已完成「{H(e.Activity.ActivityName)}」的報名。</p><ul>" +
                $"<li>場次：{H(session.SessionName)}</li><li>時間：{H(session.Time)}</li><li>地點：{H(session.Place)}</li>" +
                $"<li>線上連結：{H(session.OnlineHref)}</li><li>報到時間：{H(session.CheckInTimeText)}</li>{regNo}</ul>" +
                $"<img src=\"{{ImagePath}}{e.Activity.BannerWebImage}\" alt=\"\" />"
        };
    }
});

app.MapGet("api/Activity/RegisterInfo/memberid/{memberId:int}/sessionid/{sessionId:int}", (int memberId, int sessionId) =>
{
    lock (registrations)
    {
        var reg = registrations.FindLast(x => x.MemberID == memberId && x.Session.SessionID == sessionId);
        if (reg == null)
            return Results.NotFound();
        return Results.Json(new RegisterCompleteDto
        {
            RegNo = reg.RegNo,
            IsShowRegNo = reg.Session.IsShowRegNo,
            ActivityName = reg.Activity.ActivityName,
            SessionName = reg.Session.SessionName,
            SessionTime = reg.Session.Time,
            SessionPlace = reg.Session.Place,
            OnlineHref = reg.Session.OnlineHref,
            CheckInTime = reg.Session.CheckInTimeText,
            Description = reg.Activity.Description,
            Organizer = reg.Activity.Organizer,
            BannerWebImage = reg.Activity.BannerWebImage,
            BannerMobileImage = reg.Activity.BannerMobileImage,
            OrganizerImage = reg.Activity.OrganizerImage,
            AdultCount = reg.AdultCount,
            ChildCount = reg.ChildCount
        });
    }
});

// The member portal's sign-in page: sets the cookie "profile" as the portal does and goes back to ReturnUrl.
app.MapGet("Account/Login", (string ReturnUrl) => LoginForm(ReturnUrl, ""));

app.MapPost("Account/Login", (HttpContext context, [Microsoft.AspNetCore.Mvc.FromForm] string Account, [Microsoft.AspNetCore.Mvc.FromForm] string ReturnUrl) =>
{
    var m = members.Find(x => x.Account == Account);
    if (m == null)
        return LoginForm(ReturnUrl, "查無此帳號");
    string profile = string.Join("&", new[] { ("uid", m.Account), ("mid", m.MemberID.ToString()), ("uname", m.UserName),
        ("unick", m.NickName), ("em", m.Email), ("sem", m.Email) }.Select(p => p.Item1 + "=" + Encrypt(p.Item2)));
    // Written by hand: the value keeps its '&' and '=' unescaped, as the site splits it.
    context.Response.Headers.Append("Set-Cookie", $"profile={profile}; path=/; httponly");
    return Results.Redirect(ReturnUrl);
}).DisableAntiforgery();

app.Run();

// The inverse of stubs/Libraries/TalvoVik2017.cs: Base64 of IV + AES-256-CBC, key SHA-256 of EncryptPwd.
string Encrypt(string text)
{
    using var aes = Aes.Create();
    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(encryptPwd));
    return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), aes.IV)).ToArray());
}

static string H(string text) => WebUtility.HtmlEncode(text);

static IResult LoginForm(string returnUrl, string message) => Results.Content(
    $"<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>會員登入</title></head><body><h1>會員登入</h1><p>{H(message)}</p>" +
    $"<form method=\"post\"><input type=\"hidden\" name=\"ReturnUrl\" value=\"{H(returnUrl)}\" />" +
    "<label>帳號 <input name=\"Account\" /></label> <button type=\"submit\">登入</button></form></body></html>", "text/html; charset=utf-8");

record SeedEvent(ActivityInfoModel Info, ActivityViewModel Activity);

record SeedMember(string Account, int MemberID, string UserName, string NickName, string Email, Dictionary<string, string> Profile);

record RegisterRequest(int SessionID, int MemberID, string IP, int AdultCount, int ChildCount,
    List<RegisterIdentityMappingModel> IdentityMappings, List<RegisterSourceOfInformationMapping> InformationMappings);

record Registration(int RegID, int MemberID, string IP, ActivityViewModel Activity, SessionModel Session, int AdultCount, int ChildCount,
    List<RegisterIdentityMappingModel> IdentityMappings, List<RegisterSourceOfInformationMapping> InformationMappings)
{
    public string RegNo => $"A{Session.SessionID:D4}{RegID:D5}";
}
