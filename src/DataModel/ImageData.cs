namespace MessengerNotification.DataModel
{
    /// <summary>
    /// A contact picture to fetch: its address, whose notice it belongs to, and the local file
    /// once it is cached.
    /// </summary>
    public class ImageData
    {
        public string PreviewURL { get; set; }

        public bool IsTeam { get; set; }

        public string ID { get; set; }

        public string LocalPath { get; set; }
    }
}
