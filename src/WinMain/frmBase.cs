namespace DormeVan.WinMain
{
	using System.Windows.Forms;

	/// <summary>
	/// Base form of the client's windows. The opener hands a form its start values in parm1 and
	/// parm2.
	/// </summary>
	public class frmBase : Form
	{
		public object parm1;
		public object parm2;
	}
}
