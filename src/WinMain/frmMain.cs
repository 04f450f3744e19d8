namespace DormeVan.WinMain
{
	/// <summary>
	/// The client's main window holds the session: the guid the service knows it by and the signed-in
	/// operator. Sign-in is not part of this client, so the operator is the machine's user.
	/// </summary>
	public class frmMain : frmBase
	{
		public const string c_ServiceUriKey = "ServiceUri";
		public static string guid = System.Guid.NewGuid().ToString();
		public static string operatorID = System.Environment.UserName;
	}
}
