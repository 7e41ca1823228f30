using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Integration.Owin;
using Autofac.Integration.WebApi;
using EvmeDex.Core;
using EvmeDex.Core.Assembler;
using EvmeDex.Core.Assembler.Autofac;
using EvmeDex.Core.DependencyInjection;
using EvmeDex.Core.ImageStorage;
using EvmeDex.Core.InterviewService;
using EvmeDex.Core.PostProcessor;
using EvmeDex.Platform.Ipc;
using EvmeDex.Platform.Logging;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.WorkspaceServices.Contracts;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Owin;
using Microsoft.Owin.BuilderProperties;
using System.Windows.Forms;
using EvmeDex.Platform.WorkspaceServices.Properties;
using EvmeDex.Core.InterviewService.Controllers;
using System.Web.Http;
using WebApiConfigurator = EvmeDex.Core.InterviewService.WebApiConfig;
using AutomationServicesWebApiConfigurator = EvmeDex.Platform.Service.WebApiConfig;
using Microsoft.Owin;
using Microsoft.Owin.StaticFiles;

namespace EvmeDex.Platform.WorkspaceServices
{
    class Program
    {
        // Uses a name that's unique per user.
        static readonly string s_applicationName = "EvmeDex.Platform.WorkspaceServices";
        /// <summary>
        /// Created with initial ownership, so the first process to create this name owns it right
        /// away. The user name in the name makes this one instance per user, not per machine.
        /// </summary>
        static readonly Mutex s_instanceMutex = new Mutex(true, s_applicationName + Environment.UserName);

        static List<IDisposable> s_serviceReferences;
        static TrayIconApplicationContext s_applicationContext;
        static CancellationTokenSource s_cancellationTokenSource;

        // This is the base URL of the local EvmeDex assembly web service.
        static Uri s_localWebServiceUrl;

        [STAThread]
        static void Main(string[] args)
        {
            // Make sure we don't start more than one instance of the workspace service
            try
            {
                // A zero timeout makes this a non-blocking check. When this thread already owns
                // the mutex from its creation, the wait succeeds again as a recursive acquire. It
                // returns false only while another process holds it.
                if (!s_instanceMutex.WaitOne(TimeSpan.Zero, true))
                {
                    MessageBox.Show(Resources.WorkspaceServicesAlreadyRunning, Resources.WorkspaceServicesName);
                    return;
                }
            }
            catch
            {
                // This should only happen when someone kills the process that owns the mutex. Since we don't care too much about race
                // conditions in this case, we won't log or do anything here.
                return;
            }

            try
            {
                // Initialize the workspace services log.
                Logger.InitializeLogging(null, null);

                Stopwatch sw = new Stopwatch();

                if (Util.GetHDRegBool("Internal", "Use Automator", false))
                {
                    sw.Start();
                    // Force the parser to be loaded and initialized so that the delay happens at startup and not later
                    CParser.LoadAssemblies();
                    sw.Stop();
                    // Ticks divided by Stopwatch.Frequency gives seconds, and multiplying by 1000
                    // gives milliseconds. For example, 2,500,000 ticks at a frequency of
                    // 10,000,000 is 250 ms.
                    Logger.Log.WorkspaceServicesPerformance("LoadAssemblies", ((double)sw.ElapsedTicks / Stopwatch.Frequency) * 1000.0);
                }


                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                s_applicationContext = new TrayIconApplicationContext();
                // The stop is logged when the UI thread exits, which covers a normal shutdown
                // through Application.Exit.
                s_applicationContext.ThreadExit += (s, e) =>
                {
                    Logger.Log.WorkspaceServicesStopped();
                };

                sw.Restart();

                s_serviceReferences = new List<IDisposable>();
                // The container builder is completed inside StartWebServices, which registers the
                // API controllers and then builds the container. The built container is returned
                // as Item3 so that services can be resolved from it here.
                var hostContainerBuilderTuple = StartWebServices(InitializeContainer());

                var webServiceContainer = hostContainerBuilderTuple.Item3;
                s_localWebServiceUrl = hostContainerBuilderTuple.Item2;
                var webApp = hostContainerBuilderTuple.Item1;

                webServiceContainer.Resolve<TestAssemblySessionManagerConfig>().AddRuntimeUrl(new RuntimeVersion(ProductVersion.Any, TestInterviewPackageContentProvider.EvmeDexVersion), new Uri(s_localWebServiceUrl, "hd/"));

                s_serviceReferences.Add(webApp);

                // Begin WCF hosting for internal services
                s_serviceReferences.Add(StartWcfServices(webServiceContainer.Resolve<IAssemblySessionManager<TestMainTemplatePath>>(), s_localWebServiceUrl));

                sw.Stop();
                Logger.Log.WorkspaceServicesPerformance("StartServicesTasks", ((double)sw.ElapsedTicks / Stopwatch.Frequency) * 1000.0);

                //Set up our shutdown tasks
                s_cancellationTokenSource = new CancellationTokenSource();

                sw.Restart();
                //start up IPC listener
                IpcListener.Start();
                // Both handlers read s_localWebServiceUrl. They are registered only after it has
                // been assigned above, so a request cannot see it null.
                IpcListener.Register(EvmeDex.Platform.Ipc.IpcMessageType.ChangeWorkingFolderRequest, OnIPCOpenWorkspaceManager);
                IpcListener.Register(EvmeDex.Platform.Ipc.IpcMessageType.GetWorkspaceServicesBaseUrl, OnIPCGetBaseWebServiceUrl);

                sw.Stop();
                Logger.Log.WorkspaceServicesPerformance("IpcListener.Start", ((double)sw.ElapsedTicks / Stopwatch.Frequency) * 1000.0);

                // Monitoring starts last, so a shutdown cannot begin before the services and IPC
                // handlers that StopServices tears down exist.
                StartBackgroundShutdownMonitoring();

                Logger.Log.WorkspaceServicesStarted();

                // This call blocks until Application.Exit is called, normally at the end of
                // StopServices. After that the finally block disposes everything.
                Application.Run(s_applicationContext);

            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
                Logger.Log.WorkspaceServicesStopped();
            }
            finally
            {
                // Disposing the web host here also triggers the temp-folder cleanup registered on
                // OnAppDisposing. Each null-conditional allows for a startup that failed before
                // these fields were assigned.
                s_serviceReferences?.ForEach(sr => sr?.Dispose());
                s_cancellationTokenSource?.Dispose();
                s_applicationContext?.Dispose();

                try
                {
                    // ReleaseMutex has to run on the thread that acquired the mutex. That is this
                    // Main thread, which is why the release sits in Main's finally and not in
                    // StopServices.
                    s_instanceMutex.ReleaseMutex();
                }
                catch
                {
                    // If we've already been running on this thread before, the mutex has already been closed
                    // so a second call to ReleaseMutex will raise an exception.
                }

                //close out log file
                Logger.CloseLogger();
            }
        }

