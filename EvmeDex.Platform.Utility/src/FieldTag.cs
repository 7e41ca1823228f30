using System;
using System.Reflection;

namespace EvmeDex.Platform.Utility
{
    /// <summary>
    /// Represents field tag text that associates a versioned XML field with its ID.
    /// </summary>
    public class FieldTag
    {
        /// <summary>
        /// TryParse requires exactly this text before the first colon, in this case.
        /// </summary>
        const string Preamble = "HD";
        private static Version s_assemblyVersion;

        static FieldTag()
        {
            // Version of the assembly holding FieldTag, not the entry assembly, so every caller
            // stamps the same version.
            s_assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Gets the assembly version.
        /// </summary>
        /// <value>The assembly version.</value>
        public static Version CurrentVersion
        {
            get
            {
                return s_assemblyVersion;
            }
        }

        /// <summary>
        /// Generates field tag text for an XML field by combining the field's ID with the current assembly version.
		/// Field tag text has this format: "HD:X.Y.Z.W:fid" where X.Y.Z.W is the assembly version and [fid] is the field's ID.
        /// </summary>
        /// <param name="id">The field id.</param>
        /// <returns>Field tag text.</returns>
        public static string MakeCurrentFieldTagText(string id)
        {
            return MakeFieldTagText(CurrentVersion, id);
        }

        /// <summary>
        /// Generates field tag text for the specified version and field id.
        /// Field tag text has this format: "HD:X.Y.Z.W:fid" where X.Y.Z.W is the assembly version and [fid] is the field's ID.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="id">The id.</param>
        /// <returns>Field tag text.</returns>
        public static string MakeFieldTagText(Version version, string id)
        {
            return Preamble + ":" + version.ToString() + ":" + id;
        }

        /// <summary>
        /// Parses a field tag and returns a FieldTag.
        /// </summary>
        /// <param name="tagText">The text.</param>
        /// <param name="result">The parsed FieldTag, or null if the parse failed.</param>
        /// <returns>True if the tag was successfully parsed; false otherwise.</returns>
        public static bool TryParse(string tagText, out FieldTag result)
		{
			if (tagText != null)
			{
				// Parses "HD:version:id". The version must satisfy Version.TryParse (two to four
				// numeric parts). The id ends at the next colon, so later text is ignored and an
				// id cannot contain ':'. "HD:1.0:" parses with an empty id.
				int preambleEndIndex = tagText.IndexOf(':');

				if (preambleEndIndex != -1 &&
					tagText.Substring(0, preambleEndIndex) == Preamble)
				{
					int versionEndIndex = preambleEndIndex + 1;
					// preambleEndIndex is reused here to hold the end of the version.
					preambleEndIndex = tagText.IndexOf(':', versionEndIndex);

					Version version;

					if (preambleEndIndex != -1 && 
						Version.TryParse(tagText.Substring(versionEndIndex, preambleEndIndex - versionEndIndex), out version))
					{
						int idStartIndex = preambleEndIndex + 1;
						int idEndIndex = tagText.IndexOf(':', idStartIndex);

						if (idEndIndex == -1)
							idEndIndex = tagText.Length;

						string id = tagText.Substring(idStartIndex, idEndIndex - idStartIndex);

						result = new FieldTag(id)
						{
							Version = version
						};

						return true;
					}
				}
			}

			result = null;
			return false;
        }

        /// <summary>
        /// Parses the specified text and returns the ID of the field tag if so.
        /// </summary>
        /// <param name="tagText">The tag text.</param>
        /// <param name="id">The ID.</param>
        /// <returns>True if the text was a valid field tag; false otherwise.</returns>
        public static bool TryGetFieldID(string tagText, out string id)
        {
			// id is empty, not null, when parsing fails.
			id = "";

            FieldTag fieldTag;

            if (FieldTag.TryParse(tagText, out fieldTag))
            {
                id = fieldTag.ID;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of a FieldTag.
        /// </summary>
        /// <param name="id">The id.</param>
        public FieldTag(string id)
        {
            ID = id;
            // A default Version is 0.0, so ToString gives "HD:0.0:id" until Version is set.
            Version = new Version();
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public Version Version
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string ID
        {
            get; set;
        }

        /// <summary>
        /// Returns field tag text.
        /// </summary>
        /// <returns>Field tag text.</returns>
        public override string ToString()
        {
            return MakeFieldTagText(Version, ID);
        }
    }
}
