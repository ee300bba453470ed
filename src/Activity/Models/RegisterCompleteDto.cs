/*
 * Values shown after a finished registration: the number and whether to show it, activity and
 * session details, check-in time, images and the head counts.
 */
namespace Activity.Models
{
    public class RegisterCompleteDto
    {
        public string RegNo { get; set; }

        public bool IsShowRegNo { get; set; }

        public string ActivityName { get; set; }

        public string SessionName { get; set; }

        public string SessionTime { get; set; }

        public string SessionPlace { get; set; }

        public string OnlineHref { get; set; }

        public string CheckInTime { get; set; }

        public string Description { get; set; }

        public string Organizer { get; set; }

        public string BannerWebImage { get; set; }

        public string BannerMobileImage { get; set; }

        public string OrganizerImage { get; set; }

        /// <summary>
        /// Plain ints, so an unset count reads as zero rather than missing.
        /// </summary>
        public int AdultCount { get; set; }

        public int ChildCount { get;set; }
    }
}
