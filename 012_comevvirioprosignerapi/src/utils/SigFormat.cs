namespace com.evvirio.prosigner.api.utils
{
    /// <summary>
    /// Caller overrides for signature layout; null strings and negative ints (the numbers'
    /// default) mean use the configured value.
    /// </summary>
    public class SigFormat
    {
        public string Location { get; set; }
        public string Reason { get; set; }
        public string sigpage { get; set; }
        public string Contact { get; set; }
        public string ImageBase64 { get; set; }
        public int xCordinate { get; set; } = -1;
        public int yCordinate { get; set; } = -1;
        public int imageWidth { get; set; } = -1;
        public int imageHeight { get; set; } = -1;
        public bool ImageOnly { get; set; }
        public string fontid { get; set; }
        /// <summary>
        /// Defaults to -1 so an unset size falls back to the configured size.
        /// </summary>
        public int fontSize { get; set; } = -1;
    }
}
