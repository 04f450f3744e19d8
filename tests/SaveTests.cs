using System.Data;
using System.Linq;
using System.Windows.Forms;
using DormeVan.WinKB;
using Infragistics.Win.UltraWinTree;
using Xunit;

namespace WinKB.Tests
{
	/// <summary>
	/// Saving the topics and binding a topic to a control.
	/// </summary>
	public class SaveTests
	{
		/// <summary>
		/// Topics A, B and C sit at the root and B1 sits under B, with the fourth value ordering
		/// siblings; only C (key 3) has a stored body, so deleting C must remove a KBItemContent
		/// row.
		/// </summary>
		const string Seed = "INSERT INTO KBItem VALUES ('1', 'A', NULL, 1), ('2', 'B', NULL, 2), ('3', 'C', NULL, 3), ('4', 'B1', '2', 1);"
			+ "INSERT INTO KBItemContent (KBItemID, ItemContent) VALUES ('3', '{\\rtf1 gamma}');";

		static string Save(Form form)
		{
			// Runs the toolbar click handler with the BTSave tool and joins each box's "caption:
			// text" with spaces, so an error box followed by a failure notice compares as one
			// string.
			return string.Join(" ", Stand.Boxes(() => Stand.Call(form, "UTM_ToolClick", null,
				new Infragistics.Win.UltraWinToolbars.ToolClickEventArgs(Stand.Get<Infragistics.Win.UltraWinToolbars.UltraToolbarsManager>(form, "UTM").Tools["BTSave"]))));
		}

		static string Body(Form form, string key)
		{
			// Selecting the node makes the form show that topic's body in RTBViewer.
			Stand.Get<UltraTree>(form, "UTItem").GetNodeByKey(key).Selected = true;
			return Stand.Get<RichTextBox>(form, "RTBViewer").Text.Trim();
		}

		[Fact]
		public void SavedTopicsAndBodiesComeBackOnTheNextStart()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				tree.GetNodeByKey("4").Text = "B1x";
				tree.GetNodeByKey("3").Selected = true;
				// C has a stored body, and the final query checks that its content row is gone.
				Stand.Call(form, "MIDeleteItem_Click", null, null);
				tree.GetNodeByKey("1").Reposition(tree.GetNodeByKey("4"), NodePosition.Next);
				tree.GetNodeByKey("4").Selected = true;
				// The new topic goes after the active B1's other siblings, here after A; its label
				// starts in edit mode, which EndEdit(true) leaves before the name is set.
				Stand.Call(form, "MINewItem_Click", null, null);
				tree.ActiveNode.EndEdit(true);
				tree.ActiveNode.Text = "D";
				Stand.Get<RichTextBox>(form, "RTBViewer").Text = "delta";
				// Switching to B keeps D's pending body, so both bodies go out in the same save.
				Body(form, "2");
				Stand.Get<RichTextBox>(form, "RTBViewer").Text = "beta";
				Assert.Equal("提示: 保存成功!", Save(form));

				// A second save after more edits checks that rows written by the first save can be
				// changed again.
				Stand.Get<RichTextBox>(form, "RTBViewer").Text = "beta2";
				tree.GetNodeByKey("4").Text = "B1y";
				Assert.Equal("提示: 保存成功!", Save(form));
			}
			using (frmKBViewer form = Stand.Open("M", null))
			{
				Assert.Equal("B(B1y;A;D)", Stand.Outline(Stand.Get<UltraTree>(form, "UTItem").Nodes));
				Assert.Equal("beta2", Body(form, "2"));
				// D's key is made by the form, so the test finds D as B's last child.
				Assert.Equal("delta", Body(form, Stand.Get<UltraTree>(form, "UTItem").GetNodeByKey("2").Nodes.Cast<UltraTreeNode>().Last().Key));
			}
			Assert.Equal(0L, Stand.Scalar("SELECT COUNT(*) FROM KBItemContent WHERE KBItemID = '3'"));
		}

		[Fact]
		public void ModeBBindsTheActiveTopicToTheControl()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("B", "Ctl1"))
			{
				// In mode B the first save leaves the mode at B; after topic 2 is selected, the
				// save writes the Ctl1 binding and clears the mode.
				Assert.Equal("提示: 保存成功!", Save(form));
				Assert.Equal("B", Stand.Get<string>(form, "mode"));
				Stand.Get<UltraTree>(form, "UTItem").GetNodeByKey("2").Selected = true;
				Assert.Equal("提示: 保存成功!", Save(form));
				Assert.Equal("2", Stand.Scalar("SELECT KBItemID FROM KBControl WHERE ControlName = 'Ctl1'"));
				Assert.Equal("", Stand.Get<string>(form, "mode"));
			}
			// Binding Ctl1 again replaces its row, so the whole table then holds only topic 3.
			using (frmKBViewer form = Stand.Open("B", "Ctl1"))
			{
				Stand.Get<UltraTree>(form, "UTItem").GetNodeByKey("3").Selected = true;
				Save(form);
				Assert.Equal("3", Stand.Scalar("SELECT group_concat(KBItemID) FROM KBControl"));
			}
		}

		[Fact]
		public void FailedSaveKeepsThePendingChangesForARetry()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				Body(form, "3");
				Stand.Get<RichTextBox>(form, "RTBViewer").Text = "gamma2";
				Stand.Get<UltraTree>(form, "UTItem").GetNodeByKey("1").Text = "A2";
				// Renaming the content table makes the service's save fail.
				Stand.Scalar("ALTER TABLE KBItemContent RENAME TO Away");
				Assert.Equal("系统错误: 系统发生错误，请通知系统管理员！ 提示: 保存失败!", Save(form));
				// The failed save leaves the changed row Modified, so the retry sends it again.
				Assert.Equal(DataRowState.Modified, Stand.Get<DataSet>(form, "dsKBItem").Tables["KBItem"].Select("KBItemID='1'")[0].RowState);

				Stand.Scalar("ALTER TABLE Away RENAME TO KBItemContent");
				Assert.Equal("提示: 保存成功!", Save(form));
			}
			Assert.Equal("A2", Stand.Scalar("SELECT ItemName FROM KBItem WHERE KBItemID = '1'"));
			// Contains is used because the stored body is RTF around the typed text.
			Assert.Contains("gamma2", (string)Stand.Scalar("SELECT ItemContent FROM KBItemContent WHERE KBItemID = '3'"));
		}
	}
}
