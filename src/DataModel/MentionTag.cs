namespace MessengerNotification.DataModel
{
    /// <summary>
    /// A mention inside a notice's text, keyed in Message.MentiosTags.
    /// </summary>
    public class MentionTag
    {
    }
}
