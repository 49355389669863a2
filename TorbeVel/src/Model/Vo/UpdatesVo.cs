/*
 * Groups a reply's major and minor update entries and its language list; each language element is
 * read as an UpdateLanguageVo into the untyped ArrayList.
 */
namespace TorbeVel.Model.Vo
{
    using System.Collections;
    using System.Xml.Serialization;

    [XmlType("UpdatesVo")]
    public class UpdatesVo
    {
        [XmlElement("major")]
        public UpdateVo Major { get; set; }

        [XmlElement("minor")]
        public UpdateVo Minor { get; set; }

        [XmlArray("languages")]
        [XmlArrayItem("language", typeof (UpdateLanguageVo))]
        public ArrayList Languages { get; set; }
    }
}