        public static void DisplayInfoNotification(string message)
        {
            // The tray context is null until Main creates it, so notifications raised earlier are
            // dropped.
            if (s_applicationContext != null)
                s_applicationContext.DisplayNotification(message);
        }

        public static void DisplayErrorNotification(string message)
        {
            if (s_applicationContext != null)
                s_applicationContext.DisplayErrorNotification(message);
        }


        /// <summary>
        /// The steps run in a set order. IPC stops first so no new workspace requests arrive. Then
        /// the token is cancelled and the WCF hosts are closed. Workspaces are closed last, before
        /// the UI loop is ended.
        /// </summary>
        internal static async void StopServices()
        {
            Logger.Log.Info(SubSystem.WorkspaceServices, "Workspace services is shutting down.");

            s_applicationContext.DisplayShutdownNotification();

            IpcListener.Stop();

            s_cancellationTokenSource.Cancel();

            try
            {
                foreach (IDisposable sr in s_serviceReferences)
                {
                    // Only ServiceHost entries are closed here. The web host stays up until Main's
                    // finally disposes every reference.
                    if (sr is ServiceHost) ((ServiceHost)sr).Close();
                }

                await WorkspaceLocator.CloseAllWorkspacesAsync();

                //allow any outstanding tasks to complete (in case something was started between first check and unregistering the IPC messages.
                //also gives processes time to unload their snapshot connections, so that we don't see potential prompts when closing workspaces.
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                Logger.Log.Exception(ex);
            }
            finally
            {
                //if we abort too early and leave open workspaces, don't prompt to save on close.
                WorkspaceLocator.ForceCloseAllWorkspaces();

                Application.Exit();
            }
        }

