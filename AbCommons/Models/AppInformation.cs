namespace AbCommons.Models
{
    /// <summary>
    /// What the program tells about itself: its names, version, vendor and features.
    /// </summary>
    public class AppInformation
    {
        public string AppName { get; set; }

        public string Version { get; set; }

        public string Affiliate { get; set; }

        public string Title { get; set; }

        public string Year { get; set; }

        public string CompanyName { get; set; }

        public Features Features { get; set; } = new Features();
    }

    /// <summary>
    /// The parts of the program that are switched on in this build.
    /// </summary>
    public class Features
    {
        public bool LiteRegistration { get; set; }

        public bool Advertisements { get; set; }

        public bool TipScreen { get; set; }

        public bool Expires { get; set; }
    }
}
