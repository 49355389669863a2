namespace AlleRen
{
    using System;
    using AbCommons.Helper;
    using AbCommons.Models;
    using Microsoft.Win32.TaskScheduler;

    /// <summary>
    /// The run app helper.
    /// </summary>
    public static class RunAppHelper
    {
        /// <summary>
        /// The weekly.
        /// </summary>
        /// <param name="appInformation">
        /// The app information.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <param name="appName">
        /// The app name.
        /// </param>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <param name="day">
        /// The day.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool Weekly(
            AppInformation appInformation,
            string name,
            string description,
            string appName,
            DateTime time,
            string startingParameter = null,
            DayOfWeek day = DayOfWeek.Sunday)
        {
            // The constructor's Sunday is replaced at once by the converted day, so only the day
            // argument decides when the task runs. Any day value outside the enum falls back to
            // Sunday through ConvertDayOfTheWeek.
            var trigger = new WeeklyTrigger(DaysOfTheWeek.Sunday) { DaysOfWeek = TaskSchedulerHelper.ConvertDayOfTheWeek(day), StartBoundary = time };

            // True only when the task was registered. Every scheduler failure is caught inside
            // CreateTask and ends up as false here, while bad arguments still throw.
            return CreateTask(trigger, appInformation, name, description, appName, startingParameter) != null;
        }

        /// <summary>
        /// The daily.
        /// </summary>
        /// <param name="appInformation">
        /// The app information.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <param name="appName">
        /// The app name.
        /// </param>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <param name="daysInterval">
        /// The days interval.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool Daily(
            AppInformation appInformation,
            string name,
            string description,
            string appName,
            DateTime time,
            string startingParameter = null,
            short daysInterval = 1)
        {
            // DaysInterval 1 runs every day from the time of day in time, and 2 runs every other
            // day. The value is passed through with no check, so zero or a negative value only
            // fails when the scheduler rejects it, which then shows up as false.
            var trigger = new DailyTrigger { DaysInterval = daysInterval, StartBoundary = time };

            return CreateTask(trigger, appInformation, name, description, appName, startingParameter) != null;
        }

        /// <summary>
        /// The at user logon.
        /// </summary>
        /// <param name="appInformation">
        /// The app information.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <param name="appName">
        /// The app name.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool AtUserLogon(AppInformation appInformation, string name, string description, string appName, string startingParameter = null)
        {
            // StartBoundary is set to now and UserId to the current account, so the task fires
            // only at this user's logons, and only those after registration.
            var trigger = new LogonTrigger() { StartBoundary = DateTime.Now, UserId = Environment.UserName };

            return CreateTask(trigger, appInformation, name, description, appName, startingParameter) != null;
        }

        /// <summary>
        /// The create task.
        /// </summary>
        /// <param name="trigger">
        /// The trigger.
        /// </param>
        /// <param name="appInformation">
        /// The app information.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        /// <param name="appName">
        /// The app name.
        /// </param>
        /// <returns>
        /// The <see cref="TaskDefinition"/>.
        /// </returns>
        private static TaskDefinition CreateTask(Trigger trigger, AppInformation appInformation, string name, string description, string appName, string startingParameter=null)
        {
            // Callers see every argument problem as an ArgumentException thrown before the
            // scheduler is touched. Problems inside the scheduler come back as null instead.
            if (appInformation == null)
            {
                throw new ArgumentException("appinformation null");
            }

            // Title becomes the task author and CompanyName names the folder on newer systems, so
            // both are required even on the root-folder path, which never uses CompanyName.
            if (string.IsNullOrWhiteSpace(appInformation.Title))
            {
                throw new ArgumentException("appinformation Title null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
            {
                throw new ArgumentException("appinformation CompanyName null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("name null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("description null or whitespace");
            }

            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new ArgumentException("appName null or whitespace");
            }

            // The TaskService is disposed when this method returns, so the returned definition
            // should only be tested against null and not used further against the service.
            using (var ts = new TaskService())
            {
                try
                {
                    var td = ts.NewTask();
                    td.RegistrationInfo.Author = appInformation.Title;
                    td.RegistrationInfo.Description = description;
                    td.Actions.Add(new ExecAction(appName, startingParameter));
                    td.Triggers.Add(trigger);

                    // win 7
                    if (WindowsVersionHelper.Version == WindowsVersion.Win7 || ts.HighestSupportedVersion <= TaskServiceVersion.V1_2)
                    {
                        ts.RootFolder.RegisterTaskDefinition(name, td);
                    }
                    else // win 8 and higher
                    {
                        // Lets a run that was missed, for example while the machine was off, start
                        // as soon as possible. This is set only on the newer path.
                        td.Settings.StartWhenAvailable = true;
                        var folder = TaskSchedulerHelper.GetOrCreateFolder(ts, appInformation.CompanyName);

                        // Registering with a name that already exists is left to the scheduler's
                        // default handling for this overload.
                        folder.RegisterTaskDefinition(name, td);
                    }

                    return td;
                }
                catch (Exception)
                {
                    // Any failure, such as a missing service, access denied or a rejected trigger,
                    // becomes null and the exception is discarded.
                    return null;
                }
            }

        }
    }
}
