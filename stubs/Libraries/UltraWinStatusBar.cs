// Stand-in for Infragistics' UltraWinStatusBar (outside library, not served by any registry): a
// Windows Forms StatusStrip whose panels are labels, with only the members frmKBViewer calls.
namespace Infragistics.Win.UltraWinStatusBar
{
	using System.Collections.Generic;
	using System.Windows.Forms;

	public enum PanelSizingMode
	{
		Fixed,
		Adjustable,
	}

	public class UltraStatusPanel
	{
		internal readonly ToolStripStatusLabel Label = new ToolStripStatusLabel();

		public UltraStatusPanel()
		{
			Label.AutoSize = false;
			Label.Width = 100;
			Label.BorderSides = ToolStripStatusLabelBorderSides.All;
			Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		}

		public string Key;
		/// <summary>
		/// SizingMode is only stored here and has no effect on the label; in UltraWinStatusBar it
		/// decides whether the user can resize the panel.
		/// </summary>
		public PanelSizingMode SizingMode;

		public int Width
		{
			get { return Label.Width; }
			set { Label.Width = value; }
		}

		public string Text
		{
			get { return Label.Text; }
			set { Label.Text = value; }
		}
	}

	public class UltraStatusPanelsCollection
	{
		private readonly StatusStrip bar;
		private readonly List<UltraStatusPanel> panels = new List<UltraStatusPanel>();

		internal UltraStatusPanelsCollection(StatusStrip bar)
		{
			this.bar = bar;
		}

		public UltraStatusPanel this[string key]
		{
			get { return panels.Find(panel => panel.Key == key); }
		}

		public void AddRange(UltraStatusPanel[] items)
		{
			foreach (UltraStatusPanel panel in items)
			{
				panels.Add(panel);
				bar.Items.Add(panel.Label);
			}
		}
	}

	public class UltraStatusBar : StatusStrip
	{
		public UltraStatusBar()
		{
			Panels = new UltraStatusPanelsCollection(this);
		}

		public UltraStatusPanelsCollection Panels { get; private set; }
	}
}
