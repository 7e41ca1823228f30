using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvmeDex.Platform.Ipc.Properties;
using EvmeDex.Platform.Logging;

namespace EvmeDex.Platform.Ipc
{
  /// <summary>
  /// Represents a process that uses IpcListener.
  /// </summary>
  public abstract class IpcProcess
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IpcProcess"/> class. 
    /// </summary>
    protected IpcProcess()
    {
    }

    private const int ProcessStartupWaitSeconds = 45; // Up to this many seconds to successfully start a process
    private const int PostAndGetResponseTimeouSeconds = 150; // Up to this many seconds to wait for a response to a message

    // These static variables les us handle multiple async calls of to the same method, so we don't
    // end up starting the same process to be started twice when two calls are made slightly after each other
    private static readonly Dictionary<Type, Task> s_startProcessTasks = new Dictionary<Type, Task>();
    private static readonly ConcurrentDictionary<Type, IpcProcess> s_recentProcesses = new ConcurrentDictionary<Type, IpcProcess>();
    private static readonly ConcurrentDictionary<Type, DateTime> s_nullProcess = new ConcurrentDictionary<Type, DateTime>();

    /// <summary>
    /// Attempts to find the specified process type, checking to see if it's already running.
    /// </summary>
    /// <typeparam name="T">The type of process to find.</typeparam>
    /// <returns>An instance of the specified process type, or null if not found.</returns>
    public static T Find<T>() where T : IpcProcess, new()
    {
      T result = new T();
      result.Id = FindRunningInstance(result.ExeName);
      if (result.Id != 0)
      {
        // TryAdd keeps any entry that is already cached for T, so this instance is returned but
        // may not be the one that gets cached.
        s_recentProcesses.TryAdd(typeof(T), result);
        return result;
      }
      return null;
    }

    /// <summary>
    /// Attempts to find the specified process type, using a cache of recently found processes.
    /// </summary>
    /// <typeparam name="T">The type of process to find.</typeparam>
    /// <returns>An instance of the specified process type, or null if not found.</returns>
    public static T FindRecent<T>() where T : IpcProcess, new()
    {
      IpcProcess process;
      if (s_recentProcesses.TryGetValue(typeof (T), out process))
      {
        // The cached entry is trusted only while its pipe still exists. Otherwise it is dropped
        // and a fresh search runs.
        if (process is T && OutgoingConnection.NamedPipeExists(process.ToString()))
        {
          return process as T;
        }
        s_recentProcesses.TryRemove(typeof(T), out process);
      }
      DateTime noProcessTime;
      // A miss is remembered for one second. Repeated calls inside that window return null without
      // scanning the process list.
      if (s_nullProcess.TryGetValue(typeof (T), out noProcessTime) &&
          noProcessTime > DateTime.Now - TimeSpan.FromSeconds(1))
      {
        return null;
      }
      T result = new T();
      result.Id = FindRunningInstance(result.ExeName);
      if (result.Id != 0)
      {
        s_recentProcesses.TryAdd(typeof(T), result);
        // Once a process is found, the remembered miss is cleared so the next call does not return
        // null early.
        s_nullProcess.TryRemove(typeof (T), out noProcessTime);
        return result;
      }
      s_nullProcess.AddOrUpdate(typeof (T), t => DateTime.Now, (t, od) => DateTime.Now);
      return null;
    }

    /// <summary>
    /// Removes the given process from the cache of recently found processes.
    /// </summary>
    /// <typeparam name="T">The type of process to remove.</typeparam>
    /// <param name="process">The process to remove.</param>
    public static void RemoveRecent<T>(T process) where T : IpcProcess
    {
      IpcProcess current;
      // Only the cache entry for this exact instance is removed. If a different instance was
      // cached, it is put back. A concurrent add between the remove and the re-add can make TryAdd
      // fail.
      if (s_recentProcesses.TryRemove(typeof(T), out current) && process != current)
      {
        s_recentProcesses.TryAdd(typeof (T), current);
      }
    }

    /// <summary>
    /// Gets a handle to the main window of the process.
    /// </summary>
    public IntPtr MainWindowHandle
    {
      get { return _mainWindowHandle; }
    }

    /// <summary>
    /// Starts the specified process type.
    /// </summary>
    /// <typeparam name="T">The type of process to start.</typeparam>
    /// <returns>An instance of the specified process type, whether the process is already running, it just started the process.
    ///          if the background process doesn't provide WCF's startup response (WCFListenerStartup), 
    ///          then this will block for 45 seconds (ProcessStartupWaitSeconds).</returns>
    /// <exception cref="System.Exception">Failed to start the process.</exception>
    public static Task<T> StartAsync<T>() where T : IpcProcess, new()
    {
      return StartAsync<T>(string.Empty);
    }

