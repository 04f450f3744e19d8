namespace DormeVan.Common
{
	using System;

	public class GHelper
	{
		/// <summary>
		/// The value's text, and "" for null and DBNull.
		/// </summary>
		public static string GetDBString(object value)
		{
			return value == null || value == DBNull.Value ? "" : value.ToString();
		}
	}
}
