/*
 * Describes one tenancy as a mutable data holder covering identity, subdomain, branding paths,
 * account type, four nested database contracts and service URLs. Nothing is validated or
 * initialised here, so strings and nested contracts stay null until assigned.
 */
using System;

namespace EvmeDex.TenancyResolver.Contracts
{
    public class TenancyContract
    {
        public Guid Id { get; set; }
        public string SubDomain { get; set; }
        public string TenancyName { get; set; }
        public string TenancyIdentifier { get; set; }
        public string PluginClientId { get; set; }
        public string CssPath { get; set; }
        public string ImagePath { get; set; }
        /// <summary>
        /// Defaults to Local, value 0, when never set.
        /// </summary>
        public AccountType AccountType { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        /// <summary>
        /// Null unless assigned, so check it before reading its connection string.
        /// </summary>
        public HubDbContract HubDbContract { get; set; }
        public PermissionsDbContract PermissionsDbContract { get; set; }
        public InterviewDbContract InterviewDbContract { get; set; }
        public AnswersDbContract AnswersDbContract { get; set; }
        public string UploadSiteName { get; set; }
        public string TemplateHubApiUrl { get; set; }
        public string TemplateHubUiUrl { get; set; }
        public string CSKey { get; set; }
        public string CSSubscriberId { get; set; }
        /// <summary>
        /// Unset values read as None, because None is the zero member.
        /// </summary>
        public CSRegion CSRegion { get; set; }
        public bool WorkItems { get; set; }
    }

    public enum AccountType
    {
        Local = 0,
        External = 1,
    }

    public enum CSRegion {
        None = 0,
        UnitedStates = 1,
        Europe = 2,
        Test = 3
    }
}
