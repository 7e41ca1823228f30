using System;
using System.Text;

namespace EvmeDex.Platform.Utility {
	/// <summary>
	/// Pairs a CommandSwitches instance with the set of switches defined for one tool type. The
	/// typed get and set methods pass straight through to that instance.
	/// </summary>
	public class CommandSwitchParser {
		private string _commandLine = string.Empty;

		#region Private data
		#endregion

		#region Constructors and initializers
		public CommandSwitchParser(CommandSwitchParserType parserType) {
			Switches = new CommandSwitches();
			ParserType = parserType;
			AddSwitches(ParserType);
		}

		public CommandSwitchParser(CommandSwitchParserType parserType, string commandLine) {
			Switches = new CommandSwitches();
			ParserType = parserType;
			CommandLine = commandLine;
			// Switches must be registered before parsing. Otherwise ParseIndividualSwitch finds no
			// formats and drops every switch.
			AddSwitches(ParserType);
			ParseSwitches();
		}

		private void AddSwitches(CommandSwitchParserType parserType) {
			switch (parserType) {
				case CommandSwitchParserType.AutomatorSwitchParser:
					// /pr or /fp [HD/8?] Suppress progress indicators
					Switches.AddSwitch("pr", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisableProgressIndicators);
					// "fp" is an alias for "pr". Both parse into the same object, which is reached
					// through the DisableProgressIndicators enum value.
					Switches.AddRedundantSwitch("fp", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisableProgressIndicators);

					// /register or /regserver [?] OLE register Automator, then exit
					Switches.AddSwitch("register", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsRegister);
					Switches.AddRedundantSwitch("regserver", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsRegister);

					// /unregister or /unregserver [?] OLE unregister Automator, then exit
					Switches.AddSwitch("unregister", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsUnregister);
					Switches.AddRedundantSwitch("unregserver", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsUnregister);

					// /db [HD5.3, HD/7?] Use DBCS command line parsing
					Switches.AddSwitch("db", CommandType.BooleanType, (int)AutomatorSwitchEnum.DBCS);

					// /pb [HD8?] Disable percentage-based progress indicators
					Switches.AddSwitch("pb", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisablePercentageBasedProgress);

					// /po [HD8?] Disable prompting for overwriting of files
					Switches.AddSwitch("po", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisableOverwritePrompt);

					// /pa [HD8?] Disable prompting for anything
					Switches.AddSwitch("pa", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisableAllPrompting);

					// /pc=STRING [HD8?] Set prompt context
					Switches.AddSwitch("pc=", CommandType.BooleanType, (int)AutomatorSwitchEnum.ContinuousMode);

					// /pd [HD8?] Disable showing prompting as many-to-one
					Switches.AddSwitch("pd", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisableShowManyToOnePrompting);

					// /ps=STRING [HD8?] Set start prompt
					Switches.AddSwitch("ps=", CommandType.StringType, (int)AutomatorSwitchEnum.StartPrompt);

					// /pt=STRING [HD8?] Set terminate prompt
					Switches.AddSwitch("pt=", CommandType.StringType, (int)AutomatorSwitchEnum.TerminalPrompt);

					// /pw [HD8?] Disable prompting for files in other people's dictionaries
					Switches.AddSwitch("pw", CommandType.BooleanType, (int)AutomatorSwitchEnum.DisableOtherPeopleDictionaryPrompt);

					// /automation? [?] ??
					Switches.AddSwitch("automation", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsAutomation);

					// Print switches, read by the form window (HotFormsWindow.Process*CommandLine)
					Switches.AddSwitch("prv", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsPrint);
					Switches.AddSwitch("prc", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsPrintBoth);
					Switches.AddSwitch("prt", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsPrintFormOnly);
					Switches.AddSwitch("asg", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsPrintAnswersOnly);
					Switches.AddSwitch("pdr", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsPrintWithoutDialogs);
					Switches.AddSwitch("cpy=", CommandType.StringType, (int)AutomatorSwitchEnum.PrintCopies);
					Switches.AddSwitch("dup", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsPrintDuplex);
					Switches.AddSwitch("psz=", CommandType.StringType, (int)AutomatorSwitchEnum.PageSize);
					Switches.AddSwitch("pso=", CommandType.StringType, (int)AutomatorSwitchEnum.PaperTray);

					#region /embedding switch
					// /embedding? [Filler] ?? In the 2020 maintenance release adding this switch could cause errors in the Automator in certain scenarios.
					// This switch should only be added when the Filler is using this parser on the command line.
					// Adding this switch causes the Automator to exit in certain cases where embedding is expected behavior.
					Switches.AddSwitch("embedding", CommandType.BooleanType, (int)AutomatorSwitchEnum.IsEmbedding);
					#endregion
					break;
				case CommandSwitchParserType.FillerSwitchParser:
					// /pr or /fp [HD/8?] Suppress progress indicators
					Switches.AddSwitch("pr", CommandType.BooleanType, (int)FillerSwitchEnum.DisableProgressIndicators);
					Switches.AddRedundantSwitch("fp", CommandType.BooleanType, (int)FillerSwitchEnum.DisableProgressIndicators);

					// /register or /regserver [?] OLE register Filler, then exit
					Switches.AddSwitch("register", CommandType.BooleanType, (int)FillerSwitchEnum.IsRegister);
					Switches.AddRedundantSwitch("regserver", CommandType.BooleanType, (int)FillerSwitchEnum.IsRegister);

					// /unregister or /unregserver [?] OLE unregister Filler, then exit
					Switches.AddSwitch("unregister", CommandType.BooleanType, (int)FillerSwitchEnum.IsUnregister);
					Switches.AddRedundantSwitch("unregserver", CommandType.BooleanType, (int)FillerSwitchEnum.IsUnregister);

					// /db [HD5.3, HD/7?] Use DBCS command line parsing
					Switches.AddSwitch("db", CommandType.BooleanType, (int)FillerSwitchEnum.DBCS);

					// /pb [HD8?] Disable percentage-based progress indicators
					Switches.AddSwitch("pb", CommandType.BooleanType, (int)FillerSwitchEnum.DisablePercentageBasedProgress);

					// /po [HD8?] Disable prompting for overwriting of files
					Switches.AddSwitch("po", CommandType.BooleanType, (int)FillerSwitchEnum.DisableOverwritePrompt);

					// /pa [HD8?] Disable prompting for anything
					Switches.AddSwitch("pa", CommandType.BooleanType, (int)FillerSwitchEnum.DisableAllPrompting);

					// /pc=STRING [HD8?] Set prompt context
					Switches.AddSwitch("pc=", CommandType.BooleanType, (int)FillerSwitchEnum.ContinuousMode);

					// /pd [HD8?] Disable showing prompting as many-to-one
					Switches.AddSwitch("pd", CommandType.BooleanType, (int)FillerSwitchEnum.DisableShowManyToOnePrompting);

					// /ps=STRING [HD8?] Set start prompt
					Switches.AddSwitch("ps=", CommandType.StringType, (int)FillerSwitchEnum.StartPrompt);

					// /pt=STRING [HD8?] Set terminate prompt
					Switches.AddSwitch("pt=", CommandType.StringType, (int)FillerSwitchEnum.TerminalPrompt);

					// /pw [HD8?] Disable prompting for files in other people's dictionaries
					Switches.AddSwitch("pw", CommandType.BooleanType, (int)FillerSwitchEnum.DisableOtherPeopleDictionaryPrompt);

					// /automation? [?] ??
					Switches.AddSwitch("automation", CommandType.BooleanType, (int)FillerSwitchEnum.IsAutomation);

					// Print switches, read by the form window (HotFormsWindow.Process*CommandLine)
					Switches.AddSwitch("prv", CommandType.BooleanType, (int)FillerSwitchEnum.IsPrint);
					Switches.AddSwitch("prc", CommandType.BooleanType, (int)FillerSwitchEnum.IsPrintBoth);
					Switches.AddSwitch("prt", CommandType.BooleanType, (int)FillerSwitchEnum.IsPrintFormOnly);
					Switches.AddSwitch("asg", CommandType.BooleanType, (int)FillerSwitchEnum.IsPrintAnswersOnly);
					Switches.AddSwitch("pdr", CommandType.BooleanType, (int)FillerSwitchEnum.IsPrintWithoutDialogs);
					Switches.AddSwitch("cpy=", CommandType.StringType, (int)FillerSwitchEnum.PrintCopies);
					Switches.AddSwitch("dup", CommandType.BooleanType, (int)FillerSwitchEnum.IsPrintDuplex);
					Switches.AddSwitch("psz=", CommandType.StringType, (int)FillerSwitchEnum.PageSize);
					Switches.AddSwitch("pso=", CommandType.StringType, (int)FillerSwitchEnum.PaperTray);

					#region /embedding switch
					// /embedding? [Filler] ?? In the 2020 maintenance release adding this switch could cause errors in the Filler in certain scenarios. 
					// This switch should only be added when the Filler is using this parser on the command line.
					// Adding this switch can cause the Filler to hang in RemoteService_MultiUseMode when embedding reports
					Switches.AddSwitch("embedding", CommandType.BooleanType, (int)FillerSwitchEnum.IsEmbedding);

					#endregion
					break;
				case CommandSwitchParserType.TemplateSwitchParser:
					// /af=STRING [HD5.3] Answer file (pre-HD7 answer file text interview)
					Switches.AddSwitch("af=", CommandType.StringType, (int)TemplateSwitchEnum.AnswerFile, CommandCategory.AssemblyAnswerSources);

					// /as [HD5.3] Abbreviate assemble currency symbol
					Switches.AddSwitch("as", CommandType.BooleanType, (int)TemplateSwitchEnum.AbbreviateAssembleCurrencySymbols, CommandCategory.AssembledDocumentOptions);

					// /automation? [???] ??
					Switches.AddSwitch("automation", CommandType.BooleanType, (int)TemplateSwitchEnum.IsAutomation);

					// /cd [HD5.3] Disable default answer map records
					Switches.AddSwitch("cd", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableDefaultAnswerMapRecords);

					// /cl=STRING [HD5.3] Client ID to use for user preferences
					Switches.AddSwitch("cl=", CommandType.StringType, (int)TemplateSwitchEnum.ClientID, CommandCategory.General);

					// /da [HD5.3] Discard unused answers
					Switches.AddSwitch("da", CommandType.BooleanType, (int)TemplateSwitchEnum.DiscardUnusedAnswers, CommandCategory.SavingAnswers);

					// /df=STRING [HD5.3] Default answers file
					Switches.AddSwitch("df=", CommandType.StringType, (int)TemplateSwitchEnum.DefaultAnswerFile, CommandCategory.AssemblyAnswerSources);

					// /ff [HD9.?] Disable processing of @FORMAT directives
					Switches.AddSwitch("ff", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableFormatDirective);

					// /fi [HD9.?] Disable processing of @FILTER directives
					Switches.AddSwitch("fi", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableFilterDirective);

					// /ha=STRING [HD5.3] Density for perform asides
					Switches.AddSwitch("ha=", CommandType.StringType, (int)TemplateSwitchEnum.PerformAsidesDensity);
					// The "hda=" alias has to keep the trailing '=' too, or a value written after
					// it would never match the lookup key.
					Switches.AddRedundantSwitch("hda=", CommandType.StringType, (int)TemplateSwitchEnum.PerformAsidesDensity);

					// /hi=STRING [HD5.3] Density for interview asides
					Switches.AddSwitch("hi=", CommandType.StringType, (int)TemplateSwitchEnum.InterviewAsidesDensity);
					Switches.AddRedundantSwitch("hdi=", CommandType.StringType, (int)TemplateSwitchEnum.InterviewAsidesDensity);

					// /is=STRING [HD5.3] Interactive status & message dialogs style
					Switches.AddSwitch("is=", CommandType.StringType, (int)TemplateSwitchEnum.InteractiveStatusMessageDialogsStyle, CommandCategory.InterviewOptions);

					// /la [HD5.3] Disable use of most recent answers
					Switches.AddSwitch("la", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableMostRecentAnswers, CommandCategory.InterviewOptions);

					// /nw [HD5.3] Disable timed wait dialog for auxiliary documents
					Switches.AddSwitch("nw", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableTimedWaitDialog,CommandCategory.InterviewOptions);
					Switches.AddRedundantSwitch("naw", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableTimedWaitDialog, CommandCategory.InterviewOptions);

					// /na [HD5.3] Do not use anserws saved on server
					Switches.AddSwitch("na", CommandType.BooleanType, (int)TemplateSwitchEnum.DoNotUseAnswers, CommandCategory.AssemblyAnswerSources);

					// /na=STRING [HD9.0] Answer sources to use.  Default is A2S.
					Switches.AddRedundantSwitch("na=", CommandType.StringType, (int)TemplateSwitchEnum.DoNotUseAnswers);

					// /ni [HD5.3] Do not prompt for an answers file name
					Switches.AddSwitch("ni", CommandType.BooleanType, (int)TemplateSwitchEnum.NoInterviewAnswerFilenamePrompt, CommandCategory.InterviewOptions);
					// The earlier "ni" entry made the object, so "an" takes on ni's type and
					// category. The values passed in this call are ignored.
					Switches.AddRedundantSwitch("an", CommandType.BooleanType, (int)TemplateSwitchEnum.NoInterviewAnswerFilenamePrompt, CommandCategory.InterviewOptions);

					// /rc [HD5.3] Execute post-assembly clause if document cancelled
					Switches.AddSwitch("rc", CommandType.BooleanType, (int)TemplateSwitchEnum.ForcePostAssemblyClauseOnCancel, CommandCategory.AssembledDocumentOptions);

					// /of=STRING [HD5.3] Output file format
					Switches.AddSwitch("of=", CommandType.StringType, (int)TemplateSwitchEnum.OutputFileFormat);

					// /ov=STRING [HD9.0+] Override saved answers file [Override vs Priority? Was /pv=, Priority Value Prefix]
					Switches.AddSwitch("ov=", CommandType.StringType, (int)TemplateSwitchEnum.SavedAnswersOverride, CommandCategory.AssemblyAnswerSources);

					// /pr [HD5.3] Suppress progress indicators
					Switches.AddSwitch("pr", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableProgressIndicators, CommandCategory.Unassigned);
					Switches.AddRedundantSwitch("fp", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableProgressIndicators);

					// /pb [HD8?] Disable percentage-based progress indicators
					Switches.AddSwitch("pb", CommandType.BooleanType, (int)TemplateSwitchEnum.DisablePercentageBasedProgress);

					// /po [HD8?] Disable prompting for overwriting of files
					Switches.AddSwitch("po", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableOverwritePrompt);

					// /pa [HD8?] Disable prompting for anything
					Switches.AddSwitch("pa", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableAllPrompting);

					// /pc=STRING [HD8?] Set prompt context
					Switches.AddSwitch("pc=", CommandType.StringType, (int)TemplateSwitchEnum.PromptContext);

					// /pd [HD8?] Disable showing prompting as many-to-one
					Switches.AddSwitch("pd", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableShowManyToOnePrompting);

					// /ps=STRING [HD8?] Set start prompt
					Switches.AddSwitch("ps=", CommandType.StringType, (int)TemplateSwitchEnum.StartPrompt);

					// /pt=STRING [HD8?] Set terminate prompt
					Switches.AddSwitch("pt=", CommandType.StringType, (int)TemplateSwitchEnum.TerminalPrompt);

					// /pw [HD8?] Disable prompting for files in other people's dictionaries
					Switches.AddSwitch("pw", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableOtherPeopleDictionaryPrompt);

					// /qs [HD5.3] Do not wait for Ctrl-Alt-Shift to quit inline edit 
					Switches.AddSwitch("qs", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableWaitingForCtrlAltShiftQuit, CommandCategory.AssembledDocumentOptions);

					// /sa [HD5.3] Save all answers
					Switches.AddSwitch("sa", CommandType.BooleanType, (int)TemplateSwitchEnum.SaveAllAnswers, CommandCategory.SavingAnswers);

					// /sap [HD5.3] Save answers after post-assembly clause execution
					Switches.AddSwitch("sap", CommandType.BooleanType, (int)TemplateSwitchEnum.SaveAnswersAfterPostAssemblyClause, CommandCategory.SavingAnswers);

					// /ss [HD5.3] Save selected answers
					Switches.AddSwitch("ss", CommandType.BooleanType, (int)TemplateSwitchEnum.SaveSelectedAnswers, CommandCategory.SavingAnswers);

					// /ssn [HD5.3] Save selected answers, including non-answer information
					Switches.AddSwitch("ssn", CommandType.BooleanType, (int)TemplateSwitchEnum.SaveSelectedAnswersWithNonAnswerInfo, CommandCategory.SavingAnswers);

					// /stw [HD5.3] Disable timed wait for attachments
					Switches.AddSwitch("stw", CommandType.BooleanType, (int)TemplateSwitchEnum.DisableTimedWaitForAttachments);

					// /sw [HD5.3] Show progress and message windows in the system tray
					Switches.AddSwitch("sw", CommandType.BooleanType, (int)TemplateSwitchEnum.SystemTrayProgressAndMessageWindows, CommandCategory.InterviewOptions);

					// /db [HD5.3, HD/7?] Use DBCS command line parsing
					Switches.AddSwitch("db", CommandType.BooleanType, (int)TemplateSwitchEnum.DBCS);

					// /fia [???] ???
					Switches.AddSwitch("fia", CommandType.BooleanType, (int)TemplateSwitchEnum.FormInAnAsideMode, CommandCategory.InterviewOptions);

					// /tf=STRING [HD5.3] Template filename (when not specified as first non-switch command line arg)
					Switches.AddSwitch("tf=", CommandType.StringType, (int)TemplateSwitchEnum.TemplatePath);

					// /desc [HD9.?] Set filename used in answer file description
					Switches.AddSwitch("desc=", CommandType.StringType, (int)TemplateSwitchEnum.Description);

					// /pathdesc [HD9.?] Set path filename used in answer file description
					Switches.AddSwitch("pathdesc=", CommandType.StringType, (int)TemplateSwitchEnum.PathDescription);

					// /namedesc [HD9.?] Set file name used in answer file description
					Switches.AddSwitch("namedesc=", CommandType.StringType, (int)TemplateSwitchEnum.NameDescription);

					// /typedesc [HD9.?] Set type used in answer file description
					Switches.AddSwitch("typedesc=", CommandType.StringType, (int)TemplateSwitchEnum.TypeDescription);

					// /ed [HD9.?] Set answer file exclusion directive (sent answer files)
					Switches.AddSwitch("ed=", CommandType.StringType, (int)TemplateSwitchEnum.ExclusionDirective);

					// /sig [HD12/2.0] Show Internal Gunslinger
					Switches.AddSwitch("sig", CommandType.BooleanType, (int)TemplateSwitchEnum.ShowInternalGunslinger, CommandCategory.InterviewOptions);

					// /kig [HD2.0] Kill Internal Gunslinger
					Switches.AddSwitch("kig", CommandType.BooleanType, (int)TemplateSwitchEnum.KillInternalGunslinger, CommandCategory.InterviewOptions);

					// /mo [HD15] Disables split mode when running the interview (new in EvmeDex 15.0)
					Switches.AddSwitch("mo", CommandType.BooleanType, (int)TemplateSwitchEnum.MonolithicMode, CommandCategory.General);

					// /sto [HD15] Path to the StatusOverride file (new in EvmeDex 15, /autowait), new name ?
					Switches.AddSwitch("sto=", CommandType.StringType, (int)TemplateSwitchEnum.StatusOverride, CommandCategory.AssembledDocumentOptions);
					break;
				case CommandSwitchParserType.AuthorSwitchParser:
					// /ex [HotDoc 9.0+] Enable handling of .ExternalFileFormats files
					Switches.AddSwitch("ex", CommandType.BooleanType, (int)AuthorSwitchEnum.EnableExternalFileFormats);

					// /if=STRING [HotDoc 9.0+] Import answer file
					Switches.AddSwitch("if=", CommandType.StringType, (int)AuthorSwitchEnum.ImportAnswerFile);

					// /lf=STRING [HotDoc 9.0+] Log file (overwrites current LogFile profile variable)
					Switches.AddSwitch("lf=", CommandType.StringType, (int)AuthorSwitchEnum.LogFile);

					// /ll [HotDoc 9.0+] Lock libraries on save (never implemented)
					Switches.AddSwitch("ll", CommandType.BooleanType, (int)AuthorSwitchEnum.LockLibrariesOnSave);

					// /nlw [HD5 - pre-2012, HotDoc 9.0+] Never wait for locked library (never implemented)
					Switches.AddSwitch("nlw", CommandType.BooleanType, (int)AuthorSwitchEnum.NeverWaitForModifiedLibrary);
					// Both aliases map onto the "nlw" object. Any number of aliases may share one
					// enum value, as long as each format is unique.
					Switches.AddRedundantSwitch("mi", CommandType.BooleanType, (int)AuthorSwitchEnum.NeverWaitForModifiedLibrary);
					Switches.AddRedundantSwitch("hl", CommandType.BooleanType, (int)AuthorSwitchEnum.NeverWaitForModifiedLibrary);

					// /nx [HotDoc 9.0+] No automatic execution of AutoExecRegister
					Switches.AddSwitch("nx", CommandType.BooleanType, (int)AuthorSwitchEnum.NoAutoExecRegisterExecution);

					// /register or /regserver [?] Register
					Switches.AddSwitch("register", CommandType.BooleanType, (int)AuthorSwitchEnum.IsRegister);
					Switches.AddRedundantSwitch("regserver", CommandType.BooleanType, (int)AuthorSwitchEnum.IsRegister);

					// /slw [HD5 - pre-2012, HotDoc 9.0+] Save library with wait (for HD4.2) (never implemented)
					Switches.AddSwitch("slw", CommandType.BooleanType, (int)AuthorSwitchEnum.SaveLibraryWithWait);
					Switches.AddRedundantSwitch("sl", CommandType.BooleanType, (int)AuthorSwitchEnum.SaveLibraryWithWait);

					// /si [HD5.3] Save index
					Switches.AddSwitch("si", CommandType.BooleanType, (int)AuthorSwitchEnum.SaveIndex);

					// /sto=STRING [HD15] Path to the StatusOverride file (new in EvmeDex 15, /autowait), new name ?
					Switches.AddSwitch("sto=", CommandType.StringType, (int)AuthorSwitchEnum.StatusOverride, CommandCategory.AssembledDocumentOptions);

					// /unregister or /unregserver [?] Unregister
					Switches.AddSwitch("unregister", CommandType.BooleanType, (int)AuthorSwitchEnum.IsUnregister);
					Switches.AddRedundantSwitch("unregserver", CommandType.BooleanType, (int)AuthorSwitchEnum.IsUnregister);

					#region Author Client Integration
					//cmp=<CompatibilityMode> -compatibilitymode=<CompatibilityMode> Valid values: 'ProdMode' and 'AuthMode'
					Switches.AddSwitch("cmp=", CommandType.StringType, (int)AuthorSwitchEnum.CompatibilityMode);

					//-hdrepoconfig=<file path> Specifies a custom location for the hdrepoconfig.xml file
					Switches.AddSwitch("hdrepoconfig=", CommandType.StringType, (int)AuthorSwitchEnum.RepoConfigFile);

					// /v=<folder> Workspace folder to open (Author's ParseCommandLine opens its AuthorWorkspace.hdw)
					Switches.AddSwitch("v=", CommandType.StringType, (int)AuthorSwitchEnum.Workspace);
					#endregion
					break;
			}
		}
		#endregion

