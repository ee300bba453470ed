/*
 * Registration input: session, adult and child counts, identity and source id lists, and
 * OrtherSource text; both lists start null.
 */
using System.Collections.Generic;

namespace Activity.Models
{
    public class RegisterViewModel
    {
        public int SessionID { get; set; }

        public int AdultCount { get; set; }

        public int ChildCount { get; set; }

        public List<int> Identitys { get; set; }

        public List<int> Sources { get; set; }

        public string OrtherSource { get; set; }
    }
}
