/*
 * Outcome of a post; the constructor sets Status to false and Url to empty, while Message and Data
 * start null.
 */
namespace Activity.Models
{
    public class PostResult
    {
        public PostResult()
        {
            Status = false;
            Url = "";
        }
        public bool Status { get; set; }

        public string Url { get; set; }

        public string Message { get; set; }

        public string Data { get; set; }
    }
}