        /// <summary>
        /// The reply is an empty string on success and the exception message on failure. A payload
        /// that is not exactly one string gets no reply at all.
        /// </summary>
        static async void OnIPCOpenWorkspaceManager(IpcMessage message)
        {
            string returnValue = string.Empty;
            try
            {
                string[] arr = message.Payload as string[];
                if (arr == null || arr.Length != 1) return;

                var path = arr[0];
                await WorkspaceLocator.CreateWorkspaceManager(path);
            }
            catch (ArgumentException ex)
            {
                //surface the error to the user and return it to the IPC caller.
                DisplayErrorNotification(ex.Message);
                Logger.Log.Error(SubSystem.WorkspaceServices, "Failed to create workspace manager: {Exception}", ex);
                returnValue = ex.Message;
            }
            catch (Exception ex)
            {
                // The user sees a generic message, but the IPC caller still receives the real
                // exception text.
                DisplayErrorNotification(string.Format(Resources.UnknownErrorMessage));
                Logger.Log.Error(SubSystem.WorkspaceServices, "Failed to create workspace manager: {Exception}", ex);
                returnValue = ex.Message;
            }

            await message.Sender.PostAsync(EvmeDex.Platform.Ipc.IpcMessageType.ChangeWorkingFolderResponse, returnValue);
        }

        static async void OnIPCGetBaseWebServiceUrl(IpcMessage message)
        {
            try
            {
                // Replies with the base URL including the port picked at startup. Authoring tools
                // need this because the port changes on every run.
                await message.Sender.PostAsync(IpcMessageType.GetWorkspaceServicesBaseUrlSuccess, s_localWebServiceUrl.ToString());
            }
            catch (Exception ex)
            {
                DisplayErrorNotification(string.Format(Resources.UnknownErrorMessage));
                Logger.Log.Error(SubSystem.WorkspaceServices, "An unexpected error occurred while responding to a request to get the Web Service base Url: {Exception}", ex);
            }
        }

        public static int GetRandomUnusedPort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the OS choose a free loopback port. The listener is stopped straight
            // away, so the port is only known to be free at that moment. Another process can take
            // it before WebApp.Start binds, and the retry loop below covers that case.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }


