namespace DormeVan.Common.Data
{
	using System.Data;

	/// <summary>
	/// The topics: KBItem rows nest under ParentItemID, in SN order among siblings.
	/// </summary>
	public class KBItemData : DataSet
	{
		public KBItemData()
		{
			DataTable table = Tables.Add("KBItem");
			table.Columns.Add("KBItemID");
			table.Columns.Add("ItemName");
			table.Columns.Add("ParentItemID");
			table.Columns.Add("SN", typeof(int));
		}
	}

	/// <summary>
	/// The topic bodies: one KBItemContent row a topic, its RTF in ItemContent.
	/// </summary>
	public class KBItemContentData : DataSet
	{
		public KBItemContentData()
		{
			DataTable table = Tables.Add("KBItemContent");
			table.Columns.Add("KBItemContentID");
			table.Columns.Add("KBItemID");
			table.Columns.Add("ItemContent");
		}
	}
}
