/*
 * Checks that the scheduling helpers and DeleteTask throw ArgumentException for a null app, a
 * blank or null title or company name, or a null, empty or blank task name, description or program
 * path.
 */
using System;
using AbCommons.Models;
using AlleRen;
using Xunit;

namespace Tests
{
    public class AlleRenTests
    {
        /// <summary>
        /// Valid by default; each call blanks one field through a named argument, so only that
        /// argument can be at fault.
        /// </summary>
        private static AppInformation App(string title = "SyncManager", string companyName = "Obrotia")
        {
            return new AppInformation { Title = title, CompanyName = companyName };
        }

        [Fact]
        public void SchedulingRefusesMissingArgumentsBeforeTheSchedulerIsTouched()
        {
            // The time is a valid value, so only the missing argument can cause the throw.
            var time = DateTime.Now;
            Assert.Throws<ArgumentException>(() => RunAppHelper.Daily(null, "task", "description", "app.exe", time));
            Assert.Throws<ArgumentException>(() => RunAppHelper.Weekly(App(title: " "), "task", "description", "app.exe", time));
            Assert.Throws<ArgumentException>(() => RunAppHelper.AtUserLogon(App(companyName: null), "task", "description", "app.exe"));
            Assert.Throws<ArgumentException>(() => RunAppHelper.Daily(App(), "", "description", "app.exe", time));
            Assert.Throws<ArgumentException>(() => RunAppHelper.Daily(App(), "task", null, "app.exe", time));
            Assert.Throws<ArgumentException>(() => RunAppHelper.Daily(App(), "task", "description", " ", time));
        }

        [Fact]
        public void DeleteTaskRefusesMissingArgumentsBeforeTheSchedulerIsTouched()
        {
            Assert.Throws<ArgumentException>(() => TaskSchedulerHelper.DeleteTask(null, "task"));
            Assert.Throws<ArgumentException>(() => TaskSchedulerHelper.DeleteTask(App(companyName: ""), "task"));
            Assert.Throws<ArgumentException>(() => TaskSchedulerHelper.DeleteTask(App(), null));
        }
    }
}
