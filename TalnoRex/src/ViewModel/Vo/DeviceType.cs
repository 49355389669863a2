/*
 * NotLoaded comes first, so it is the enum's default value.
 */
namespace TalnoRex.ViewModel.Vo
{
   public enum DeviceType
   {
      NotLoaded, NotSet, Iphone, Pc, Network, Drive
   }
}
