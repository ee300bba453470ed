/*
 * Looks up one member's profile by id on the Membership connection with a parameterized query,
 * returning the first row as a MemberProfile or null when none match; the context is disposed on
 * return.
 */
using Activity.Models;
using System.Linq;

namespace Activity.Service
{
    public class MemberService
    {
        public MemberProfile GetMember(int memberid)
        {
            using (var db = new System.Data.Entity.DbContext("Membership"))
            {
                string sql = @"select MemberID,UserName,NickName,SecondaryEmail,HomePhone,MobilePhone,Address
                                from HS_MemberProfile where memberid = @memberid";

                var member = db.Database.SqlQuery<MemberProfile>(
                    sql,
                    new System.Data.SqlClient.SqlParameter("memberid", memberid)).FirstOrDefault();

                return member;
            }
        }
    }
}
