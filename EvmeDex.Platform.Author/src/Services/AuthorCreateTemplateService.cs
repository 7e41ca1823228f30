/*
 * Creates new Word, form, plain-text and intake template files inside a workspace, and reports
 * which documents a running Word process has open. Each Create method follows the same sequence:
 * it checks the file name's template type and the properties, builds a TemplateCreationHelper for
 * the target path, and refuses a path that already exists. It then creates the template properties
 * and component repository through the shared IContentRepository before producing the template
 * file itself. Any failure after that point calls the helper's Rollback and rethrows the original
 * exception. For Word templates the document content is requested from the Word process over IPC
 * instead of being written here.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Views.Common;
using EvmeDex.Platform.Views.Developer;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Content;

namespace EvmeDex.Platform.Author.Services
{
    /// <summary>
    /// Provides an implementation that is capable of creating Word template files.
    /// </summary>
    internal class AuthorCreateTemplateService : CreateTemplateService, IAuthorCreateTemplateService
    {
        /// <summary>
        /// Creates an instance of the AuthorCreateTemplateService which is assoicated
        /// with the specified IContentRepository instance.
        /// </summary>
        public AuthorCreateTemplateService(IContentRepository contentRepository)
        {
            // Every Create method relies on this repository, so a null argument is rejected here
            // rather than failing partway through a creation.
            ContentRepository = contentRepository ?? throw new ArgumentNullException(nameof(contentRepository));
        }

        /// <summary>
        /// Asks an already running Word process for its open documents. It uses Find rather than
        /// FindOrStartAsync, so it never launches Word, and it returns an empty array when no Word
        /// process is found or the reply has no payload.
        /// </summary>
        public async Task<string[]> GetOpenWordDocumentsAsync()
        {
            var wordProcess = IpcProcess.Find<WordProcess>();
            if (wordProcess != null)
            {
                // The request carries no payload and waits for a reply of the same message type. A
                // non-null payload is cast to string[], so any other payload type would throw
                // InvalidCastException.
                var toReceive = await wordProcess.PostAndGetResponseAsync(IpcMessageType.WordOpenDocuments, null, IpcMessageType.WordOpenDocuments);
                if (toReceive?.Payload != null)
                    return (string[])toReceive.Payload;
            }
            return new string[0];
        }

        /// <summary>
        /// Creates a Word template by registering its properties and component repository, then
        /// asking the Word process (started if needed) to build the document, optionally based on
        /// basedOnFilePath.
        /// </summary>
        public async Task CreateWordTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFilePath)
        {
            // Both checks run before anything is created, so invalid input throws without touching
            // the workspace.
            AssertExpectedFileType(templateFileName, FileType.MSWordTemplateX);
            AssertValidTemplateProperties(templateProperties);

            var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);
            // This check sits outside the try block, so an existing template causes a throw before
            // anything is created and before Rollback can run.
            if (File.Exists(helper.TemplateFilePath))
                throw new Exception(string.Format(s_resourceAccessor.GetLocalizedString("TemplateAlreadyExists"), helper.TemplateFilePath));

            try
            {
                // The properties and the component repository are created concurrently. WhenAll
                // waits for both, and if either fails the exception reaches the catch and Rollback
                // is called.
                await Task.WhenAll(
                    ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateProperties),
                    ContentRepository.CreateComponentRepositoryAsync(helper.TemplateFilePath, templateProperties));

                // With source control enabled, an empty file is created at the template path
                // first, so the helper has a file on disk to add to source control before Word
                // fills it.
                if (helper.IsSourceControlEnabled)
                {
                    using (File.Create(helper.TemplateFilePath))
                    {
                    }

                    helper.AddAllFilesToSourceControl();
                }

                // Word receives the path, title, description and based-on path. An error string in
                // its reply becomes an exception here and triggers Rollback.
                await SendCreateIpcMessageAsync<WordProcess>(helper.TemplateFilePath, templateProperties.TemplateTitle, templateProperties.TemplateDescription, basedOnFilePath);
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace after the
                // helper's Rollback has run.
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Creates a form template, copying the bytes of basedOnFilePath when that file exists and
        /// otherwise writing the fixed byte content embedded below.
        /// </summary>
        public async Task CreateFormTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFilePath)
        {
            AssertExpectedFileType(templateFileName, FileType.AutomatorPdfTemplate);
            AssertValidTemplateProperties(templateProperties);

            var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);
            if (File.Exists(helper.TemplateFilePath))
                throw new Exception(string.Format(s_resourceAccessor.GetLocalizedString("TemplateAlreadyExists"), helper.TemplateFilePath));

            try
            {
                await Task.WhenAll(
                    ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateProperties),
                    ContentRepository.CreateComponentRepositoryAsync(helper.TemplateFilePath, templateProperties));

                byte[] fileContents;
                // A null, empty or nonexistent based-on path is not an error. It falls back to the
                // built-in content, which Base32.FromZBase32String turns into bytes.
                if (!string.IsNullOrEmpty(basedOnFilePath) && File.Exists(basedOnFilePath))
                    fileContents = File.ReadAllBytes(basedOnFilePath);
                else
                    fileContents = Base32.FromZBase32String("rierettpgrzdgdjfw5wh9tbybw4nycbyp7tgwdjh8ozwa4mqciozr4m4ci1nycjxjhodcm4erbp1ypjugcodncjimwzwaebtgaadnm4fry5uepjxjaodnm4wryauecba8a9y43mqctzsr4opryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryoy46d1ciuy4pbygooy4cbogyadycbogyaucebogyadycbypagowcbogyadycbogo5ugebogyadycbypagowcbogyadycboga4doebogyadycbypagowcbogyadycbogw3ugebogyadycbypagow7d1cfwsa3m18o6n6wuxp74nypjygyofrm4jp3ug6ebtryanywtxkpwzw3jy8yziyhufqaodnpbogyzw1tn58o5srcjacrhgkajogchuypj3gwhu1p5bccaukptugw4uep5fga3gkxthcrhucqmdcttse3bu8y4gnc5r8r5ukpub8b1uqqbtcj1unptwgo5dhzj68agzg7dbqj48ohufcaguydjfrinw6topryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryonyebyryoy4pjygyog6aukbw6dam4wxfagkm4dcf4gn5dxchziyam8ci31yc3ygyofrm4pci4gn3dbqto1yctygyofrxt6bi1sh3dxcjiy4p3ygyog6aukbw6dam4oryan6w3ygch16udfp3uze4bygchn6tujpt4gkhtxe3sgn7dfet1sg55rcw9dhh5wqj1sn5epbjhjaa5ycbogeadynj1obykry3kcybrwcpo6yhnynf1eeawoqeuycboyr1fynmopbj1sh3duqt3gkampbi1sh3dxcjiy4ptygyog6aukbw6dam4wxfagkm4ocfuskm4pci1g1aknp7hfseboryanypttgeodqqj1mwziyam1ciz8eeburyanywtxep3g6hnnp7hfseboryanypttgeodqqj1mwzir55wcf4gkebo8a9y43mqctzsr4opgrodyedxcjiy4xbhf7gs63nrcf4gkknr8e3dycj3gy3uyptt8rauyc3afwadqj3ogyu11m4dqj1sn7djp7zreamwcwwreqt1gyau1cbugy5dnqjo8r4uomjoghuuycb8fr9dhdmfp31g6aukbw3nycbyp7tgwdjh8ozwa3mqc74goebwgc5n6id3qb116umfqtoseamwcrzig7mnqthzy3jxmbgwaxt6qp48r3mbpwgowxb9xbagna5mci4nyaufc7wshxjn76756etypf1d4e1zgiguyumoep1so4kexj3gkw54j3kgg6umcchseet98agowxda8jhg4hdpci4gnedapisghh34xy61ramrp7tgkquqqc7g43mwcrz1reda8jhg4hdwpc61rc3qgrsuqcbtre9y4nthqj1gcq11etdny6dpptz8gqu1ctud4eueqt48yqtxf75zq73qqh31h551chzunqj38rzuyctxge3n4hurcaszg6mqqtozommqqct1rxopbe68r3dg8jngkh5dqjwzy7djp7znyhurca7gnauxqi4d4etnrbhg45dqqc78oamo8wtgo7dwqy7n6m5qqczgn3dxcj11ha5xpwzzoamofha1hcbxre9y4nthxbozyq1dqj1sn7dfetoze3j6geadnqjpgy314cbskoau1qto8r7dkqbpgy5uwcbo8ozzoamo8jbzr3mbqt1weamwcw9y4nthxbozyq1pp71g13u3etoze3j6geadnqjpgy314cbskoau1qttgy7dgqbpgy5uwcbo8ozzoamo8jgs63djc3hweamwcw9y4nthf73ge3t4et1zga51pfa8e4mxpa9y4nthf73ge3t4kjnrcxopbe6n66b4xbszy5mfqtouhdek8o9zohdbcpisk7bycizgexjnqhtd6xopbj1sh3duqt3gkampbi1sh3dxcjiy4c3ygyog6aukbw6dam4dp74sh7bygrzie6mocwziyam8ci31615jct3isebsryanyw178a9y43mqctzsr4opxb3gk3opgyodedjogyadycbogyadycbyga4ukc3irbuy4ntogyadycbogy5uepjygyadycborbzy4ntogyadycbogyhdgptygyadycborbzy4ntogyadycbogr3ueqbygyadycborbzy4nuwqjos15dfqe6dam4upf7gkebwf7rwes3hg7tdnqdb8b1sncbu8radkqji8rhuqamdgr4ucc3igw4dq3jsgj1uhxdb8r5d1a5rcp1gec3agtoug3b3gh4ucajacw5uocmncwaucpbwga9f4xt6bi3zeam1qth8r3mgbwauqcaprw1wku4gbw");

                // The file is written before AddAllFilesToSourceControl, so the template exists on
                // disk when the helper adds the files. Unlike the Word path, this call is not
                // gated on IsSourceControlEnabled.
                File.WriteAllBytes(helper.TemplateFilePath, fileContents);
                helper.AddAllFilesToSourceControl();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Creates a plain-text template whose text is copied from basedOnFilePath when that file
        /// exists, and is empty otherwise.
        /// </summary>
        public async Task CreatePlainTextTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties, string basedOnFilePath)
        {
            AssertExpectedFileType(templateFileName, FileType.PlainTextTemplate);
            AssertValidTemplateProperties(templateProperties);

            var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);
            if (File.Exists(helper.TemplateFilePath))
                throw new Exception(string.Format(s_resourceAccessor.GetLocalizedString("TemplateAlreadyExists"), helper.TemplateFilePath));

            try
            {
                await Task.WhenAll(
                    ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateProperties),
                    ContentRepository.CreateComponentRepositoryAsync(helper.TemplateFilePath, templateProperties));

                // Starts as an empty string, so an absent or missing based-on file still produces
                // an empty template file rather than an error.
                string fileContents = string.Empty;
                if (!string.IsNullOrEmpty(basedOnFilePath) && File.Exists(basedOnFilePath))
                    fileContents = Util.ReadAllText(basedOnFilePath);

                Util.WriteAllText(helper.TemplateFilePath, fileContents);
                helper.AddAllFilesToSourceControl();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Creates an intake template. It takes no based-on path and always starts from the same
        /// minimal XML document.
        /// </summary>
        public async Task CreateIntakeTemplateAsync(string workspaceFolderPath, string templateFileName, TemplateProperties templateProperties)
        {
            AssertExpectedFileType(templateFileName, FileType.IntakeTemplate);
            AssertValidTemplateProperties(templateProperties);

            var helper = new TemplateCreationHelper(workspaceFolderPath, templateFileName, templateProperties);
            if (File.Exists(helper.TemplateFilePath))
                throw new Exception(string.Format(s_resourceAccessor.GetLocalizedString("TemplateAlreadyExists"), helper.TemplateFilePath));

            // Intake templates require interview computation. This is checked before the try
            // block, so the rejection happens before any repository data is created.
            if (!templateProperties.UseInterviewComputation)
                throw new Exception(s_resourceAccessor.GetLocalizedString("InterviewComputationRequired"));

            try
            {
                await Task.WhenAll(
                    ContentRepository.CreateTemplatePropertiesAsync(helper.TemplateFilePath, templateProperties),
                    ContentRepository.CreateComponentRepositoryAsync(helper.TemplateFilePath, templateProperties));

                // The content is an XML declaration plus an empty hd:intakeTemplate root element
                // in the namespace shown, with CRLF line endings.
                string fileContents = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
                    "<hd:intakeTemplate xmlns:hd=\"http://www.evmedex.com/schemas/intake_template/2015\">\r\n" +
                    "</hd:intakeTemplate>\r\n";

                Util.WriteAllText(helper.TemplateFilePath, fileContents);
                helper.AddAllFilesToSourceControl();
            }
            catch
            {
                helper.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Set once in the constructor, never null, and shared by all Create methods.
        /// </summary>
        private IContentRepository ContentRepository { get; }

        /// <summary>
        /// Unlike GetOpenWordDocumentsAsync, this finds or starts the target process, because it
        /// must await that process's reply.
        /// </summary>
        private async Task SendCreateIpcMessageAsync<TProcess>(string templateFilePath, string title, string description, string basedOnFilePath) where TProcess : IpcProcess, new()
        {
            var process = await IpcProcess.FindOrStartAsync<TProcess>();
            // The payload order (path, title, description, based-on path) is what the receiving
            // process gets. The reply is awaited with the same message type.
            var toReceive = await process.PostAndGetResponseAsync(IpcMessageType.DeveloperCreate, new string[] { templateFilePath, title, description, basedOnFilePath }, IpcMessageType.DeveloperCreate);
            // A non-empty string payload in the reply is treated as an error message. Any other
            // payload, including null or an empty string, counts as success.
            if (toReceive.Payload is string error && !string.IsNullOrEmpty(error))
                throw new Exception(error);
        }

        /// <summary>
        /// Throws ArgumentNullException for null, ArgumentException for an empty name, and
        /// ArgumentOutOfRangeException when Util.GetTemplateType does not match. In the last case
        /// the message names the expected file extension from Util.GetFileExt.
        /// </summary>
        private void AssertExpectedFileType(string filePath, FileType expectedType)
        {
            // Null is tested before IsNullOrEmpty so that callers get the distinct null exception
            // type.
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException(s_resourceAccessor.GetLocalizedString("CreateTemplate_PathEmpty"), nameof(filePath));
            if (Util.GetTemplateType(filePath) != expectedType)
                throw new ArgumentOutOfRangeException(nameof(filePath), string.Format(s_resourceAccessor.GetLocalizedString("TemplateTypeIncorrect"), Util.GetFileExt(expectedType)));
        }

        private void AssertValidTemplateFilePath(string templateFilePath)
        {
            var messages = new System.Collections.Generic.List<string>();
            if (!AuthorWorkspaceUtilities.IsTemplateFilePathValid(templateFilePath, messages))
                throw new Exception(AuthorWorkspaceUtilities.FormatErrorMessages(messages));
        }

        /// <summary>
        /// Properties must be non-null and must name a PointedToCmp that Util.IsValidPointedToCmp
        /// accepts. The validator's message and the offending value are both embedded in the thrown
        /// ArgumentException.
        /// </summary>
        private void AssertValidTemplateProperties(TemplateProperties properties)
        {
            if (properties == null)
                throw new ArgumentNullException(nameof(properties));
            if (!Util.IsValidPointedToCmp(properties.PointedToCmp, out _, out string message))
                throw new ArgumentException(string.Format(s_resourceAccessor.GetLocalizedString("InvalidPointedToComponentFileName"), properties.PointedToCmp, message));
        }

        /// <summary>
        /// Static and shared by all instances. The localized error messages in this class are
        /// looked up by key from the WorkspaceViewResources resources.
        /// </summary>
        private static ResourceAccessor s_resourceAccessor = new ResourceAccessor("WorkspaceViewResources");
    }
}
