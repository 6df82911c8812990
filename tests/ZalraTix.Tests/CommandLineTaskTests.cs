/*
 * Checks how command-line arguments map to a task, passing each argument set through
 * CommandLineParser into ApplicationMgr.GetTask. The cases cover option precedence, matching
 * option letters in either case, values taken from the following argument, and the defaults left
 * when options are missing or have no value.
 */
using Xunit;
using ZalraTix.Application;
using ZalraTix.CommandLine;
using ZalraTix.Customer.Interface;

namespace ZalraTix.Tests
{
	/// <summary>
	/// The task that App's command line selects, through CommandLineParser and
	/// ApplicationMgr.GetTask as App.Application_Startup joins them.
	/// </summary>
	public class CommandLineTaskTests
	{
		private static ApplicationMgr.RegistrationTask GetTask(params string[] args)
		{
			return ApplicationMgr.GetTask(new CommandLineParser(args));
		}

		[Fact]
		public void HelpWinsOverEverything()
		{
			// "/?" counts as an option because it is two characters long and starts with '/', and
			// it selects help even though -S and -W come before it.
			Assert.Equal(ApplicationMgr.RegistrationTask.Task.ShowHelp, GetTask("-S", "x", "-W", "/?").TaskToDo);
		}

		[Fact]
		public void ScheduleKeepsOnlyTheServer()
		{
			// Lowercase -s still matches S, since both letters are upper-cased before they are
			// compared.
			var task = GetTask("-s", "x", "-A", "dus", "-W");

			Assert.Equal(ApplicationMgr.RegistrationTask.Task.ScheduleWindowsTask, task.TaskToDo);
			Assert.Equal("x", task.SqlServerName);
			Assert.Null(task.Application);
		}

		[Fact]
		public void OtherOptionsGiveTheRunWithTheirValues()
		{
			var task = GetTask("-S", "x", "-P", "ABC", "/a", "dus", "-V", "1.2", "-I", "Client");

			Assert.Equal(ApplicationMgr.RegistrationTask.Task.Run, task.TaskToDo);
			Assert.Equal("x", task.SqlServerName);
			Assert.Equal("ABC", task.DatabasePrefix);
			Assert.Equal("dus", task.Application);
			Assert.Equal("1.2", task.Version);
			Assert.Equal(InstallationType.Client, task.InstallationType);
			Assert.Equal(ProductDepartment.Dental, task.Department);
			Assert.True(task.RunSilently);
		}

		[Fact]
		public void AnUnknownTypeAndAbsentOptionsGiveDefaults()
		{
			// -A has no value because the next argument is an option.
			var task = GetTask("-S", "x", "-A", "-I", "Desktop");

			Assert.Equal(InstallationType.Unknown, task.InstallationType);
			// -A is present but has no value, so it gives "", whereas the absent -P below gives
			// null.
			Assert.Equal("", task.Application);
			Assert.Equal("", task.Version);
			Assert.Null(task.DatabasePrefix);
		}
	}
}
