namespace TorbeVel.Model.Vo
{
    using System.Xml.Serialization;

    /// <summary>
    /// Update infos
    /// </summary>
    public class UpdateVo
    {
        /// <summary>
        /// A new version is available.
        /// </summary>
        [XmlAttribute("available")]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// A direct link to download the software/language.
        /// </summary>
        [XmlAttribute("download")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// A link to a login page.
        /// </summary>
        [XmlAttribute("login")]
        public string LoginUrl { get; set; }

        /// <summary>
        /// A link to a download page.
        /// </summary>
        [XmlAttribute("browse")]
        public string BrowseUrl { get; set; }
    }
}
