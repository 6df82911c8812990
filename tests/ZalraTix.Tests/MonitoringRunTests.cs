/*
 * Runs the whole monitoring path end to end: each test writes or blocks environ.ini in a fresh
 * temporary current folder, calls Program.Run with a parsed command line, and captures the one
 * POST the run sends to a local HttpListener. Before each run, the constructor points the Event
 * Hub settings at that listener. Dispose closes the listener, restores the previous folder and
 * deletes the temporary one, so tests don't see each other's files. The last test reads the
 * embedded rule-check script and needs no run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalraTix.Application;
using ZalraTix.CommandLine;
using ZalraTix.Properties;
using ZalraTix.Scripts;

namespace ZalraTix.Tests
{
	/// <summary>
	/// The monitoring run as App joins it, with environ.ini in the current folder and a local
	/// listener standing in for the Event Hub. There is no SQL Server here; "np:none" fails at once.
	/// </summary>
	public class MonitoringRunTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own GUID-named
		/// folder.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "zalratix-" + Guid.NewGuid());
		private readonly string _previousFolder = Environment.CurrentDirectory;
		private readonly HttpListener _hub = new HttpListener();

		public MonitoringRunTests()
		{
			Directory.CreateDirectory(_folder);
			// environ.ini is read and written relative to the current directory, which Dispose
			// restores afterwards.
			Environment.CurrentDirectory = _folder;

			// Binding to port 0 makes the OS choose a free port; the socket is stopped straight
			// away so HttpListener can claim that port.
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			var port = ((IPEndPoint) socket.LocalEndpoint).Port;
			socket.Stop();
			_hub.Prefixes.Add($"http://127.0.0.1:{port}/");
			_hub.Start();

			Settings.Default["EventHubAddress"] = $"http://127.0.0.1:{port}/hub";
			Settings.Default["EventHubKeyName"] = "send";
			Settings.Default["EventHubKey"] = "c2VjcmV0";
		}

		public void Dispose()
		{
			_hub.Close();
			Environment.CurrentDirectory = _previousFolder;
			Directory.Delete(_folder, true);
		}

		private class HubRequest
		{
			public string Path;
			public string Authorization;
			public string EventType;
			public JObject Event;
		}

		private HubRequest Run(params string[] args)
		{
			// The wait for a request starts before Program.Run, and only the first request is
			// captured.
			var received = _hub.GetContextAsync().ContinueWith(t =>
			{
				var context = t.Result;
				using (var reader = new StreamReader(context.Request.InputStream))
				{
					var request = new HubRequest
					{
						Path = context.Request.Url.AbsolutePath,
						Authorization = context.Request.Headers["Authorization"],
						EventType = context.Request.Headers["EventType"],
						Event = JObject.Parse(reader.ReadToEnd())
					};
					// A success status lets the sender's GetResponse return without throwing.
					context.Response.StatusCode = 201;
					context.Response.Close();
					return request;
				}
			});

			Program.Run(ApplicationMgr.GetTask(new CommandLineParser(args)));

			// Fails the test if no event reaches the listener within ten seconds.
			Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "the event hub received nothing");
			return received.Result;
		}

		private static string ReadEnviron(string key)
		{
			var prefix = key + "=";
			// The "KEY=" prefix stops a longer key that starts with the same name from matching;
			// the last matching line wins, and an absent key gives null.
			return File.ReadAllLines("environ.ini").Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).LastOrDefault();
		}

		[Fact]
		public void RunSendsTheSiteEventAndStoresThisRunsTime()
		{
			File.WriteAllText("environ.ini", "[VELDALIA]\nSITEID=site-42\nSQLSERVER=np:none\nLASTRUNDATETIME=2024/03/03 00:00:00\n");
			// One second is subtracted because the stored time has whole-second precision and can
			// fall below a start time that has fractional seconds.
			var started = DateTime.Now.AddSeconds(-1);

			var request = Run("-S", "np:none", "-A", "dus", "-V", "1.2.3", "-I", "Server");

			Assert.Equal("/hub/messages", request.Path);
			Assert.StartsWith("SharedAccessSignature sr=", request.Authorization);
			Assert.EndsWith("&skn=send", request.Authorization);
			Assert.Equal("Registration", request.EventType);
			var siteEvent = request.Event;
			Assert.Equal("dus", (string) siteEvent["ProductName"]);
			Assert.Equal("1.2.3", (string) siteEvent["ProductVersion"]);
			Assert.Equal("Server", (string) siteEvent["InstallationType"]);
			Assert.Equal("Dental", (string) siteEvent["Department"]);
			Assert.Equal("site-42", (string) siteEvent["SiteId"]);
			Assert.Equal("np:none", (string) siteEvent["SqlServerName"]);
			Assert.Equal("", (string) siteEvent["SqlVerName"]);
			Assert.True(string.IsNullOrEmpty((string) siteEvent["BusinessName"]));
			// With no SQL Server reachable, the rule checks can't run and the outcome is "Error".
			Assert.Equal("Error", (string) siteEvent["KeyResultOutcome"]);
			Assert.Equal(Environment.CommandLine, (string) siteEvent["AppCommandLine"]);

			// The script window starts at the stored previous time, while environ.ini gets the
			// time of this run.
			Assert.Equal("2024/03/03 00:00:00", VELDALIAScript.LastRunDateTime);
			var stored = DateTime.ParseExact(ReadEnviron("LASTRUNDATETIME"), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			Assert.True(stored >= started, "LASTRUNDATETIME was not updated");
		}

		[Fact]
		public void FirstRunStartsTheWindowSevenDaysBackAtMidnightInTheDocumentedFormat()
		{
			File.WriteAllText("environ.ini", "[VELDALIA]\nSQLSERVER=np:none\n");
			// A culture whose date separator is not a slash must not change the stored times.
			var culture = CultureInfo.CurrentCulture;
			// de-DE uses '.' as its date separator, and "/" in a custom format string stands for
			// the culture's separator, so formatting without the invariant culture would store
			// dots.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Run("-S", "np:none");
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}

			// With no LASTRUNDATETIME stored, the window starts at midnight seven days before
			// today.
			Assert.Equal(DateTime.Now.AddDays(-7).ToString("yyyy/MM/dd 00:00:00", CultureInfo.InvariantCulture), VELDALIAScript.LastRunDateTime);
			Assert.Matches(@"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}$", ReadEnviron("LASTRUNDATETIME"));
		}

		[Fact]
		public void FailureSendsTheMinimalEvent()
		{
			// An environ.ini that can't be written makes the run fail before anything is collected.
			Directory.CreateDirectory("environ.ini");

			// A folder named environ.ini blocks writing the file, so the run takes the failure
			// path.
			var siteEvent = Run("-S", "np:none", "-A", "dus").Event;

			Assert.Equal(Environment.CommandLine, (string) siteEvent["AppCommandLine"]);
			Assert.NotEqual("", (string) siteEvent["Error"]);
			Assert.Equal("", (string) siteEvent["ProductName"]);
			// Here the log holds no outcome, so the minimal event carries "".
			Assert.Equal("", (string) siteEvent["KeyResultOutcome"]);
		}

		[Fact]
		public void TheRuleCheckScriptShipsWithOneResultSetForEachRule()
		{
			var script = VELDALIAScript.GetAllScriptFiles().Single(f => f.FileName == VELDALIAScript.ProviderBillingRuleCheck);
			var rules = new[]
			{
				"ProviderHavingPracticeProviderRule", "ProvidersHavingNoBPR", "ProviderHavingIncorrectBPR",
				"HygienistWithIncompleteBPR", "HygienistWithIncompleteBPRIncludeProviderWithBilling",
				"AssociateWithIncompleteBPR", "AssociateWithIncompleteBPRIncludeProviderWithBilling",
				"ProvidersHavingNoBPRWithBilling", "ProviderWithUsualDentistRule",
				"ProvidersHavingIncorrectBPRWithBilling", "MostRecentFinancialTransaction"
			};

			foreach (var rule in rules)
			{
				// The word boundaries keep "AS ProvidersHavingNoBPR" from matching inside "AS
				// ProvidersHavingNoBPRWithBilling", and Single requires each alias to appear
				// exactly once.
				Assert.Single(Regex.Matches(script.Contents, @"\bAS " + rule + @"\b"));
			}
		}
	}
}
