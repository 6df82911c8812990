/*
 * Reads files embedded in this assembly and can copy one to disk. GetResourceStream tries the
 * exact name first, then a case-insensitive match. It turns any failure into an exception, so
 * callers get either an open stream or an exception.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace ZalraTix.FileAccessLayer
{
	public class EmbeddedResourceFile
	{
		public static Stream GetResourceStream(string embeddedResourceFullName)
		{
			Stream resourceStream = null;
			try
			{
				resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResourceFullName);
				if (resourceStream == null)
				{
					var resourceNames = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());
					// Lets a request for a.b.txt open a resource stored as A.B.TXT, by reopening
					// it with the stored casing.
					var fullName = resourceNames.Find(r => r.Equals(embeddedResourceFullName, StringComparison.OrdinalIgnoreCase));
					if (string.IsNullOrEmpty(fullName))
						throw new Exception($"Unable to find resource '{embeddedResourceFullName}' in assembly '{Assembly.GetExecutingAssembly().GetName()}'");
					resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullName);
				}
				if (resourceStream == null)
				    throw new Exception("Resource not found:  " + embeddedResourceFullName);
			}
			catch (Exception e)
			{
				// Not-found and load errors alike are rethrown with only their message kept.
				throw new Exception($"Unable to open resource stream for '{embeddedResourceFullName}':  {e.Message}");
			}
			return resourceStream;
		}

		public static void CopyResourceToDisk(string embeddedResourceFullName, string filePath)
		{
			using(var stream = GetResourceStream(embeddedResourceFullName))
			{
				if (stream == null)
					return;
				// Buffers the whole resource in memory and overwrites any existing file at
				// filePath.
				var buffer = new byte[stream.Length];
				stream.Read(buffer, 0, buffer.Length);
				File.WriteAllBytes(filePath, buffer);
			}
		}
	}

}