		#region Functions for parsing command line strings
		private void ParseSwitches() {
			Switches.Parse(CommandLine);
		}
		#endregion

		#region Strongly-typed helper functions for specific commands - this is used to get the value of a given switch
		public bool GetBooleanValue(TemplateSwitchEnum valName) {
			return Switches.GetBooleanValue(valName);
		}
		public bool GetBooleanValue(AutomatorSwitchEnum valName) {
			return Switches.GetBooleanValue(valName);
		}
		public bool GetBooleanValue(FillerSwitchEnum valName) {
			return Switches.GetBooleanValue(valName);
		}
		public bool GetBooleanValue(AuthorSwitchEnum valName) {
			return Switches.GetBooleanValue(valName);
		}

		public string GetStringValue(TemplateSwitchEnum valName) {
			return Switches.GetStringValue(valName);
		}
		public string GetStringValue(AutomatorSwitchEnum valName) {
			return Switches.GetStringValue(valName);
		}
		public string GetStringValue(FillerSwitchEnum valName) {
			return Switches.GetStringValue(valName);
		}
		public string GetStringValue(AuthorSwitchEnum valName) {
			return Switches.GetStringValue(valName);
		}
		#endregion

		#region Strongly-typed functions to set given switch values
		public bool SetBooleanValue(TemplateSwitchEnum valName, bool val) {
			return Switches.SetBooleanValue(valName, val);
		}
		public bool SetBooleanValue(AutomatorSwitchEnum valName, bool val) {
			return Switches.SetBooleanValue(valName, val);
		}
		public bool SetBooleanValue(FillerSwitchEnum valName, bool val) {
			return Switches.SetBooleanValue(valName, val);
		}
		public bool SetBooleanValue(AuthorSwitchEnum valName, bool val) {
			return Switches.SetBooleanValue(valName, val);
		}

