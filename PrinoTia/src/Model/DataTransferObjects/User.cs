/*
 * User record serialized to XML under short element names. Each new instance gets a fresh GUID
 * string as its id. XmlSerializer runs the constructor first, so a stored id element then
 * overwrites that generated value.
 */
using System;
using System.Xml.Serialization;

namespace PrinoTia.Model.DataTransferObjects
{
  [XmlRoot("ui")]
  public class User
  {
    public User()
    {
      AbUserId = Guid.NewGuid().ToString();
    }

    [XmlElement("em")]
    public string Email { get; set; }

    [XmlElement("fn")]
    public string FirstName { get; set; }

    [XmlElement("ln")]
    public string LastName { get; set; }

    [XmlElement("abid")]
    public string AbUserId { get; set; }

    [XmlElement("token")]
    public string Token { get; set; }

    [XmlElement("username")]
    public string UserName { get; set; }

    public override string ToString()
    {
      // Token and UserName are left out of this text.
      return "Email: " + Email + " FirstName: " + FirstName + " LastName: " + LastName + " AbUserId: " + AbUserId;
    }
  }
}
