namespace cyrovo.Models
{
    /// <summary>
    /// A Vietnamese full name split into family and middle names (Ho) and given name (Ten).
    /// </summary>
    public class NameParts
    {
        public NameParts() : this(string.Empty, string.Empty)
        {
        }

        public NameParts(string ho, string ten)
        {
            Ho = ho;
            Ten = ten;
        }

        public string Ho { get; set; }
        public string Ten { get; set; }
    }
}
