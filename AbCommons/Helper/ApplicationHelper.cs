/*
 * Builds the program's AppInformation from the default values of its settings, and tells whether
 * the current Windows user is an administrator. The two helpers share no state and can be called
 * in any order.
 */
using System;
using System.Configuration;
using System.Security.Principal;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// Fills the program's information from the default values of its settings of the same
        /// names.
        /// </summary>
        public static AppInformation CreateAppInformation(SettingsPropertyCollection properties)
        {
            // A missing setting, or a default that is not a string, gives null for that property;
            // Features is not read from the settings and keeps its all-false defaults.
            string Value(string name) => properties[name]?.DefaultValue as string;

            return new AppInformation
            {
                AppName = Value(nameof(AppInformation.AppName)),
                Version = Value(nameof(AppInformation.Version)),
                Affiliate = Value(nameof(AppInformation.Affiliate)),
                Title = Value(nameof(AppInformation.Title)),
                Year = Value(nameof(AppInformation.Year)),
                CompanyName = Value(nameof(AppInformation.CompanyName))
            };
        }

        public static bool IsAdministrator()
        {
            // On other systems the && stops before WindowsIdentity is touched, so the answer there
            // is false.
            return OperatingSystem.IsWindows() &&
                   new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
