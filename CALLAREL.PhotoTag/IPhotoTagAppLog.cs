using CALLAREL.Contracts;

namespace CALLAREL.PhotoTag
{
	/// <summary>
	/// This interface defines behavior for a PhotoTag site based Application Log.
	/// </summary>
	public interface IPhotoTagAppLog : IAppLog
	{
		/// <summary>
		/// Logs an alert message with the specified insertions.
		/// </summary>
		/// <param name="message">The message to log.</param>
		/// <param name="messageInsertions">The message insertions.</param>
		void LogAlert(string message, string[] messageInsertions);
	}
}
