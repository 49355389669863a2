/*
 * XML root record pairing one user with the list of programs; the element names are short, so
 * renaming them changes the serialized format.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrinoTia.Model.DataTransferObjects
{
  [XmlRoot("root")]
  public class Registration
  {
    [XmlElement("ui")]
    public User User { get; set; }

    [XmlElement("programs")]
    public List<Program> Programs { get; set; }

    public Registration()
    {
      // Both are created up front, so a new registration already has an empty program list and a
      // user with a fresh id.
      Programs = new List<Program>();
      User = new User();
    }

    public override string ToString()
    {
      return "RegistrationVo: User:" + User;
    }
  }
}
