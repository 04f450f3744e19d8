// Stand-in for Infragistics.Win (outside library, not served by any registry): the appearance and
// value-list classes that frmKBViewer's designer code sets, with only the members it calls.
namespace Infragistics.Win
{
	using System.Collections.Generic;
	using System.Drawing;

	public class Appearance
	{
		/// <summary>Index of the image in the owner's small image list, or null.</summary>
		public object Image;
		public Color BackColor = Color.Empty;
	}

	public class ValueListItem
	{
		public object DataValue;
		public string DisplayText;
	}

	public class ValueList
	{
		public ValueList(int key)
		{
		}

		public int DropDownListMinWidth;
		public readonly List<ValueListItem> ValueListItems = new List<ValueListItem>();
	}
}
