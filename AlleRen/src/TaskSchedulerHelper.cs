namespace AlleRen
{
    using System;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using AbCommons.Helper;
    using AbCommons.Models;
    using Microsoft.Win32.TaskScheduler;

    /// <summary>
    /// The task scheduler helper.
    /// </summary>
    public static class TaskSchedulerHelper
    {
        /// <summary>
        /// This HRESULT text marks a missing folder inside the FileNotFoundException message.
        /// </summary>
        private const string FolderNotFoundExceptionCode = "0x80070002";

        /// <summary>
        /// The is service running.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsServiceRunning()
        {
            try
            {
                // "Schedule" is the service name of the Windows Task Scheduler.
                using (var scheduleService = new ServiceController("Schedule"))
                {
                    scheduleService.Refresh();

                    return scheduleService.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                // A missing service or lack of access to it is reported the same way as a stopped
                // service.
                return false;
            }
        }


        /// <summary>
        /// The delete task.
        /// </summary>
        /// <param name="appInformation">
        /// The app information.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="duplicates">
        /// delete duplicated tasks with the same prefix
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool DeleteTask(AppInformation appInformation, string name, bool duplicates = false)
        {
            if (appInformation == null)
            {
                throw new ArgumentException("appinformation null");
            }

            if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
            {
                throw new ArgumentException("appinformation CompanyName null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name null or whitespace");
            }

            try
            {
                using (var ts = new TaskService())
                {
                    TaskFolder folder;

                    // win 7: CreateTask registered in the root folder, and older schedulers have
                    // no folders to look up.
                    if (WindowsVersionHelper.Version == WindowsVersion.Win7 || ts.HighestSupportedVersion <= TaskServiceVersion.V1_2)
                    {
                        folder = ts.RootFolder;
                    }
                    else
                    {
                        // GetFolder returns null when the vendor folder does not exist yet.
                        folder = GetFolder(ts, appInformation.CompanyName);
                    }

                    // When the folder is missing on a newer system, folder is null and the call
                    // below throws, which the method reports as false.
                    if (!duplicates)
                    {
                        // The false argument keeps DeleteTask from throwing when no task has that
                        // name, so deleting a task that is absent still returns true.
                        folder.DeleteTask(name, false);
                        return true;
                    }

                    // delete all duplicated tasks with the prefix

                    var tasks = folder.AllTasks.Where(task => task.Name.StartsWith(name));

                    foreach (var task in tasks)
                    {
                        folder.DeleteTask(task.Name, false);
                    }                                       
                }

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The get or create folder.
        /// </summary>
        /// <param name="service">
        /// The service.
        /// </param>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <returns>
        /// The <see cref="TaskFolder"/>.
        /// </returns>
        internal static TaskFolder GetOrCreateFolder(TaskService service, string folder)
        {
            // The folder is created directly under the root only when it is missing, and any other
            // lookup error is passed on to the caller.
            return GetFolder(service, folder) ?? service.RootFolder.CreateFolder(folder);
        }

        /// <summary>
        /// The get folder.
        /// </summary>
        /// <param name="service">
        /// The service.
        /// </param>
        /// <param name="folder">
        /// The folder.
        /// </param>
        /// <returns>
        /// The <see cref="TaskFolder"/>.
        /// </returns>
        internal static TaskFolder GetFolder(TaskService service, string folder)
        {
            try
            {
                return service.GetFolder(folder);
            }
            catch (FileNotFoundException e)
            {
                // folder not found then null

                if (e.Message.Contains(FolderNotFoundExceptionCode))
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// The convert day of the week.
        /// </summary>
        /// <param name="day">
        /// The day.
        /// </param>
        /// <returns>
        /// The <see cref="DaysOfTheWeek"/>.
        /// </returns>
        internal static DaysOfTheWeek ConvertDayOfTheWeek(DayOfWeek day)
        {
            switch (day)
            {
                case DayOfWeek.Monday:
                    return DaysOfTheWeek.Monday;
                case DayOfWeek.Tuesday:
                    return DaysOfTheWeek.Tuesday;
                case DayOfWeek.Wednesday:
                    return DaysOfTheWeek.Wednesday;
                case DayOfWeek.Thursday:
                    return DaysOfTheWeek.Thursday;
                case DayOfWeek.Friday:
                    return DaysOfTheWeek.Friday;
                case DayOfWeek.Saturday:
                    return DaysOfTheWeek.Saturday;
                case DayOfWeek.Sunday:
                    return DaysOfTheWeek.Sunday;
                default:
                    // Not reached for defined DayOfWeek values. A cast integer outside the range
                    // maps to Sunday.
                    return DaysOfTheWeek.Sunday;
            }
        }
    }
}