    /// <summary>
    /// Starts the specified process type.
    /// </summary>
    /// <typeparam name="T">The type of process to start.</typeparam>
    /// <param name="commandLineArgs">Additional constant command line arguments to use when launching the process.</param>
    /// <returns>An instance of the specified process type. 
    ///          if the background process doesn't provide WCF's startup response (WCFListenerStartup), 
    ///          then this will block for 45 seconds (ProcessStartupWaitSeconds).</returns>
    /// <exception cref="ArgumentNullException">
    /// commandLineArgs is null.
    /// </exception>
    /// <exception cref="Exception">Failed to start the process.</exception>
    /// <exception cref="TimeoutException">When the message 'NotifyWCFListenerStartup' is lost &amp; starting the process takes more than 45s returns timeout.</exception>
    public static async Task<T> StartAsync<T>(string commandLineArgs) where T : IpcProcess, new()
    {
      if (commandLineArgs == null)
        throw new ArgumentNullException("commandLineArgs");

      // Startup is detected by a Listening message coming back to this process, so the listener
      // has to be running before the child is launched.
      if (!IpcListener.IsRunning)
        throw new Exception(Resources.IPCListeningUninitialized);

      T process = new T();
      string exePath = process.ExePath;
      if (string.IsNullOrEmpty(exePath))
        throw new Exception(string.Format(Resources.ExecutableFileUnknown, process.Type));

      // There are a few async "things" in this method that must be cleaned up on exit.
      Process childProcess = null;
      TaskCompletionSource<bool> listeningCompletionSource = null;
      IpcMessageHandler listeningHandler = null;

      var processExitedTokenSource = new CancellationTokenSource();
      Task processExitedTask = null;

      var timeoutTokenSource = new CancellationTokenSource();
      Task timeOutTask = null;

      try
      {
        listeningCompletionSource = new TaskCompletionSource<bool>();
        listeningHandler = m =>
        {
          Logger.Log.Verbose(SubSystem.IPC, "Received '{MessageType}' message from '{IpcProcess:l}'.", IpcMessageType.Listening,
                             process.Type);
          listeningCompletionSource.TrySetResult(true);
        };

        Logger.Log.Verbose(SubSystem.IPC, "Registering '{MessageType}' message for '{IpcProcess:l}'.", IpcMessageType.Listening,
                           process.Type);
        // The handler is registered before Process.Start so that a Listening message sent early by
        // the child is not missed.
        IpcListener.Register(IpcMessageType.Listening, process.Type, listeningHandler);

        var startupInfo = new ProcessStartInfo
        {
          FileName               = exePath,
          Arguments              = process.CommandLineArgs + " " + commandLineArgs,
          UseShellExecute        = false
        };

        var entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly != null)
        {
          // Use the entry assembly's directory as the current working directory.
          // This is the most likely place for any resource files used by the back process.
          startupInfo.WorkingDirectory = Path.GetDirectoryName(entryAssembly.Location);
        }
        else
        {
          // There isn't an entry assembly. Use the child process's directory as the current working directory.
          startupInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
        }

        Logger.Log.Info(SubSystem.IPC, "Launching {FileName} using command line {CommandLine}.", startupInfo.FileName, startupInfo.Arguments);

        childProcess = Process.Start(startupInfo);
        // A process that failed to launch or exited at once is rejected before any waiting starts.
        if (childProcess == null || childProcess.Id == 0 || childProcess.HasExited)
          throw new Exception(string.Format(Resources.CannotStartExecutableFile, process.Type));

        process.Id = childProcess.Id;

        processExitedTask = MonitorProcessExitAsync(childProcess, processExitedTokenSource.Token);
        timeOutTask = Task.Delay(TimeSpan.FromSeconds(ProcessStartupWaitSeconds), timeoutTokenSource.Token);

        // Whichever happens first decides the outcome: the Listening message, the child exiting,
        // or the 45-second timeout. If the message wins, the process is returned.
        var completedTask = await Task.WhenAny(listeningCompletionSource.Task, processExitedTask, timeOutTask);
        if (completedTask == processExitedTask)
        {
          Logger.Log.Warning(SubSystem.IPC, "'{IpcProcess:l}' was exited by the user.", process.Type);
          throw new IpcProcessTerminatedException(string.Format(Resources.ExecutableFileExited, process.Type));
        }
        if (completedTask == timeOutTask)
        {
          Logger.Log.Warning(SubSystem.IPC, "Waiting for a response to the '{MessageType}' message timed-out. The '{IpcProcess:l}' application failed to start quickly enough.", IpcMessageType.Listening,
                             process.Type);
          throw new TimeoutException(string.Format(Resources.ExecutableFileStartupTimedOut, process.Type));
        }
      }
      finally
      {
        // Unregister our event handler, no matter what.

        if (listeningCompletionSource != null)
        {
          if (listeningHandler != null)
          {
            Logger.Log.Verbose(SubSystem.IPC, "Unregistering '{MessageType}' message for '{IpcProcess:l}'.", IpcMessageType.Listening, process.Type);
            IpcListener.Unregister(IpcMessageType.Listening, process.Type, listeningHandler);
          }

          // The source is cancelled only if it is still pending. Calling SetCanceled on an already
          // completed source would throw.
          if (IsTaskRunning(listeningCompletionSource.Task))
          {
            // Cancel our completion task if we are canceling.
            listeningCompletionSource.SetCanceled();
          }
        }

        // -Cancel our processExited token, which will cancel our monitor task.
        if (IsTaskRunning(processExitedTask))
        {
          processExitedTokenSource.Cancel();
        }

        // -Cancel our timeout token, which will cancel our timeout task
        if (IsTaskRunning(timeOutTask))
        {
          timeoutTokenSource.Cancel();
        }
      }

