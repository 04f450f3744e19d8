/*
 * Tests the tree's context menu and drag-and-drop in mode M: new topics and sub-topics, deletion
 * that marks rows Deleted, and dropping the selected topics above, below or onto a target. Drag
 * builds the event at a point of the target node, and Drop sends it through the form's DragOver
 * and DragDrop handlers in that order.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DormeVan.WinKB;
using Infragistics.Win.UltraWinTree;
using Xunit;

namespace WinKB.Tests
{
	/// <summary>
	/// The context menu's edits and dragging topics.
	/// </summary>
	public class TreeTests
	{
		const string Seed = "INSERT INTO KBItem VALUES ('1', 'A', NULL, 1), ('2', 'B', NULL, 2), ('3', 'C', NULL, 3), ('4', 'B1', '2', 1);"
			+ "INSERT INTO KBItemContent (KBItemID, ItemContent) VALUES ('3', '{\\rtf1 gamma}');";

		[Fact]
		public void ContextMenuAddsAndDeletesTopics()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				tree.GetNodeByKey("1").Selected = true;
				Stand.Get<RichTextBox>(form, "RTBViewer").Text = "one";
				Stand.Call(form, "MINewItem_Click", null, null);
				UltraTreeNode sibling = tree.ActiveNode;
				// A new topic opens with an empty body, a fresh key and its label in edit mode.
				Assert.Equal("", Stand.Get<RichTextBox>(form, "RTBViewer").Text);
				Assert.NotEqual("1", sibling.Key);
				Assert.True(sibling.IsEditing);
				sibling.EndEdit(true);
				sibling.Text = "N";
				Stand.Call(form, "MINewSubItem_Click", null, null);
				// Two sub-topics of N, both still unnamed, show as "N(;)".
				Stand.Call(form, "MINewSubItem_Click", null, null);
				Assert.Equal("A;B(B1);C;N(;)", Stand.Outline(tree.Nodes));

				tree.GetNodeByKey("3").Selected = true;
				// Deleting C leaves A's unsaved body in place and marks C's topic and content rows
				// Deleted rather than removing them.
				Stand.Call(form, "MIDeleteItem_Click", null, null);
				Assert.Equal("A;B(B1);N(;)", Stand.Outline(tree.Nodes));
				tree.GetNodeByKey("1").Selected = true;
				Assert.Equal("one", Stand.Get<RichTextBox>(form, "RTBViewer").Text.Trim());
				Assert.Single(Stand.Get<DataSet>(form, "dsKBItem").Tables["KBItem"].Select("KBItemID='3'", "", DataViewRowState.Deleted));
				Assert.Single(Stand.Get<DataSet>(form, "dsKBItemContent").Tables["KBItemContent"].Select("KBItemID='3'", "", DataViewRowState.Deleted));
			}
			// An empty knowledge base, with no active topic, gets its first topics at the root.
			Stand.Reset("");
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				// Delete and rename do nothing here; the sub-topic call adds the unnamed first
				// root topic, and the new topic goes after it.
				Stand.Call(form, "MIDeleteItem_Click", null, null);
				Stand.Call(form, "MIRename_Click", null, null);
				Stand.Call(form, "MINewSubItem_Click", null, null);
				Stand.Call(form, "MINewItem_Click", null, null);
				tree.ActiveNode.EndEdit(true);
				tree.ActiveNode.Text = "N";
				Assert.Equal(";N", Stand.Outline(tree.Nodes));
			}
		}

		static DragEventArgs Drag(UltraTree tree, UltraTreeNode target, int dy)
		{
			// The point lies two pixels in from the node's left, at its vertical middle moved by
			// dy; DragEventArgs take screen coordinates and carry the selected nodes.
			Point point = tree.PointToScreen(new Point(target.Bounds.Left + 2, target.Bounds.Top + target.Bounds.Height / 2 + dy));
			return new DragEventArgs(new DataObject(tree.SelectedNodes), 0, point.X, point.Y, DragDropEffects.Move, DragDropEffects.None);
		}

		static void Drop(Form form, UltraTree tree, string target, int dy)
		{
			DragEventArgs e = Drag(tree, tree.GetNodeByKey(target), dy);
			// DragOver must accept the move before DragDrop is called.
			Stand.Call(form, "UTItem_DragOver", tree, e);
			Assert.Equal(DragDropEffects.Move, e.Effect);
			Stand.Call(form, "UTItem_DragDrop", tree, e);
		}

		[Fact]
		public void DroppingMovesTheSelectedTopicsAboveBelowOrOntoTheTarget()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				tree.ExpandAll();
				tree.GetNodeByKey("3").Selected = true;
				// A and C are dragged together, in that order.
				tree.SelectedNodes.Insert(0, tree.GetNodeByKey("1"));
				// Six pixels below B1's middle puts the dragged topics after B1, and six above
				// puts them before it.
				Drop(form, tree, "4", 6);
				Assert.Equal("B(B1;A;C)", Stand.Outline(tree.Nodes));
				Drop(form, tree, "4", -6);
				Assert.Equal("B(A;C;B1)", Stand.Outline(tree.Nodes));
				tree.GetNodeByKey("1").Selected = true;
				// At the middle of C, A drops onto C as its child.
				Drop(form, tree, "3", 0);
				Assert.Equal("B(C(A);B1)", Stand.Outline(tree.Nodes));
				// The drop highlight is cleared after the drop.
				Assert.Null(Stand.Get<UltraTree_DropHightLight_DrawFilter_Class>(form, "UltraTree_DropHightLight_DrawFilter").DropHightLightNode);
			}
		}

		[Fact]
		public void DropIntoTheDraggedTopicsOwnSubtreeIsRefused()
		{
			Stand.Reset(Seed);
			using (frmKBViewer form = Stand.Open("M", null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				tree.ExpandAll();
				tree.GetNodeByKey("2").Selected = true;
				DragEventArgs e = Drag(tree, tree.GetNodeByKey("4"), 0);
				Stand.Call(form, "UTItem_DragOver", tree, e);
				// Dragging B over its own child B1 is refused, and nothing is highlighted.
				Assert.Equal(DragDropEffects.None, e.Effect);
				Assert.Null(Stand.Get<UltraTree_DropHightLight_DrawFilter_Class>(form, "UltraTree_DropHightLight_DrawFilter").DropHightLightNode);
			}
		}
	}
}
