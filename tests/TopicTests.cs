/*
 * Tests the topic body editor: switching topics in RTBViewer, the caret position in the status
 * bar, the toolbar's font, style and alignment tools, and the close tool. Tool finds a rendered
 * toolbar button by its tooltip so that a test can click it.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DormeVan.WinKB;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTree;
using Xunit;

namespace WinKB.Tests
{
	/// <summary>
	/// Reading a topic, formatting its body, closing.
	/// </summary>
	public class TopicTests
	{
		/// <summary>
		/// A's body has a bold word after plain text, so the bold state can be read at either part.
		/// </summary>
		const string Seed = "INSERT INTO KBItem VALUES ('1', 'A', NULL, 1), ('2', 'B', NULL, 2);"
			+ "INSERT INTO KBItemContent (KBItemID, ItemContent) VALUES ('1', '{\\rtf1 alpha \\b bold\\b0}'), ('2', '{\\rtf1 beta}');";

		static ToolStripItem Tool(Form form, string caption)
		{
			// Searches the ToolStrips in the form's toolbar dock areas for the item with this
			// tooltip; First throws if none matches.
			return form.Controls.OfType<UltraToolbarsDockArea>().SelectMany(a => a.Controls.OfType<ToolStrip>())
				.SelectMany(s => s.Items.Cast<ToolStripItem>()).First(i => i.ToolTipText == caption);
		}

		[Fact]
		public void SwitchingTopicsShowsTheirBodiesAndKeepsEdits()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				RichTextBox body = Stand.Get<RichTextBox>(form, "RTBViewer");
				tree.GetNodeByKey("1").Selected = true;
				Assert.Equal("alpha bold", body.Text.Trim());
				body.Text = "edited";
				tree.GetNodeByKey("2").Selected = true;
				Assert.Equal("beta", body.Text.Trim());
				// With the database emptied, returning to A still shows the edit, so the body
				// comes from the form's held data.
				Stand.Reset("");
				tree.GetNodeByKey("1").Selected = true;
				Assert.Equal("edited", body.Text.Trim());
				body.Select(2, 0);
				Assert.Equal("行 1   列 3", Stand.Get<Infragistics.Win.UltraWinStatusBar.UltraStatusBar>(form, "ultraStatusBar1").Panels["PNLPosition"].Text);
				body.Text = "\nab";
				body.Select(1, 0);
				body.Select(0, 0);
				Assert.Equal("行 1   列 1", Stand.Get<Infragistics.Win.UltraWinStatusBar.UltraStatusBar>(form, "ultraStatusBar1").Panels["PNLPosition"].Text);
			}
		}

		[Fact]
		public void ToolbarFormatsTheSelectionAndFollowsTheCaret()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraToolbarsManager manager = Stand.Get<UltraToolbarsManager>(form, "UTM");
				RichTextBox body = Stand.Get<RichTextBox>(form, "RTBViewer");
				Stand.Get<UltraTree>(form, "UTItem").GetNodeByKey("1").Selected = true;

				string rtf = body.Rtf;
				// A selection in the bold word checks SBBold and one over "alpha" unchecks it;
				// reading the state leaves the RTF unchanged.
				body.Select(7, 4);
				Assert.True(((StateButtonTool)manager.Tools["SBBold"]).Checked);
				body.Select(0, 5);
				Assert.False(((StateButtonTool)manager.Tools["SBBold"]).Checked);
				Assert.Equal(rtf, body.Rtf);

				foreach (string caption in new[] { "Bold", "Italic", "Underline", "Strikeout" })
					Tool(form, caption).PerformClick();
				Assert.Equal(FontStyle.Bold | FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout, body.SelectionFont.Style);
				Tool(form, "Italic").PerformClick();
				Assert.False(body.SelectionFont.Italic);

				Tool(form, "Center").PerformClick();
				Assert.Equal(HorizontalAlignment.Center, body.SelectionAlignment);
				Tool(form, "Right").PerformClick();
				Assert.Equal(HorizontalAlignment.Right, body.SelectionAlignment);
				// The alignment buttons exclude each other, so Right unchecks Center.
				Assert.False(((StateButtonTool)manager.Tools["SBCenter"]).Checked);

				((ComboBoxTool)manager.Tools["CBFontSize"]).Value = "20";
				((ComboBoxTool)manager.Tools["CBFontSize"]).Value = "abc";
				((ComboBoxTool)manager.Tools["CBFontList"]).Value = FontFamily.GenericSerif.Name;
				((PopupColorPickerTool)manager.Tools["PCPFontColor"]).SelectedColor = Color.Red;
				// The text "abc" leaves the size at 20, and changing size, font and colour keeps
				// bold.
				Assert.Equal(20f, body.SelectionFont.SizeInPoints);
				Assert.True(body.SelectionFont.Bold);
				Assert.Equal(FontFamily.GenericSerif.Name, body.SelectionFont.Name);
				Assert.Equal(Color.Red.ToArgb(), body.SelectionColor.ToArgb());

				Tool(form, "关闭").PerformClick();
				// The form counts as closed whether it is disposed or hidden.
				Assert.True(form.IsDisposed || !form.Visible);
			}
		}
	}
}
