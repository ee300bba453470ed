/*
 * Links a registration to one integer information source, with the free-text OthrtInformation and
 * a 64-bit key.
 */
using System;

namespace Activity.Models
{
    public class RegisterSourceOfInformationMapping
    {
        public Int64 RegisterSourceOfInformationMappingSN { get; set; }

        public int Information { get; set; }

        public int RegID { get; set; }

        public string OthrtInformation { get; set; }

    }
}
