/*
 * Describes one program by name, with its lite registration and a string-keyed map of installation
 * dates.
 */
using System;
using AbCommons.Collections;

namespace PrinoTia.Model.DataTransferObjects
{
  public class Program
  {
    public string Name { get; set; }

    public LiteRegistration LiteRegistration { get; set; }

    public SerializableDictionary<string, DateTime> InstallationDates{ get; set; }

    public Program()
    {
      // Created empty, so dates can be added right after construction without a null check.
      InstallationDates = new SerializableDictionary<string, DateTime>();
    }
  }
}
