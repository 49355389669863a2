/*
 * Collects diagnostic fields for a bug report and renders them as "Name: value" lines, followed by
 * the static LastLocation and a recursive dump of the exception chain.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TalnoRex.ViewModel.Vo
{
    public class BugReportVo
    {
        public string Affiliate { get; set; }
        public string AppState { get; set; }
        public string WindowState { get; set; }
        public string InstalationId { get; set; }
        /// <summary>
        /// Static, so all reports share it and the instance-property loop in ToString skips it.
        /// </summary>
        public static string LastLocation { get; set; }
        public string Application { get; set; }
        public string Version { get; set; }
        public string Language { get; set; }
        public string License { get; set; }
        public string Email { get; set; }
        public string System { get; set; }
        public string Log { get; set; }
        public Exception Exception { get; set; }
        public override string ToString()
        {
            var sb = new StringBuilder();
            
            // The loop covers every public instance property declared here, Exception included, in
            // whatever order GetProperties returns; a null value prints as nothing after the
            // colon.
            foreach (var propertyName in typeof(BugReportVo).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(item => item.Name).ToArray())
            {

                sb.AppendLine(propertyName + ": " +typeof(BugReportVo).GetProperty(propertyName).GetValue(this,null));
            
            }
         
            sb.AppendLine("LastLocation: " + LastLocation);
            sb.AppendLine(GetExceptionDetails(Exception));
            return sb.ToString();
        }

        /// <summary>
        /// Recurses through InnerException. A null exception yields an empty string, so the chain
        /// ends with an "InnerException" header and a blank line.
        /// </summary>
        private static string GetExceptionDetails(Exception exception)
        {
            var sb = new StringBuilder();
            if (exception == null)
                return sb.ToString();
            sb.AppendLine("Message: " + exception.Message);
            sb.AppendLine("Source: " + exception.Source);
            sb.AppendLine("StackTrace: " + exception.StackTrace);
            sb.AppendLine("TargetSite: " + exception.TargetSite);
            sb.AppendLine("Data: " + string.Join(", ", exception.Data.Cast<DictionaryEntry>().Select(entry => entry.Key + "=" + entry.Value)));
            sb.AppendLine("InnerException");
            sb.AppendLine(GetExceptionDetails(exception.InnerException));
            return sb.ToString();
        }
    }
}
