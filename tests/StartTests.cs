/*
 * Tests what frmKBViewer shows once it opens: the default mode M with its sorted topic tree, and
 * mode V showing one topic read-only.
 */
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using Xunit;

namespace WinKB.Tests
{
	public class StartTests
	{
		[Fact]
		public void LoadsTheTopicTreeFromTheService()
		{
			// The fourth value orders siblings: B (1) comes before A (2), and A1 comes before A2.
			Stand.Reset("INSERT INTO KBItem VALUES ('1', 'A', NULL, 2), ('2', 'B', NULL, 1), ('3', 'A2', '1', 2), ('4', 'A1', '1', 1);");
			using (Form form = Stand.Open(null, null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				Assert.Equal("知识管理", form.Text);
				Assert.Equal("B;A(A1;A2)", Stand.Outline(tree.Nodes));
				Assert.Equal("M", Stand.Get<string>(form, "mode"));
			}
		}

		[Fact]
		public void ModeVShowsTheGivenTopicReadOnly()
		{
			Stand.Reset("INSERT INTO KBItem VALUES ('1', 'A', NULL, 1), ('2', 'A1', '1', 1), ('3', 'A11', '2', 1);"
				+ "INSERT INTO KBItemContent (KBItemID, ItemContent) VALUES ('3', '{\\rtf1 deep}');");
			// Mode V with key 3 selects the deepest topic and expands its ancestors; it also hides
			// both toolbars, the context menu and dropping.
			using (Form form = Stand.Open("V", "3"))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				RichTextBox body = Stand.Get<RichTextBox>(form, "RTBViewer");
				Infragistics.Win.UltraWinToolbars.UltraToolbarsManager manager = Stand.Get<Infragistics.Win.UltraWinToolbars.UltraToolbarsManager>(form, "UTM");
				Assert.True(tree.GetNodeByKey("3").Selected);
				Assert.True(tree.GetNodeByKey("1").Expanded && tree.GetNodeByKey("2").Expanded);
				Assert.Equal("deep", body.Text.Trim());
				Assert.True(body.ReadOnly);
				Assert.False(manager.Toolbars[0].Visible || manager.Toolbars[1].Visible);
				Assert.Null(tree.ContextMenu);
				Assert.False(tree.AllowDrop);
			}
			// An unknown key opens with nothing selected and with no message box, as Open
			// requires.
			using (Form form = Stand.Open("V", "9"))
				Assert.Empty(Stand.Get<UltraTree>(form, "UTItem").SelectedNodes);
		}
	}
}
