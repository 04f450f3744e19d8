namespace DormeVan.SystemFrameworks
{
	using System;
	using System.IO;

	/// <summary>
	/// The user log: one timestamped line a message, in UserLog.txt beside the program.
	/// </summary>
	public class UserLog
	{
		public static void Write(string message)
		{
			File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserLog.txt"),
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
		}
	}
}
