/*
 * Fill state of one session; IsFull is its own flag, and Limit and CurrentRegister may be null.
 */
namespace Activity.Models
{
    public class SessionStatusData
    {
        public int SessionId { get; set; }

        public bool IsFull { get; set; }

        public int? Limit { get; set; }

        public int? CurrentRegister { get; set; }

    }
}
