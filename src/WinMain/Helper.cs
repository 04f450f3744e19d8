namespace DormeVan.WinMain
{
	using System;
	using System.Configuration;
	using System.Windows.Forms;

	public class Helper
	{
		public static void MsgInformation(string text)
		{
			MessageBox.Show(text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void MsgWarning(string text)
		{
			MessageBox.Show(text, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// A VIP client has the key VIPClient set to true in its app config.
		/// </summary>
		public static bool IsVIPClient()
		{
			return String.Equals(ConfigurationSettings.AppSettings["VIPClient"], "true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
