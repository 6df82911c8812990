using System;
using ZalraTix.FileAccessLayer.Interface;

namespace ZalraTix.Helper
{
	/// <summary>
	/// Reads a value so that a failure is logged and turns into an empty string instead of an
	/// exception.
	/// </summary>
	public class SafeGet
	{
		private readonly IRegistrationLog _log;

		public SafeGet(IRegistrationLog log)
		{
			_log = log;
		}

		public string ReturnValue(Func<string> getValue)
		{
			try
			{
				return getValue();
			}
			catch (Exception e)
			{
				_log.Error(e);
				return "";
			}
		}
	}
}