        // Create a local http webservice that allows us to serve a local http url
        // that can host the HTML version of the interview.  We use Owin since
        // it allows us to host the webservice from inside a regular desktop application
        public static Tuple<IDisposable, Uri, IContainer> StartWebServices(ContainerBuilder containerBuilder)
        {
            var sw = new Stopwatch();
            sw.Start();
            Logger.Log.Debug(SubSystem.WorkspaceServices, "Beginning startup task for EvmeDex assembly service.");

            // The loop runs while attemptNumber <= 10, so there are up to 11 bind attempts before
            // the final exception.
            const int maxRetryAttempts = 10;
            var attemptNumber = 0;

            var controllersAssembly = Assembly.GetAssembly(typeof(InterviewController));
            containerBuilder.RegisterApiControllers(controllersAssembly, Assembly.GetExecutingAssembly());
            var webServiceContainer = containerBuilder.Build();

            // Workaround for an issue in Owin/HttpListener.  Starting an Owin host on a random port can fail
            // with an access denied/already in use error code, even though our random port number is not really in use.
            // Our workaround is to catch this exception when it occurs and loop back to get another random port until we
            // can find one that we can successfully bind to.
            while (attemptNumber <= maxRetryAttempts)
            {
                try
                {
                    // Get a random port that's not used.
                    var port = GetRandomUnusedPort();

                    var baseAddress = string.Format("http://localhost:{0}", port);


                    // Supply the container we previously created to the Start method call below as this means that components can 
                    // take dependencies directly on HttpConfiguration and HttpServer in their constructors rather than through a dependency 
                    // service locator.
                    // Start OWIN host
                    var host = WebApp.Start(baseAddress, app =>
                     {
                         var cwd = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                         // The current directory is set to the executable's folder. Static files
                         // under /hd, and any relative paths used by the services, then resolve
                         // there no matter where the process was launched from.
                         Directory.SetCurrentDirectory(cwd);
                         app.UseAutofacMiddleware(webServiceContainer);

                         var evmedexConfig = new HttpConfiguration();
                         WebApiConfigurator.Register(evmedexConfig);

                         var hotdocConfigResolver = new AutofacWebApiDependencyResolver(webServiceContainer);
                         evmedexConfig.DependencyResolver = hotdocConfigResolver;

                         app.UseAutofacWebApi(evmedexConfig);
                         app.UseWebApi(evmedexConfig);

                         var automationServicesConfig = new HttpConfiguration();
                         AutomationServicesWebApiConfigurator.Register(automationServicesConfig);

                         // The Automation Services Web API gets its own HttpConfiguration and
                         // routes. It uses the same Autofac container as the interview API
                         // registered above.
                         app.UseAutofacMiddleware(webServiceContainer);
                         app.UseAutofacWebApi(automationServicesConfig);
                         app.UseWebApi(automationServicesConfig);

                     // Set up static file serving
                     app.UseStaticFiles(new StaticFileOptions() {
                             OnPrepareResponse = (r) => {
                                 // Disable caching of the static files (like the index.html) file
                                 // served up by this web service.
                                r.OwinContext.Response.Headers["Cache-Control"] = "no-cache, no-store, must-revalidate";
                                 r.OwinContext.Response.Headers["Pragma"] = "no-cache";
                                 r.OwinContext.Response.Headers["Expires"] = "0";
                             },
                             RequestPath = new PathString("/hd"),
                             FileSystem = new Microsoft.Owin.FileSystems.PhysicalFileSystem(cwd)
                         });

                         // OnAppDisposing fires when the returned host is disposed. That happens
                         // in Main's finally, through s_serviceReferences.
                         var props = new AppProperties(app.Properties);
                         var token = props.OnAppDisposing;
                         if (token != CancellationToken.None)
                         {
                             // This deletes the test-assembly temp folder, with everything in it,
                             // when the web host shuts down, so the folder does not carry over
                             // into the next run.
                             token.Register(() =>
                             {
                                if (Directory.Exists(TestAssemblySessionRepository.TestAssemblyTempFolder))
                                 {
                                    Directory.Delete(TestAssemblySessionRepository.TestAssemblyTempFolder, true);
                                 }
                             });
                         }
                     });

                    return new Tuple<IDisposable, Uri, IContainer>(host, new Uri(baseAddress), webServiceContainer);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is HttpListenerException httpEx)
                {
                    // Only HttpListener error 183 (already in use) and 5 (access denied) are
                    // retried, each time with a fresh port. Any other listener error ends startup.
                    if (httpEx.ErrorCode == 183 /* Already in use */ || httpEx.ErrorCode == 5 /* Access Denied */)
                    {
                        // This seems to happen for no good reason when we bind to a random port and the address is already in use.
                        // Retry again a few times until we find one that can be bound to.
                        attemptNumber++;
                        continue;
                    }

                    // Otherwise, there's a chance there was some different unhandled error
                    // so we throw here.
                    Logger.Log.Error(SubSystem.WorkspaceServices, "The EvmeDex assembly service cannot be started. {0}", ex.InnerException);
                    throw new Exception("The EvmeDex assembly service cannot be started.", ex.InnerException);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    Logger.Log.Error(SubSystem.WorkspaceServices, "The EvmeDex assembly service cannot be started. {0}", ex.InnerException);
                    throw new Exception("The EvmeDex assembly service cannot be started.", ex.InnerException);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(SubSystem.WorkspaceServices, "The EvmeDex assembly service cannot be started. {0}", ex);
                    throw new Exception("The EvmeDex assembly service cannot be started.", ex);
                }
                finally
                {
                    // This finally runs on every attempt, including retries. The stopwatch is
                    // never restarted, so each logged value is the total time since the method
                    // began.
                    Logger.Log.Debug(SubSystem.WorkspaceServices, "Startup task for EvmeDex assembly service completed.");
                    sw.Stop();
                    Logger.Log.WorkspaceServicesPerformance("StartEvmeDexService", ((double)sw.ElapsedTicks / Stopwatch.Frequency) * 1000.0);
                }
            }

            throw new Exception("The EvmeDex assembly service cannot be started. Exceeded retry count attempting to bind to a port to host the http service.");

        }

        static IDisposable StartWcfServices(EvmeDex.Core.IAssemblySessionManager<TestMainTemplatePath> assemblySessionManager, Uri localWebServiceUrl)
        {
            var sw = new Stopwatch();
            sw.Start();

            Logger.Log.Debug(SubSystem.WorkspaceServices, "Beginning startup task for template service.");

            try
            {
                // The host is given a single service instance rather than a type. Both endpoints
                // are served by that one TemplateService object.
                var host = new ServiceHost(new TemplateService(assemblySessionManager, localWebServiceUrl),
                    new Uri("net.pipe://localhost"));

                // One binding is shared by both endpoints, so the 300-second send timeout and the
                // 100 MB receive limit (104857600 bytes) apply to both.
                var binding = new NetNamedPipeBinding
                {
                    // Allow long-running assemblies to complete
                    SendTimeout = TimeSpan.FromSeconds(300),

                    // 100MB message size needed for assembling big back ends
                    MaxReceivedMessageSize = 104857600
                };

                host.AddServiceEndpoint(typeof(ITemplateComponentTrackingService), binding, "TemplateComponentTrackingService");
                host.AddServiceEndpoint(typeof(ITestAssemblyManagementService), binding, "TestAssemblyManagementService");

                host.Open();
                return host;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(SubSystem.WorkspaceServices, "The template service cannot be started. {0}", ex);
                throw new Exception("The template service cannot be started.", ex);
            }
            finally
            {
                Logger.Log.Debug(SubSystem.WorkspaceServices, "Startup task for template service completed.");
                sw.Stop();
                Logger.Log.WorkspaceServicesPerformance("StartTemplateService", ((double)sw.ElapsedTicks / Stopwatch.Frequency) * 1000.0);
            }
        }

