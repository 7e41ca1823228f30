namespace EvmeDex.Platform.Ipc.Properties
{
	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Ipc.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized string similar to Cannot start the {0} application..
		/// </summary>
		internal static string CannotStartExecutableFile => ResourceManager.GetString("CannotStartExecutableFile", resourceCulture);

		/// <summary>
		///   Looks up a localized string similar to The {0} application has exited..
		/// </summary>
		internal static string ExecutableFileExited => ResourceManager.GetString("ExecutableFileExited", resourceCulture);

		/// <summary>
		///   Looks up a localized string similar to The {0} application did not start in time..
		/// </summary>
		internal static string ExecutableFileStartupTimedOut => ResourceManager.GetString("ExecutableFileStartupTimedOut", resourceCulture);

		/// <summary>
		///   Looks up a localized string similar to The executable file of the {0} application is unknown..
		/// </summary>
		internal static string ExecutableFileUnknown => ResourceManager.GetString("ExecutableFileUnknown", resourceCulture);

		/// <summary>
		///   Looks up a localized string similar to The IPC listener of this application has not been started..
		/// </summary>
		internal static string IPCListeningUninitialized => ResourceManager.GetString("IPCListeningUninitialized", resourceCulture);

		/// <summary>
		///   Looks up a localized string similar to The {0} application did not respond in time..
		/// </summary>
		internal static string IPCMessageResponseTimedOut => ResourceManager.GetString("IPCMessageResponseTimedOut", resourceCulture);
	}
}
