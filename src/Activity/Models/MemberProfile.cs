/*
 * Member contact details filled by MemberService.GetMember from its HS_MemberProfile query,
 * matched to these properties by column name.
 */
namespace Activity.Models
{
    public class MemberProfile
    {
        public int MemberID { get; set; }

        public string UserName { get; set; }

        public string SecondaryEmail { get; set; }

        public string HomePhone { get; set; }

        public string MobilePhone { get; set; }

        public string Address { get; set; }
    }
}
