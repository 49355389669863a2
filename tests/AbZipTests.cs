/*
 * Round-trips an object through the zipped XML helper with a password: a missing archive yields
 * null, the right password returns the object, and a wrong one throws.
 */
using System;
using System.IO;
using AbZip.Serialization;
using Xunit;

namespace Tests
{
    public class AbZipTests
    {
        public class Stored
        {
            public string Email { get; set; }
        }

        [Fact]
        public void ObjectComesBackOnlyWithThePassword()
        {
            // A GUID file name in the temp folder cannot exist before the first read; finally
            // removes it.
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".data");
            try
            {
                Assert.Null(ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Stored), "ui.xml", zip, "secret"));

                ZipedXmlSerializationHelper.SerializeToFileInZip(new Stored { Email = "a@example.com" }, "ui.xml", zip, "secret");

                var stored = (Stored)ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Stored), "ui.xml", zip, "secret");
                Assert.Equal("a@example.com", stored.Email);
                Assert.ThrowsAny<Exception>(() => ZipedXmlSerializationHelper.DeserializeFromFileInZip(typeof(Stored), "ui.xml", zip, "wrong"));
            }
            finally
            {
                File.Delete(zip);
            }
        }
    }
}
