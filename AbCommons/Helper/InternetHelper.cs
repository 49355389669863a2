using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AbCommons.Helper
{
    public static class InternetHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Domains of throwaway mailboxes.
        /// </summary>
        private static readonly string[] SpamDomains =
            { "mailinator.com", "trashmail.com", "yopmail.com", "guerrillamail.com", "10minutemail.com", "sharklasers.com" };

        /// <summary>
        /// Sends the parameters in the query string and returns the answer's text. A timeout or a
        /// failed transfer throws WebException.
        /// </summary>
        public static Task<string> GetRequest(string url, Dictionary<string, string> parameters, int timeout)
        {
            var query = string.Join("&", parameters.Where(parameter => parameter.Value != null)
                .Select(parameter => Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value)));
            var uri = new UriBuilder(url) { Query = query }.Uri;
            return Send(new HttpRequestMessage(HttpMethod.Get, uri), timeout);
        }

        /// <summary>
        /// Posts the parameters as a form and returns the answer's text. A timeout or a failed
        /// transfer throws WebException.
        /// </summary>
        public static Task<string> PostRequest(string url, Dictionary<string, string> parameters, int timeout)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(parameters.Where(parameter => parameter.Value != null))
            }, timeout);
        }

        private static async Task<string> Send(HttpRequestMessage request, int timeout)
        {
            using (var cancel = new System.Threading.CancellationTokenSource(timeout))
            {
                try
                {
                    // ConfigureAwait(false): a caller may wait for the answer on its own thread.
                    using (var response = await Client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                        return await response.Content.ReadAsStringAsync(cancel.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException e)
                {
                    throw new WebException("The request timed out", e, WebExceptionStatus.Timeout, null);
                }
                catch (HttpRequestException e)
                {
                    throw new WebException(e.Message, e, WebExceptionStatus.ConnectFailure, null);
                }
            }
        }

        /// <summary>
        /// Opens the address in the default browser; false when that fails.
        /// </summary>
        public static bool OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsEmailValidRegex(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]{2,}$");
        }

        /// <summary>
        /// True for an address of a throwaway mailbox.
        /// </summary>
        public static bool IsEmailSpam(string email)
        {
            var domain = email.Substring(email.LastIndexOf('@') + 1);
            return SpamDomains.Any(spam => string.Equals(domain, spam, StringComparison.OrdinalIgnoreCase));
        }
    }
}
