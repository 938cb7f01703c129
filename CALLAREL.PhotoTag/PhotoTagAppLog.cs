using System.Collections.Generic;
using System.Diagnostics;

namespace CALLAREL.PhotoTag
{
	/// <summary>
	/// Writes the application log to Trace, each message prefixed with its categories.
	/// </summary>
	public class PhotoTagAppLog : IPhotoTagAppLog
	{
		public void LogError(IEnumerable<string> categories, string message)
		{
			Trace.TraceError(Format(categories, message, null));
		}

		public void LogInformation(IEnumerable<string> categories, string message, params string[] insertions)
		{
			Trace.TraceInformation(Format(categories, message, insertions));
		}

		public void LogWarning(IEnumerable<string> categories, string message, params string[] insertions)
		{
			Trace.TraceWarning(Format(categories, message, insertions));
		}

		public void LogAlert(string message, string[] messageInsertions)
		{
			Trace.TraceWarning(Format(new[] { "Alert" }, message, messageInsertions));
		}

		/// <summary>
		/// Insertions fill {0}, {1}...; a message without insertions is written as it is, since it
		/// may hold braces of its own (SQL, for one).
		/// </summary>
		private static string Format(IEnumerable<string> categories, string message, string[] insertions)
		{
			string text = insertions != null && insertions.Length > 0 ? string.Format(message, insertions) : message;
			return "[" + string.Join(",", categories ?? new string[0]) + "] " + text;
		}
	}
}
