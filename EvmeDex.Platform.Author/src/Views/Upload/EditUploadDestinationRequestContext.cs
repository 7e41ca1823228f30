/*
 * Carries an upload destination's fields into an edit dialog. The short constructor starts a new
 * entry with empty strings and a default hub type. The longer one copies every field from an
 * existing destination and marks the entry as not new. Every field stays settable so the dialog
 * can write edits back.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;

namespace EvmeDex.Platform.Author.Views.Upload
{
    public sealed class EditUploadDestinationRequestContext : RequestContextBase
    {
        /// <summary>
        /// otherSites is stored as given, including null, because its default is null.
        /// </summary>
        public EditUploadDestinationRequestContext(string title, IEnumerable<string> otherSites = null)
        {
            OtherUploadDestinations = otherSites;
            Title = title;
        }

        /// <summary>
        /// Chains to the first constructor for the title and other sites, then overwrites the
        /// defaults. The destination argument must not be null, since its members are read
        /// directly.
        /// </summary>
        public EditUploadDestinationRequestContext(string title, UploadDestination destination, IEnumerable<string> otherSites) : this(title, otherSites)
        {
            IsNew = false;
            DestinationName = destination.Name;
            TemplateHubType = destination.HubProductType;
            ApplicationSecret = destination.Secret;
            ClientID = destination.ClientId;
            IdentityServerUrl = destination.IdentityServer;
            RedirectUrl = destination.RedirectUrl;
            SessionUrl = destination.SessionUrl;
            UploadUrl = destination.UploadUrl;
            AuthorizationUrl = destination.AuthorizationUrl;
            ReturnUrl = destination.ReturnUrl;
        }

        public override string Title { get; }

        /// <summary>
        /// Only the copying constructor clears this, so a context built from a title alone counts
        /// as a new destination.
        /// </summary>
        public bool IsNew { get; } = true;

        public string DestinationName { get; set; } = string.Empty;

        public TemplateHubType TemplateHubType { get; set; } = TemplateHubType.EvmeDexAdvance;

        public string ApplicationSecret { get; set; } = string.Empty;

        public string ClientID { get; set; } = string.Empty;

        public string IdentityServerUrl { get; set; } = string.Empty;

        public string RedirectUrl { get; set; } = string.Empty;

        public string SessionUrl { get; set; } = string.Empty;

        public string UploadUrl { get; set; } = string.Empty;

        public string AuthorizationUrl { get; set; } = string.Empty;

        public string ReturnUrl { get; set; } = string.Empty;

        public IEnumerable<string> OtherUploadDestinations { get; set; }
    }
}
