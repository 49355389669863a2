/*
 * A language update entry, adding language and country code attributes to the UpdateVo fields.
 */
namespace TorbeVel.Model.Vo
{
    using System.Xml.Serialization;

    public class UpdateLanguageVo : UpdateVo
    {
        [XmlAttribute("lc")]
        public string LanguageCode { get; set; }

        [XmlAttribute("cc")]
        public string CountryCode { get; set; }
    }
}
