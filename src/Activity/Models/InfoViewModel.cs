/*
 * Pairs one activity's info with a list of other activities; the constructor creates both, so
 * neither starts null.
 */
using System.Collections.Generic;

namespace Activity.Models
{
    public class InfoViewModel
    {
        public InfoViewModel()
        {
            ActivityInfo = new ActivityInfoModel();
            OrtherActivities = new List<ActivityInfoModel>();
        }

        public ActivityInfoModel ActivityInfo { get; set; }

        public List<ActivityInfoModel> OrtherActivities { get; set; }
    }
}