		public bool SetStringValue(TemplateSwitchEnum valName, string val) {
			return Switches.SetStringValue(valName, val);
		}
		public bool SetStringValue(AutomatorSwitchEnum valName, string val) {
			return Switches.SetStringValue(valName, val);
		}
		public bool SetStringValue(FillerSwitchEnum valName, string val) {
			return Switches.SetStringValue(valName, val);
		}
		public bool SetStringValue(AuthorSwitchEnum valName, string val) {
			return Switches.SetStringValue(valName, val);
		}
		#endregion

		/// <summary>
		/// The target is quoted only when it contains a space, which matches the rule that
		/// ParseCommandTarget uses to read it back. With an empty target the string starts with a
		/// space.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			if (CommandTarget.IndexOf(" ") != -1) {
				sb.Append('"');
			}
			sb.Append(CommandTarget);
			if (CommandTarget.IndexOf(" ") != -1) {
				sb.Append('"');
			}
			sb.Append(" ");
			sb.Append(Switches.ToString());
			return sb.ToString();
		}

		#region Publicly exposed properties
		public CommandSwitchParserType ParserType { get; private set; }
		public string CommandLine { get { return _commandLine; } private set { _commandLine = value; } }
		/// <summary>
		/// The target is stored only on Switches, so changes made by CommandSwitches.Assign or by a
		/// direct set show up here.
		/// </summary>
		public string CommandTarget { get { return Switches.CommandTarget; } private set { Switches.CommandTarget = value; } }
		public string CommandArgsString { get { return Switches.CommandArgsString; } }
		public CommandSwitches Switches { get; private set; }
		#endregion
	}
}
