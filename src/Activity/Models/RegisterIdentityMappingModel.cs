/*
 * Links one registration, by RegID, to one integer identity value, keyed by a 64-bit SN.
 */
using System;

namespace Activity.Models
{
    public class RegisterIdentityMappingModel
    {
        public Int64 RegisterIdentityMappingSN { get; set; }

        public int Identity { get; set; }

        public int RegID { get; set; }
    }
}
