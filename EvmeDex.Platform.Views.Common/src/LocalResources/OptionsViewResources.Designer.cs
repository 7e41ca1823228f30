namespace EvmeDex.Platform.Views.Common.LocalResources {
	using System;

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	public class OptionsViewResources {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal OptionsViewResources() {
		}

		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					resourceMan = new global::System.Resources.ResourceManager("EvmeDex.Platform.Views.Common.LocalResources.OptionsViewResources", typeof(OptionsViewResources).Assembly);
				}
				return resourceMan;
			}
		}

		public static global::System.Globalization.CultureInfo Culture {
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		/// <summary>
		///   Looks up a localized string similar to Bottom.
		/// </summary>
		public static string Bottom {
			get { return ResourceManager.GetString("Bottom", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Center.
		/// </summary>
		public static string Center {
			get { return ResourceManager.GetString("Center", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Don't warn before deleting a hidden row of a spreadsheet variable.
		/// </summary>
		public static string DontWarnDeleteHiddenRowSV {
			get { return ResourceManager.GetString("DontWarnDeleteHiddenRowSV", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Don't warn before updating field appearances on import.
		/// </summary>
		public static string DontWarnUpdateFieldAppearancesImport11 {
			get { return ResourceManager.GetString("DontWarnUpdateFieldAppearancesImport11", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Justified.
		/// </summary>
		public static string Justified {
			get { return ResourceManager.GetString("Justified", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Left.
		/// </summary>
		public static string Left {
			get { return ResourceManager.GetString("Left", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Right.
		/// </summary>
		public static string Right {
			get { return ResourceManager.GetString("Right", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Software\Microsoft\Windows\CurrentVersion\Explorer\DontShowMeThisDialogAgain.
		/// </summary>
		public static string ShlwapiDLLRegPath {
			get { return ResourceManager.GetString("ShlwapiDLLRegPath", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Top.
		/// </summary>
		public static string Top {
			get { return ResourceManager.GetString("Top", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to UpdateFieldAppearancesImport11.
		/// </summary>
		public static string UpdateFieldAppearnaceImport11RegKey {
			get { return ResourceManager.GetString("UpdateFieldAppearnaceImport11RegKey", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Select the answer file folder.
		/// </summary>
		public static string BrowseAnswerFileFolder_Caption {
			get { return ResourceManager.GetString("BrowseAnswerFileFolder_Caption", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Select the default workspace location.
		/// </summary>
		public static string BrowseDefaultWorkspaceLocationTitle {
			get { return ResourceManager.GetString("BrowseDefaultWorkspaceLocationTitle", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Centimeters.
		/// </summary>
		public static string Centimeters {
			get { return ResourceManager.GetString("Centimeters", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Inches.
		/// </summary>
		public static string Inches {
			get { return ResourceManager.GetString("Inches", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Millimeters.
		/// </summary>
		public static string Millimeters {
			get { return ResourceManager.GetString("Millimeters", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Picas.
		/// </summary>
		public static string Picas {
			get { return ResourceManager.GetString("Picas", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Points.
		/// </summary>
		public static string Points {
			get { return ResourceManager.GetString("Points", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The folder path contains characters that are not allowed: {0}.
		/// </summary>
		public static string FolderContainsInvalidChars {
			get { return ResourceManager.GetString("FolderContainsInvalidChars", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to The folder path is incomplete..
		/// </summary>
		public static string FolderPathIncomplete {
			get { return ResourceManager.GetString("FolderPathIncomplete", resourceCulture); }
		}
	}
}
