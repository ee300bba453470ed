/*
 * Signed-in member data that MemberHelper.GetMember builds from the member library; UserID is not
 * set there.
 */
namespace Activity.Service
{
    public class WebMember
    {
        public int MemberID { get; set; }

        public string NickName { get; set; }

        public string UserName  { get; set; }

        public string Email { get; set; }

        public string UserID { get; set; }

        public string Account { get; set; }
    }
}
