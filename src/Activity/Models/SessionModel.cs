/*
 * Describes one session of an activity: name, time, place or online link, check-in text, lecturer,
 * description, registration window, and flags for mail, deletion, display and showing the
 * registration number.
 */
using System;

namespace Activity.Models
{
    public class SessionModel
    {
        public int SessionID { get; set; }

        public int ActivityID { get; set; }

        public string SessionName { get; set; }

        public string Time { get; set; }

        public string OnlineHref { get; set; }

        public string Place { get; set; }

        public string CheckInTimeText { get; set; }

        public string Lecturer { get; set; }

        public string Description { get; set; }

        public DateTime RegStartDate { get; set; }

        public DateTime RegEndDate { get; set; }

        /// <summary>
        /// Nullable, so an unset value is kept apart from false.
        /// </summary>
        public bool? IsSendMail { get; set; }

        public bool IsDelete { get; set; }

        public bool IsShow { get; set; }

        public bool IsShowRegNo { get; set; }

        public int Applications { get; set; }


        public int Limit { get; set; }

    }
}
