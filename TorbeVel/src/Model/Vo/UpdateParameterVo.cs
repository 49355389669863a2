/*
 * Holds the request values for an update check; AbApiModel posts each non-blank string property as
 * a form field named after it, so Major and Minor are never sent.
 */
namespace TorbeVel.Model.Vo
{
    public class UpdateParameterVo
    {
        public string Licensetype { get; set; }

        public string Affiliate { get; set; }

        public string AppVersion { get; set; }

        public string Language { get; set; }

        public string Languages { get; set; }

        public string LastApiCall { get; set; }

        public UpdateVo Major { get; set; }

        public UpdateVo Minor { get; set; }

        public string CurrentVersionInstallationDuration { get; set; }
    }
}
