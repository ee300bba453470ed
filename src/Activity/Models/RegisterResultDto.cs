/*
 * Outcome of a registration attempt: success flag, message, session id, registration number with
 * its show flag, and subject and content strings.
 */
namespace Activity.Models
{
    public class RegisterResultDto
    {
        public bool IsSuccessful { get; set; }

        public string ResultMessage { get; set; }

        public int sessionid { get; set; }

        public bool IsShowRegNo { get; set; }

        public string RegNo { get; set; }

        public string Subject { get; set; }

        public string Content { get; set; }
    }
}
