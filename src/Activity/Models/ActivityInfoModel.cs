/*
 * Holds the data for one activity's information page: ids, link, name, organizer, summary, an int
 * type code, registration and event date ranges each with a show flag, description, a flag for
 * listing other activities and three images. The non athority region adds plain strings such as
 * time texts, a type text and SEO fields. It has no logic of its own.
 */
using System;

namespace Activity.Models
{
    public class ActivityInfoModel
    {
        public int id { get; set; }
        public int ActivityID { get; set; }

        public string Href { get; set; }

        public string ActivityName { get; set; }

        public string Organizer { get; set; }

        public string ActivityInfoSummary { get; set; }

        public int ActivityInfoTypes { get; set; }

        public bool IsShowReg { get; set; }

        public DateTime ActivityInfoRegStartDate { get; set; }

        public DateTime ActivityInfoRegEndDate { get; set; }

        public bool IsShowTime { get; set; }

        public DateTime ActivityInfoTimeStartDate { get; set; }

        public DateTime ActivityInfoTimeEndDate { get; set; }

        public string ActivityInfoDescription { get; set; }

        public bool IsShowOrtherActivity { get; set; }

        public string WebBannerImage { get; set; }

        public string MobileBannerImage { get; set; }

        public string OrganizerImage { get; set; }

        #region non athority
        public string RegTime { get; set; }

        public string InfoTime { get; set; }

        /// <summary>
        /// Distinct from the int ActivityInfoTypes above; the two names differ only by the trailing
        /// s.
        /// </summary>
        public string ActivityInfoType { get; set; }

        public string rightTime { get; set; }

        public string SEODescription { get; set; }

        public string SEOImage { get; set; }
        #endregion non athority
    }
}
