/*
 * Carries one activity for a view: its texts, images, display flags, SEO fields, a list of date
 * strings and its sessions as SessionModel items.
 */
using System.Collections.Generic;

namespace Activity.Models
{
    public class ActivityViewModel
    {
        /// <summary>
        /// Only Sessions is created here, so it starts empty rather than null; GroupDate stays null
        /// until assigned.
        /// </summary>
        public ActivityViewModel()
        {
            Sessions = new List<SessionModel>();
        }

        public int ActivityID { get; set; }

        public string ActivityName { get; set; }

        public string Description { get; set; }

        public string Organizer { get; set; }

        public string ActivityHrefName { get; set; }

        public string BannerWebImage { get; set; }

        public string BannerMobileImage { get; set; }

        public string OrganizerImage { get; set; }

        public bool IsShow { get; set; }

        public bool IsMultipleAdult { get; set; }

        public bool IsMultipleChild { get; set; }

        public bool IsShowIdentity { get; set; }

        public bool IsShowParenting { get; set; }

        public string SEODescription { get; set; }

        public string SEOImage { get; set; }
        
        public List<string> GroupDate { get; set; }

        public List<SessionModel> Sessions { get; set; }
    }
}
