namespace cyrovo.Properties
{
    /// <summary>
    /// The ribbon's images, embedded in the add-in from Properties/Images (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        private static System.Drawing.Bitmap Load(string name)
        {
            var stream = typeof(Resources).Assembly.GetManifestResourceStream("cyrovo.Properties.Images." + name + ".png");
            return new System.Drawing.Bitmap(stream);
        }

        internal static System.Drawing.Bitmap att => Load("att");
        internal static System.Drawing.Bitmap att2 => Load("att2");
        internal static System.Drawing.Bitmap certificate => Load("certificate");
        internal static System.Drawing.Bitmap changelog => Load("changelog");
        internal static System.Drawing.Bitmap _checked => Load("checked");
        internal static System.Drawing.Bitmap highlighter => Load("highlighter");
        internal static System.Drawing.Bitmap hoten => Load("hoten");
        internal static System.Drawing.Bitmap info => Load("info");
        internal static System.Drawing.Bitmap invalid => Load("invalid");
        internal static System.Drawing.Bitmap merge => Load("merge");
        internal static System.Drawing.Bitmap none => Load("none");
        internal static System.Drawing.Bitmap paycycle => Load("paycycle");
        internal static System.Drawing.Bitmap repair => Load("repair");
        internal static System.Drawing.Bitmap signature => Load("signature");
        internal static System.Drawing.Bitmap table => Load("table");
        internal static System.Drawing.Bitmap valid => Load("valid");
        internal static System.Drawing.Bitmap verify => Load("verify");
        internal static System.Drawing.Bitmap vien => Load("vien");
        internal static System.Drawing.Bitmap vnd => Load("vnd");
        internal static System.Drawing.Bitmap zebra => Load("zebra");
    }
}