        // Returns a populated instance of an Autofac ContainerBuilder, but does not build it yet - that will be left up
        // to the consumer of this service.
        static ContainerBuilder InitializeContainer()
        {
            var builder = new ContainerBuilder();

            //Initialize Assembly Web Service dependencies ..
            builder.RegisterInstance(new TestAssemblySessionManagerConfig(true)).AsSelf().As<IAssemblySessionManagerConfiguration>().SingleInstance();
            builder.RegisterInstance(TestContentPathProvider.Create(TestAssemblySessionRepository.TemporaryWorkingFolder)).As<IContentPathProvider<TestMainTemplatePath>>().SingleInstance();
            builder.RegisterInstance(TestAssemblySessionCompletion.Instance).As<IAssemblySessionCompletion>();
            builder.RegisterInstance(TestAssemblySessionRepository.Instance).As<IAssemblySessionRepository<TestMainTemplatePath>>();
            builder.RegisterInstance(new TestInterviewPackageContentProvider()).As<IPackageContentProvider<TestMainTemplatePath>>();

            builder.RegisterType(typeof(TemplateService)).SingleInstance();

            // Sets the assembly worker to handle re-entrant calls by using a lifetime scope per-worker item
            builder.Register(c => new AssemblyWorker<TestMainTemplatePath>(c.Resolve<IContentPathProvider<TestMainTemplatePath>>(), Int32.MaxValue, Int32.MaxValue,
                c.Resolve<CorePipelineFactory>().GetPipeline))
                .As<IAssemblyWorker<TestMainTemplatePath>>()
                .InstancePerLifetimeScope();

            builder.RegisterType(typeof(PostAssemblyWorker<TestMainTemplatePath>)).As<IPostAssemblyWorker>().SingleInstance();
            builder.RegisterType(typeof(TestDocumentAssembly)).As<IDocumentAssembly<TestMainTemplatePath>>().InstancePerLifetimeScope();

            // Make a session manager available - this will have access to the modules specified above,
            // and assemble templates using the IDocumentAssembly service and get the IPackageManager using _its_ container.
            builder.RegisterType<AssemblySessionManager<TestMainTemplatePath>>()
                .As<IAssemblySessionManager<TestMainTemplatePath>>()
                .As<IInterviewSessionManager>()
                .InstancePerLifetimeScope();

            builder.RegisterType<CurrentAssemblySessionIdentifier>().AsSelf().As<ICurrentAssemblySessionIdentifier>().InstancePerLifetimeScope();

            builder.RegisterModule(new BasicAssemblyPipelineModule());

            // Set the ImageSource of the interview image storage to this legacy (hsd) storage
            // We have to simulate it just like we have to simulate the other services because we don't have
            // any access to the 'real' interview image store without a real DB connection.
            var imagesDir = Path.Combine(HdDir.GetDirectory(EvmeDexDirectories.Workspaces), "Images");
            builder.RegisterInstance(new TestImageStore(imagesDir)).As<IImageStore>();
            builder.RegisterType<TestAssemblyImageSource>().InstancePerLifetimeScope().As<IAssemblyImageSource>();


            return builder;
        }

        // Set up a background task that will run continuously to determine whether
        // the workspace service should shut down.  
        // It waits for all active workspaces, and shuts down once none of the host processes
        // (Author, Word, Automator, Composer, test browser) are running anymore.
        private static void StartBackgroundShutdownMonitoring()
        {
            Task.Run(async () =>
            {
                do
                {
                    // The delay comes before the first check, which gives the authoring tools time
                    // to appear after startup. It also keeps the loop from spinning when no
                    // workspaces are active.
                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false); // Prevents the task waterfall.

                    // The loop waits for active workspaces to finish before checking for host
                    // processes. A workspace that is in use therefore holds off shutdown even if
                    // no tool is found.
                    await WorkspaceLocator.WhenAllActiveWorkspaces().ConfigureAwait(false);
                } while (IpcProcess.Find<AuthorProcess>() != null ||
                         IpcProcess.Find<WordProcess>() != null ||
                         IpcProcess.Find<AutomatorProcess>() != null ||
                         IpcProcess.Find<ComposerProcess>() != null ||
                         IpcProcess.Find<TestBrowserProcess>() != null);

                Logger.Log.Info(SubSystem.WorkspaceServices, "No other processes are running, workspace services will begin shutting down.");

                StopServices();
            });
        }
    }
}
