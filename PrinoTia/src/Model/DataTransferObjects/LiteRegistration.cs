/*
 * Plain data record of one program's activation-link sending and activation state.
 */
using System;

namespace PrinoTia.Model.DataTransferObjects
{
  public class LiteRegistration
  {
    public string Version { get; set; }

    public DateTime ActivationLinkSend { get; set; }
    public bool Activated { get; set; }
    public string ActivationLinkSendToEmail { get; set; }
  }
}
