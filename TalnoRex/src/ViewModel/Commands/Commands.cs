/*
 * Holds one shared, static instance of each application command, created when the class is first
 * initialized. Because FireStateEventCommand and OpenSyncJobCommand subscribe to
 * MainModel.Instance.StateModel in their constructors, MainModel.Instance must already exist by
 * the time this class initializes, or construction fails.
 */
namespace TalnoRex.ViewModel.Commands
{
   public static class Commands
   {
      /// <summary>
      /// Sharing one CloseApplicationCommand keeps its shutting-down flag common to every place
      /// that binds to it.
      /// </summary>
      public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();
      public static readonly ShowApplicationCommand ShowApplicationCommand = new ShowApplicationCommand();
      public static readonly MinimzeApplicationCommand MinimzeApplication = new MinimzeApplicationCommand();
      public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
      public static readonly FireStateEventCommand FireStateEventCommand = new FireStateEventCommand();
      public static readonly SaveJobCommand SaveJobCommand = new SaveJobCommand();
      public static readonly OpenSyncJobCommand OpenSyncJobCommand = new OpenSyncJobCommand();
      public static readonly OpenDeviceCommand OpenDeviceCommand = new OpenDeviceCommand();
      public static readonly OpenLocationCommand OpenLocationCommand = new OpenLocationCommand();

      public static readonly DeleteSyncJobCommand DeleteSyncJobCommand = new DeleteSyncJobCommand();
      public static readonly StartSyncJobCommand StartSyncJobCommand = new StartSyncJobCommand();
      public static readonly StopSyncComand StopSyncComand = new StopSyncComand();

      private static readonly StartAutomatedSyncJobsCommand StartAutomatedSyncJobsCommand = new StartAutomatedSyncJobsCommand();
   }
}
