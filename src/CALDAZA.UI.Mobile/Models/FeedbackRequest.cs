/*
 * Carries one feedback submission: a numeric rating, the chosen topic's id, name and description,
 * the user id and a free-text comment.
 */
namespace CALDAZA.UI.Mobile.Models
{
    /// <summary>
    /// Feedback sent to POST /Feedback/InsertFeedBack.
    /// </summary>
    public class FeedbackRequest
    {
        public int Rating { get; set; }
        public int FeedBackTypeId { get; set; }
        public int UserId { get; set; }
        public string FeedBackType { get; set; }
        public string Description { get; set; }
        public string FeedBackComment { get; set; }
    }
}