      return process;
    }

    /// <summary>
    /// Attempts to find the specified process type, checking to see if it's already running. 
    /// If it's not running then it launches it.
    /// </summary>
    /// <remarks>
    /// Threadsafe.
    /// </remarks>
    /// <typeparam name="T">The type of process to find or start.</typeparam>
    /// <returns>An instance of the specified process type.</returns>
    /// <exception cref="System.Exception">Failed to find or start the process.</exception>
    public static Task<T> FindOrStartAsync<T>() where T : IpcProcess, new()
    {
      // WorkspaceServicesProcess takes a separate path that first waits out any of its instances
      // that are still running without a pipe.
      if (typeof (T) == typeof (WorkspaceServicesProcess))
        return FindOrStartWorkspaceServicesAsync() as Task<T>;
      return FindOrStartAsync<T>(string.Empty);
    }


    /// <summary>
    /// Attempts to find the running workspace services process, checking to see if it's already running.
    /// If it's not running then it launches it.
    /// </summary>
    /// <remarks>
    /// Threadsafe.
    /// </remarks>
    /// <returns>An instance of the running workspace services process.</returns>
    /// <exception cref="System.Exception">Failed to find or start the process.</exception>
    public static async Task<WorkspaceServicesProcess> FindOrStartWorkspaceServicesAsync()
    {
      // We use this to be the source of Id & existing ExeName.
      WorkspaceServicesProcess devSrcProcess = new WorkspaceServicesProcess();
      int retryCount = 0;

      // Do not let multiple instances of the workspace services process get started.
      // The HDWorkspace is a usermode app. We won't run more than one per user per machine.
      bool waitForExitProcess = 
        true;

      while (waitForExitProcess){
        var processes = Process.GetProcessesByName(devSrcProcess.ExeName).Concat(Process.GetProcessesByName(devSrcProcess.ExeName + ".vshost"));
        try
        {
          // We'll take the first WorkspaceServicesProcess that has a valid IPC pipe. This is the normal code path when its running normally.
          int currentSessionID = Process.GetCurrentProcess().SessionId;
          // A running instance in this session with a live pipe is reused right away. The
          // ".vshost" variant is also considered here.
          var result = processes.Where(p => p.SessionId == currentSessionID).Select(p => FromProcess(p)).Where(ip => ip != null && OutgoingConnection.NamedPipeExists(ip.ToString())).FirstOrDefault();
          if (result != null && result.Id != 0)
          {
            // Associate the process ID with the IPC process object.
            devSrcProcess.Id = result.Id;

            s_recentProcesses.TryAdd(typeof(WorkspaceServicesProcess), devSrcProcess);

            return devSrcProcess;
          }
          else
          {
            // Wait for the process to exit.
            var theTask = Task.WhenAll(processes.Where(p => p.SessionId == currentSessionID).Where(p => p.ProcessName == devSrcProcess.ExeName).Select(p =>
            {
              // We'll create a task completion source for every HDWorks process that is running.
              var taskCompletion = new TaskCompletionSource<Process>();

              p.EnableRaisingEvents = true;
              p.Exited += (sender, e) => {
                taskCompletion.SetResult(sender as Process); 
              };
              return taskCompletion.Task;
            }));
            
            // Each pass waits at most one second for all such instances to exit before scanning
            // again.
            if((await Task.WhenAny(theTask,Task.Delay(1000))) == theTask){
              waitForExitProcess = false;
              // The tasks completed, all HDWorkspace processes have exited. We don't care which ones specifically are left over.
            }
            else
            {
              waitForExitProcess = true;
            }
          }
          // After about 5 minutes and still having an outstanding process, abort.
          if (++retryCount > 300 && waitForExitProcess)
          {
            throw new Exception("Unable to start a process of type " + devSrcProcess.Type + ". An exiting process of this type is already running.");
          }
        }
        finally
        {
          foreach (var aProcess in processes)
          {
            aProcess.Dispose();
          }
        }
      }

      // The generic overload with a string argument is called here, not the parameterless one,
      // because that one would route straight back into this method.
      return await FindOrStartAsync<WorkspaceServicesProcess>(string.Empty);
    }

    /// <summary>
    /// Attempts to find the specified process type, checking to see if it's already running. 
    /// If it's not running then it launches it.
    /// </summary>
    /// <remarks>
    /// Threadsafe.
    /// </remarks>
    /// <typeparam name="T">The type of process to find or start.</typeparam>
    /// <param name="commandLineArgs">Additional constant command line arguments to use when launching the process.</param>
    /// <returns>An instance of the specified process type.</returns>
    /// <exception cref="System.Exception">Failed to launch the process.</exception>
    public static async Task<T> FindOrStartAsync<T>(string commandLineArgs) where T : IpcProcess, new()
    {
      T process = Find<T>();
      if (process != null)
        return process;

      // We use a promise ~ task system so that if multiple calls to this function are made for the
      // same T, they will all wait on the same startup process to finish and return the result.

      Task startProcessTask;
      // The lock makes the check and the insert a single step. Concurrent callers for the same T
      // therefore share one StartAsync task instead of launching twice.
      lock (s_startProcessTasks)
      {
        if (!s_startProcessTasks.TryGetValue(typeof (T), out startProcessTask))
        {
          // The commandLineArgs of whichever caller gets here first are used. Later callers that
          // join the same task get a process started with those arguments.
          startProcessTask = StartAsync<T>(commandLineArgs);
          s_startProcessTasks[typeof (T)] = startProcessTask;
        }
      }

      try
      {
        process = await (startProcessTask as Task<T>);
      }
      finally
      {
        lock (s_startProcessTasks)
        {
          // The entry is removed whether the start succeeded or failed, so a later call can retry.
          // Each awaiting caller removes it, which is harmless because Remove on a missing key
          // does nothing.
          s_startProcessTasks.Remove(typeof (T));
        }
      }
      return process;
    }

    /// <summary>
    /// Gets the IpcProcess object created from the string.
    /// </summary>
    /// <param name="processString">The IpcProcess string to convert to an object.</param>
    /// <returns>The IpcProcess object created from the string. Or null if the string doesn't contain a valud IpcProcess.</returns>
    /// <exception cref="System.ArgumentNullException">processString is null.</exception>
    /// <exception cref="System.ArgumentException">processString is empty.</exception>
    public static IpcProcess FromString(string processString)
    {
      if (processString == null)
        throw new ArgumentNullException("processString");
      if (string.IsNullOrWhiteSpace(processString))
        throw new ArgumentException("processString", "processString is empty.");

      IpcProcess result = null;
      string processType;
      int id = 0;
      // Only the first '$' splits the string. Everything after it is parsed as the id, and if that
      // text is missing or not an integer the id stays 0.
      int pipeDelimPos = processString.IndexOf(ProcessIdDelimiter);
      if (pipeDelimPos >= 0)
      {
        processType = processString.Substring(0, pipeDelimPos);
        pipeDelimPos += 1;
        if (pipeDelimPos < processString.Length)
        {
          int.TryParse(processString.Substring(pipeDelimPos), out id);
        }
      }
      else
      {
        processType = processString;
      }

      Type resultType;
      // An unknown type string returns null rather than throwing. The Id is set only when a
      // matching type exists.
      if (s_processTypeToTypeMap.Value.TryGetValue(processType, out resultType))
      {
        result = (IpcProcess) Activator.CreateInstance(resultType);
        result.Id = id;
      }
      return result;
    }

    #region Private members

    private const char ProcessIdDelimiter = '$';

    // Provides a mapping of process names (i.e. "HDWorkspace") to process types.  
    // We use this instead of a switch statement, so that we can easily add to or subtract
    // from the number of types we choose from.
    private static readonly Lazy<Dictionary<string, Type>> s_exeNameToTypeMap = new Lazy<Dictionary<string, Type>>(() => Assembly.GetExecutingAssembly().GetTypes().Where(t => typeof(IpcProcess).IsAssignableFrom(t) && t != typeof(IpcProcess)).ToDictionary(t => ((IpcProcess)Activator.CreateInstance(t)).ExeName, StringComparer.InvariantCultureIgnoreCase));
    /// <summary>
    /// Each non-abstract IpcProcess subclass in this assembly is created once through its
    /// parameterless constructor to read its Type. Two subclasses with the same Type (ignoring
    /// case) make ToDictionary throw on first use.
    /// </summary>
    private static readonly Lazy<Dictionary<string, Type>> s_processTypeToTypeMap = new Lazy<Dictionary<string, Type>>(() => Assembly.GetExecutingAssembly().GetTypes().Where(t => typeof(IpcProcess).IsAssignableFrom(t) && t != typeof(IpcProcess)).ToDictionary(t => ((IpcProcess)Activator.CreateInstance(t)).Type, StringComparer.InvariantCultureIgnoreCase));

    // The process ID that the IPC sub-system is bound to.
    /// <summary>
    /// Gets or sets the ID of the process.
    /// </summary>
    public int Id { get; set; } = 0;


    private static int FindRunningInstance(string exeName)
    {
      // The ".vshost" variant is included so the search also finds a copy hosted under that name.
      var processes = Process.GetProcessesByName(exeName).Concat(Process.GetProcessesByName(exeName + ".vshost"));
      try
      {
        // We'll take the first IpcProcess that has a valid pipe ID service to take away that, 
        // even if another service of that name is running, we can't communicate with that process.
        int currentSessionID = Process.GetCurrentProcess().SessionId;
        // A process counts as found only if it is in this user's session and its named pipe
        // exists. A process of the same name without a pipe cannot be talked to, so it is skipped.
        var matchingProcess = processes.Where(p => p.SessionId == currentSessionID).Select(p => FromProcess(p)).Where(ip => ip != null && OutgoingConnection.NamedPipeExists(ip.ToString())).FirstOrDefault();
        return matchingProcess != null ? matchingProcess.Id : 0;
      }
      finally
      {
        // The process list is disposed only here in finally. Everything the query needs, including
        // the ids, has already been read by this point.
        foreach (var aProcess in processes)
        {
          aProcess.Dispose();
        }
      }
    }

    // Converts the given process to the appropriate IpcProcess object.
    private static IpcProcess FromProcess(Process process)
    {
      if (process == null)
        throw new ArgumentNullException("process");

      IpcProcess result = null;
      string processName = process.ProcessName;
      // The ".vshost" suffix is stripped so that a process hosted under that name still maps to
      // the same subclass as the plain executable.
      if (processName.EndsWith(".vshost", StringComparison.OrdinalIgnoreCase))
      {
        processName = processName.Substring(0, processName.Length - ".vshost".Length);
      }
      Type resultType;
      if (s_exeNameToTypeMap.Value.TryGetValue(processName, out resultType))
      {
        result = (IpcProcess) Activator.CreateInstance(resultType);
        result.Id = process.Id;
      }
      return result;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
      // The result is "Type$Id", for example a Type of "Foo" with Id 1234 gives "Foo$1234".
      // FromString parses this form back, and FindRunningInstance and FindRecent pass it to
      // NamedPipeExists, so the format must stay in step with the pipe naming.
      return string.Format("{0}{1}{2}", Type, ProcessIdDelimiter, Id);
    }

    /// <summary>
    /// Asynchronously posts a message to the connected process.
    /// IPC Task handler async does not use a cancellationToken,
    /// It uses a token only for cancelling pending IO async call.
    /// </summary>
    /// <param name="type">The type of message to post.</param>
    /// <param name="payload">The payload of the message. This must be (or derive from) a data
    /// type that can be serialized to json using the Newtownsoft.Json library.</param>
    /// <param name="cancellationToken">The cnacellation token.</param>
    /// <exception cref="System.InvalidOperationException">The IpcProcess object isn't bound to an actual process.</exception>
    /// <returns>Task to await on.</returns>
    public Task PostAsync(IpcMessageType type, object payload, CancellationToken cancellationToken = default(CancellationToken))
    {
      // An unbound instance with Id 0 would produce a recipient string with no real process behind
      // it, so it is rejected.
      if (Id == 0)
        throw new InvalidOperationException("The IpcProcess object isn't bound to an actual process.");

      return PostAsync(ToString(), type, payload, cancellationToken);
    }

    /// <summary>
    /// Asynchronously posts multiple messages to the connected process.
    /// IPC Task handler async does not use a cancellationToken,
    /// It uses a token only for cancelling pending IO async call.
    /// </summary>
    /// <param name="messages">The messages to post.</param>
    /// <param name="cancellationToken">The cnacellation token.</param>
    /// <exception cref="System.InvalidOperationException">The IpcProcess object isn't bound to an actual process.</exception>
    /// <returns>Task to await on.</returns>
    public Task PostMultipleAsync(IEnumerable<Tuple<IpcMessageType, object>> messages, CancellationToken cancellationToken = default(CancellationToken))
    {
      if (Id == 0)
        throw new InvalidOperationException("The IpcProcess object isn't bound to an actual process.");

      return PostMultipleAsync(ToString(), messages, cancellationToken);
    }

    /// <summary>
    /// Asynchronously posts a message to the connected process and waits for a response.
    /// IPC Task handler async does not use a cancellationToken,
    /// It uses a token only for cancelling pending IO async call.
    /// </summary>
    /// <param name="messageType">The type of message to post.</param>
    /// <param name="payload">The payload of the message. This must be (or derive from) a data
    /// type that can be serialized to json using the Newtownsoft.Json library.</param>
    /// <param name="responseType">The expected response type.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="System.TimeoutException">If getting or waiting for a response to the message times out.</exception>
    /// <exception cref="IpcProcessTerminatedException">If the process exits abruptly.</exception>
    public async Task<IpcMessage> PostAndGetResponseAsync(IpcMessageType messageType, object payload, IpcMessageType responseType, CancellationToken cancellationToken = default(CancellationToken))
    {
      TaskCompletionSource<IpcMessage> responseCompletionSource = null;
      IpcMessageHandler responseHandler = null;

      var processExitedTokenSource = new CancellationTokenSource();
      Task processExitedTask = null;

      var timeoutTokenSource = new CancellationTokenSource();
      Task timeOutTask = null;

      try
      {
        responseCompletionSource = new TaskCompletionSource<IpcMessage>();
        responseHandler = m =>
        {
          Logger.Log.Verbose(SubSystem.IPC, "Received '{MessageType}' message from '{IpcProcess:l}'.", messageType, Type);
          responseCompletionSource.TrySetResult(m);
        };

        Logger.Log.Verbose(SubSystem.IPC, "Registering '{MessageType}' message for '{IpcProcess:l}'.", messageType, Type);
        IpcListener.Register(responseType, Type, responseHandler);

        // The Process property returns null if the target is no longer found. In that case the
        // monitor task completes at once and the call fails as terminated.
        processExitedTask = MonitorProcessExitAsync(Process, processExitedTokenSource.Token);
        timeOutTask = Task.Delay(TimeSpan.FromSeconds(PostAndGetResponseTimeouSeconds), timeoutTokenSource.Token);

        // Post the message, then wait for the response.
        await PostAsync(messageType, payload, cancellationToken);

        // The response handler is registered and the monitors are started before posting, so a
        // quick reply or exit cannot be missed. The wait is limited to 150 seconds.
        var completedTask = await Task.WhenAny(responseCompletionSource.Task, processExitedTask, timeOutTask);
        if (completedTask == processExitedTask)
        {
          Logger.Log.Warning(SubSystem.IPC, "'{IpcProcess:l}' was exited by the user.", Type);
          throw new IpcProcessTerminatedException(string.Format(Resources.ExecutableFileExited, Type));
        }
        if (completedTask == timeOutTask)
        {
          Logger.Log.Warning(SubSystem.IPC, "Waiting for a response to the '{MessageType}' message timed-out.", messageType);
          throw new TimeoutException(string.Format(Resources.IPCMessageResponseTimedOut, Type));
        }

        // Reaching this point means the response task won the race, so Result does not block.
        return responseCompletionSource.Task.Result;
      }
      finally
      {
        // Unregister our event handler, no matter what.

        if (responseCompletionSource != null)
        {
          if (responseHandler != null)
          {
            Logger.Log.Verbose(SubSystem.IPC, "Unregistering '{MessageType}' message for '{IpcProcess:l}'.", messageType, Type);
            IpcListener.Unregister(responseType, Type, responseHandler);
          }

          // This is guarded in the same way as in StartAsync, because SetCanceled throws on a
          // source that has already completed.
          if (IsTaskRunning(responseCompletionSource.Task))
          {
            // Cancel our completion task if we are canceling.
            responseCompletionSource.SetCanceled();
          }
        }

        // -Cancel our processExited token, which will cancel our monitor task.
        if (IsTaskRunning(processExitedTask))
        {
          processExitedTokenSource.Cancel();
        }

        // -Cancel our timeout token, which will cancel our timeout task
        if (IsTaskRunning(timeOutTask))
        {
          timeoutTokenSource.Cancel();
        }
      }
    }


    // Static version of IpcProcess.PostAsync.
    internal static Task PostAsync(IpcProcess recipient, IpcMessageType type, object payload, CancellationToken cancellationToken = default(CancellationToken))
    {
      return PostAsync(recipient.ToString(), type, payload, cancellationToken);
    }

    // Static version of IpcProcess.PostAsync.
    internal static async Task PostAsync(string recipient, IpcMessageType type, object payload, CancellationToken cancellationToken = default(CancellationToken))
    {
      // If the listener has stopped, nothing is sent and no error is raised. The call only logs
      // and returns.
      if (!IpcListener.IsRunning)
      {
        Logger.Log.Error(SubSystem.IPC, "IpcListener is no longer running.");
        return;
      }

      Logger.Log.Verbose(SubSystem.IPC, "Creating outgoing connection to '{Recipient:l}'.", recipient);
      using (var outgoingConnection = new OutgoingConnection(recipient))
      {
        Logger.Log.Debug(SubSystem.IPC, "Successfully created outgoing connection to '{Recipient:l}'.", recipient);
        Logger.Log.Verbose(SubSystem.IPC, "Posting '{MessageType}' message to '{Recipient:l}'.", type, recipient);
        await outgoingConnection.PostAsync(type, payload, cancellationToken);
        Logger.Log.Verbose(SubSystem.IPC, "Return from posting '{MessageType}' message to '{Recipient:l}'.", type, recipient);
      }
    }

    // Like above, but can be used to send multiple messages with a single connection.
    internal static Task PostMultipleAsync(IpcProcess recipient, IEnumerable<Tuple<IpcMessageType, object>> messages, CancellationToken cancellationToken = default(CancellationToken))
    {
      return PostMultipleAsync(recipient.ToString(), messages, cancellationToken);
    }

    // Like above, but can be used to send multiple messages with a single connection.
    internal static async Task PostMultipleAsync(string recipient, IEnumerable<Tuple<IpcMessageType, object>> messages, CancellationToken cancellationToken = default(CancellationToken))
    {
      if (!IpcListener.IsRunning)
      {
        Logger.Log.Error(SubSystem.IPC, "IpcListener is no longer running.");
        return;
      }

      Logger.Log.Verbose(SubSystem.IPC, "Creating outgoing connection to '{Recipient:l}'.", recipient);
      using (var outgoingConnection = new OutgoingConnection(recipient))
      {
        Logger.Log.Debug(SubSystem.IPC, "Successfully created outgoing connection to '{Recipient:l}'.", recipient);
        // All messages go over one connection in order. If one post fails, the ones after it are
        // not sent.
        foreach (var message in messages)
        {
          Logger.Log.Verbose(SubSystem.IPC, "Posting '{MessageType}' message to '{Recipient:l}'.", message.Item1, recipient);
          await outgoingConnection.PostAsync(message.Item1, message.Item2, cancellationToken);
          Logger.Log.Verbose(SubSystem.IPC, "Return from posting '{MessageType}' message to '{Recipient:l}'.", message.Item1, recipient);
        }
      }
    }

    /// <summary>
    /// Monitors the given process for an exit.
    /// </summary>
    /// <param name="process">The process to monitor.</param>
    /// <param name="cancellationToken">Used to cancel the monitoring task.</param>
    /// <returns>A task that completes when the process exits, the monitor fails, or the task is cancelled.</returns>
    private static async Task MonitorProcessExitAsync(Process process, CancellationToken cancellationToken)
    {
      if (process == null || process.HasExited)
      {
        return;
      }
      try
      {
        // We can't use process.WaitForExitAsync here because its entrusted with monitoring EVERY single HDWorkspace process
        // that exists, not just the one we're looking for.
        while (true)
        {
          // Refresh is called so that HasExited reflects the current state of the process and not
          // cached information.
          process.Refresh();

          if (process.HasExited)
          {
            return;
          }

          // The process is polled every 300 ms. Cancelling the token makes Delay throw, which is
          // caught below, so the task ends quietly instead of faulting.
          await Task.Delay(300, cancellationToken).ConfigureAwait(false);
        }
      }
      catch (Exception ex)
      {
        Logger.Log.Debug(SubSystem.IPC, ex, "IPC process monitor error.");
      }
    }

    // When our async tasks get cancelled, if they aren't canceled but also aren't running either, we get exceptions.
    // So allow us to understand if a task is still running or should be cancelled.
    private static bool IsTaskRunning(Task task)
    {
      // This reports true only for a task that is still pending, so callers never cancel a source
      // or token whose task has already finished.
      return task != null && !task.IsCompleted && !task.IsCanceled && !task.IsFaulted;
    }

    private Process Process
    {
      get
      {
        if (Id == 0)
          throw new InvalidOperationException("The IpcProcess object isn't bound to an actual process.");

        // Both executable names are searched so that a ".vshost" copy with the bound id is also
        // found.
        var processes = Process.GetProcessesByName(ExeName).Concat(Process.GetProcessesByName(ExeName + ".vshost"));

        int currentSessionID = Process.GetCurrentProcess().SessionId;
        // The match is by exact Id within this session, and a process that has already exited
        // counts as not found.
        var process = processes.Where(p => p.SessionId == currentSessionID).FirstOrDefault(p => p.Id == Id && !p.HasExited);
        // Each read of this property refreshes MainWindowHandle as a side effect. It becomes zero
        // when no live process matches.
        _mainWindowHandle = process?.MainWindowHandle ?? IntPtr.Zero;
        return process;
      }
    }

    private IntPtr _mainWindowHandle = IntPtr.Zero;

    #endregion

    /// <summary>
    /// Gets the name of the process type.
    /// </summary>
    public abstract string Type { get; }

    /// <summary>
    /// Gets the friendly name of the process type.
    /// </summary>
    public abstract string ApplicationName { get; }

    // Gets the name of the executable file for this process type, without its ".exe" extension.
    internal abstract string ExeName { get; }

    /// <summary>
    /// Terminates a process.
    /// </summary>
    public void Exit()
    {
      var process = Process;
      if (process != null)
      {
        try
        {
          // Try to close it gracefully.
          if (process.CloseMainWindow() && process.WaitForExit(2000))
            process.Close();
          else
            process.Kill();
        }
        catch
        {
          //process is dead or exiting or something else happened
          process.Kill();
        }

      }

    }

    /// <summary>
    /// Returns whether or not the process is still running.
    /// </summary>
    public bool HasExited
    {
      // This is true whenever the bound process cannot be found in this session. Reading it throws
      // when Id is 0.
      get { return Process == null; }
    }


    // Gets the full path of the executable file for this process type.
    internal virtual string ExePath
    {
      get
      {
        // The executable is expected to sit next to this assembly. A location that is not a file
        // throws instead of guessing a path.
        var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
        if (!uri.IsFile)
        {
          throw new Exception("The Uri '" + uri.AbsoluteUri + "' is not a file.");
        }
        return Path.Combine(Path.GetDirectoryName(uri.LocalPath), ExeName + ".exe");
      }
    }

    /// <summary>
    /// Gets a static instance of the IpcProcess corresponding with the current process.
    /// </summary>
    private static readonly Lazy<IpcProcess> s_thisIpcProcess = new Lazy<IpcProcess>(() =>
    {
      // FromProcess returns null when this process's name does not match a known subclass, so
      // ThisIpcProcess can be null.
      using (var currentProcess = Process.GetCurrentProcess())
        return FromProcess(currentProcess);
    });

    /// <summary>
    /// Returns this process as an IpcProcess.
    /// </summary>
    public static IpcProcess ThisIpcProcess
    {
      get
      {
        return s_thisIpcProcess.Value;
      }
    }

    internal virtual string CommandLineArgs
    {
      get
      {
        // This names the launching process as "Type$Id" so the child knows where to send messages
        // back. It needs ThisIpcProcess to be non-null.
        return "/evmedexlauncher=" + ThisIpcProcess.ToString();
      }
    }

    /// <summary>
    /// Returns the process type string.
    /// Mostly this is a simple way to get at the static version.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static string GetType<T>() where T : IpcProcess, new()
    {
      return new T().Type;
    }
  }
}
