/*
 * Tests ConfigureUpload in two ways: the whole program run under mono as a child process with a
 * config file path, and its private DoDeveloperImport method called by reflection. Each test
 * instance gets its own temp folder and random id. Install writes an uninstall entry whose
 * InstallLocation is that folder, ConfigFile writes the config lines there, and Dispose removes
 * the uninstall key, the hub key named from the id, and the folder. The developer test reads back
 * the values written under CurrentUser. The author test puts a shell script named Author.exe in
 * the folder and checks the arguments it was started with.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace EvmeDex.Tests.ConfigureUpload
{
	/// <summary>
	/// ConfigureUpload.exe runs as its own process (its Main ends in a message box, which fails
	/// fast without a display); the uninstall entries it looks for are written first, since Mono's
	/// registry starts empty, and removed afterwards.
	/// </summary>
	public class ConfigureUploadTests : IDisposable
	{
		const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
		/// <summary>
		/// The tests expect a site's key here to be its site name without the space, so "Test Hub "
		/// plus the id becomes "TestHub" plus the id.
		/// </summary>
		const string UploadLocationsPath = @"Software\EvmeDex\EvmeDex\HubUploadLocations";

		/// <summary>
		/// The folder name contains a space, so every path under it must be quoted on a command
		/// line, as RunConfigureUpload and the script do.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "cu test " + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Registry keys and display names carry this id, and Dispose deletes only keys named from
		/// it.
		/// </summary>
		private readonly string _id = Guid.NewGuid().ToString("N");

		public ConfigureUploadTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			// The null check and the false argument let Dispose run even when a test never wrote
			// the key.
			using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallPath, true))
				uninstall?.DeleteSubKeyTree(_id, false);
			using (var locations = Registry.CurrentUser.OpenSubKey(UploadLocationsPath, true))
				locations?.DeleteSubKeyTree("TestHub" + _id, false);
			Directory.Delete(_dir, true);
		}

		private void Install(string product)
		{
			// The author test relies on Author.exe being found in the folder this entry names as
			// its InstallLocation.
			using (var key = Registry.LocalMachine.CreateSubKey(UninstallPath + "\\" + _id))
			{
				key.SetValue("DisplayName", product + " (test " + _id + ")");
				key.SetValue("InstallLocation", _dir);
			}
		}

		private string ConfigFile(params string[] lines)
		{
			// Every call writes the same file name, so a second call in one test replaces the
			// first file.
			var path = Path.Combine(_dir, "site.hdrepoconfig");
			File.WriteAllLines(path, lines);
			return path;
		}

		private static void RunConfigureUpload(string configFile)
		{
			// The exe is taken from the test output folder, and both paths are quoted because the
			// temp folder name holds a space.
			var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConfigureUpload.exe")}\" \"{configFile}\"")
			{
				UseShellExecute = false,
				RedirectStandardError = true,
				RedirectStandardOutput = true
			};
			// Only the child's environment loses DISPLAY; the test process keeps its own.
			info.EnvironmentVariables.Remove("DISPLAY");
			using (var process = Process.Start(info))
			{
				// Reading stderr to its end returns only once the child closes it, so the wait
				// below starts near the exit.
				process.StandardError.ReadToEnd();
				// A hung child fails this assertion after 60 s instead of stalling the run.
				Assert.True(process.WaitForExit(60000));
			}
		}

		[Fact]
		public void DeveloperImport_WritesEachValueOfTheFileToTheRegistry()
		{
			Install("EvmeDex Developer");
			RunConfigureUpload(ConfigFile("Test Hub " + _id, "https://hub.test/session", "https://hub.test/upload",
				"http://hub.test/ui", "true", "https://hub.test/users", "client-7"));

			using (var site = Registry.CurrentUser.OpenSubKey(UploadLocationsPath + "\\TestHub" + _id))
			{
				Assert.NotNull(site);
				Assert.Equal("Test Hub " + _id, site.GetValue("DisplayName"));
				Assert.Equal("Test Hub " + _id, site.GetValue("SiteName"));
				Assert.Equal("https://hub.test/session", site.GetValue("SessionUrl"));
				Assert.Equal("https://hub.test/upload", site.GetValue("UploadUrl"));
				Assert.Equal("http://hub.test/ui", site.GetValue("RedirectUrl"));
				// The file's "true" is stored as "True".
				Assert.Equal("True", site.GetValue("EnableSecurity"));
				Assert.Equal("https://hub.test/users", site.GetValue("UserServiceUrl"));
				Assert.Equal("client-7", site.GetValue("ClientId"));
			}
		}

		[Fact]
		public void AuthorImport_StartsTheFoundProgramWithTheConfigSwitch()
		{
			Install("EvmeDex Author");
			var argsFile = Path.Combine(_dir, "args.txt");
			var author = Path.Combine(_dir, "Author.exe");
			// The script writes the argument count and the first argument, one per line, to a
			// .part file and then renames it, so the polling loop never reads a half-written file.
			File.WriteAllText(author, $"#!/bin/sh\nprintf '%s\\n' \"$#\" \"$1\" > \"{argsFile}.part\" && mv \"{argsFile}.part\" \"{argsFile}\"\n");
			// Waiting here makes sure the script is executable before ConfigureUpload tries to
			// start it.
			Process.Start("chmod", $"+x \"{author}\"").WaitForExit();
			var configFile = ConfigFile("anything");

			RunConfigureUpload(configFile);

			// Polls up to 100 × 100 ms = 10 s, since the started script may finish after
			// ConfigureUpload exits.
			for (var i = 0; i < 100 && !File.Exists(argsFile); i++)
				Thread.Sleep(100);
			// "1" is the script's $#, so exactly one argument was passed: the switch joined to the
			// config path.
			Assert.Equal(new[] { "1", "/hdrepoconfig=" + configFile }, File.ReadAllLines(argsFile));
		}

		[Theory]
		[InlineData("ftp://hub.test/session", "false", "", "The Session Url is not valid in the configuration file. Please enter a valid http or https URL.")]
		[InlineData("https://hub.test/session", "true", "hub.test/users", "The User Service Url is not valid in the configuration file. Please enter a valid http or https URL.")]
		[InlineData("https://hub.test/session", "true", "https://hub.test/users", "Client Id is missing from configuration file.")]
		public void InvalidFile_IsRefusedWithItsMessage_AndNothingIsWritten(string sessionUrl, string security, string userServiceUrl, string message)
		{
			// The method is called directly so its exception can be checked without the process or
			// its message box; the true argument makes a missing type throw.
			var import = Type.GetType("ConfigureUpload.ConfigureUpload, ConfigureUpload", true)
				.GetMethod("DoDeveloperImport", BindingFlags.NonPublic | BindingFlags.Static);
			// Only six lines, so no client id is given; each row fails a different check: an ftp
			// session URL, a user service URL with no scheme while security is on, and finally the
			// missing client id.
			var file = ConfigFile("Test Hub " + _id, sessionUrl, "https://hub.test/upload", "https://hub.test/ui", security, userServiceUrl);

			// Reflection wraps whatever the method throws, so the message is read from
			// InnerException.
			var error = Assert.Throws<TargetInvocationException>(() => import.Invoke(null, new object[] { file }));

			Assert.Equal(message, error.InnerException.Message);
			// Refusal happens before any site key is created.
			Assert.Null(Registry.CurrentUser.OpenSubKey(UploadLocationsPath + "\\TestHub" + _id));
		}
	}
}
