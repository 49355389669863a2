/*
 * Maps the update service's XML response element onto properties: the updates block, build,
 * affiliate and license type.
 */
namespace TorbeVel.Model.Vo
{
    using System;
    using System.Xml.Serialization;

    [XmlType("AbApiResponseVo")]
    [XmlRoot("response")]
    public class AbApiResponseVo
    {
        /// <summary>
        /// Not read from the XML; AbApiModel sets it after deserializing and discards the reply
        /// once it is an hour old.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset TimeStamp { get; set; }

        [XmlElement("updates")]
        public UpdatesVo Updates { get; set; }

        [XmlElement("build")]
        public string Build { get; set; }

        [XmlElement("affiliate")]
        public string Affiliate { get; set; }

        [XmlElement("licensetype")]
        public string Licensetype { get; set; }
    }
}
