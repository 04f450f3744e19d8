// Stand-in for Infragistics' UltraWinTree (outside library, not served by any registry): a Windows
// Forms TreeView whose nodes have keys, with several selected nodes (Ctrl+click), node moves, and
// a draw filter called when a node is painted; only the members frmKBViewer calls.
namespace Infragistics.Win.UltraWinTree
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public enum NodePosition
	{
		Previous,
		Next,
	}

	/// <summary>
	/// Draws over a node after the tree has painted it.
	/// </summary>
	public interface ITreeNodeDrawFilter
	{
		void DrawNode(UltraTreeNode node, Graphics graphics, Rectangle bounds);
	}

	public delegate void AfterNodeSelectEventHandler(object sender, SelectEventArgs e);

	public class SelectEventArgs : EventArgs
	{
		public SelectEventArgs(SelectedNodesCollection newSelections)
		{
			NewSelections = newSelections;
		}

		public SelectedNodesCollection NewSelections { get; private set; }
	}

	public class SelectedNodesCollection : List<UltraTreeNode>
	{
		public SelectedNodesCollection Clone()
		{
			SelectedNodesCollection clone = new SelectedNodesCollection();
			clone.AddRange(this);
			return clone;
		}

		/// <summary>
		/// Orders the nodes as the tree shows them, top to bottom.
		/// </summary>
		public void SortByPosition()
		{
			Sort((a, b) => String.CompareOrdinal(Position(a), Position(b)));
		}

		private static string Position(TreeNode node)
		{
			string index = node.Index.ToString("D6");
			return node.Parent == null ? index : Position(node.Parent) + "." + index;
		}
	}

	public class TreeNodesCollection : IEnumerable
	{
		private readonly TreeNodeCollection nodes;

		internal TreeNodesCollection(TreeNodeCollection nodes)
		{
			this.nodes = nodes;
		}

		public void Add(UltraTreeNode node)
		{
			nodes.Add(node);
		}

		internal void Insert(int index, UltraTreeNode node)
		{
			nodes.Insert(index, node);
		}

		public void Clear()
		{
			nodes.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return nodes.GetEnumerator();
		}
	}

	public class UltraTreeNode : TreeNode
	{
		public string Key
		{
			get { return Name; }
			set { Name = value; }
		}

		public new UltraTreeNode Parent
		{
			get { return (UltraTreeNode)base.Parent; }
		}

		public new TreeNodesCollection Nodes
		{
			get { return new TreeNodesCollection(base.Nodes); }
		}

		private UltraTree Tree
		{
			get { return (UltraTree)TreeView; }
		}

		/// <summary>
		/// Selecting a node makes it the only selected and the active node.
		/// </summary>
		public bool Selected
		{
			get { return Tree != null && Tree.SelectedNodes.Contains(this); }
			set
			{
				if (value)
					Tree.SelectedNode = this;
				else if (Tree != null && Tree.SelectedNodes.Remove(this))
					Tree.Invalidate();
			}
		}

		public bool Expanded
		{
			get { return IsExpanded; }
			set
			{
				if (value)
					Expand();
				else
					Collapse();
			}
		}

		/// <summary>
		/// Lets the user type the node's text in place; only this starts an edit.
		/// </summary>
		public new void BeginEdit()
		{
			Tree.EditRequested = true;
			base.BeginEdit();
		}

		public new void Remove()
		{
			if (Tree != null)
				Tree.SelectedNodes.Remove(this);
			base.Remove();
		}

		/// <summary>
		/// Moves the node to the end of the given nodes.
		/// </summary>
		public void Reposition(TreeNodesCollection nodes)
		{
			Move(() => nodes.Add(this));
		}

		/// <summary>
		/// Moves the node just before or after the given node, among its siblings.
		/// </summary>
		public void Reposition(UltraTreeNode node, NodePosition position)
		{
			UltraTree tree = node.Tree;
			Move(() => (node.Parent == null ? tree.Nodes : node.Parent.Nodes).Insert(node.Index + (position == NodePosition.Next ? 1 : 0), this));
		}

		/// <summary>
		/// A moved node keeps the tree's selection as it was.
		/// </summary>
		private void Move(Action insert)
		{
			UltraTree tree = Tree;
			UltraTreeNode[] selected = tree.SelectedNodes.ToArray();
			base.Remove();
			insert();
			tree.SelectedNodes.Clear();
			tree.SelectedNodes.AddRange(selected);
		}
	}

	public class UltraTree : TreeView, ISupportInitialize
	{
		public UltraTree()
		{
			Nodes = new TreeNodesCollection(base.Nodes);
			SelectedNodes = new SelectedNodesCollection();
			DrawMode = TreeViewDrawMode.OwnerDrawText;
			LabelEdit = true;
		}

		public new TreeNodesCollection Nodes { get; private set; }
		public SelectedNodesCollection SelectedNodes { get; private set; }
		internal bool EditRequested;
		public ITreeNodeDrawFilter DrawFilter;

		public UltraTreeNode ActiveNode
		{
			get { return SelectedNode as UltraTreeNode; }
		}

		public Infragistics.Win.Appearance Appearance
		{
			set { BackColor = value.BackColor; }
		}

		public new event AfterNodeSelectEventHandler AfterSelect;

		/// <summary>
		/// Raised when the user starts to drag the selected nodes.
		/// </summary>
		public event EventHandler SelectionDragStart;

		public UltraTreeNode GetNodeByKey(string key)
		{
			TreeNode[] found = base.Nodes.Find(key, true);
			return found.Length > 0 ? (UltraTreeNode)found[0] : null;
		}

		public UltraTreeNode GetNodeFromPoint(Point point)
		{
			return GetNodeAt(point) as UltraTreeNode;
		}

		/// <summary>
		/// A Ctrl+click adds the node to the selection, or takes it out, and leaves the active node.
		/// </summary>
		protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
		{
			base.OnBeforeSelect(e);
			if (e.Action != TreeViewAction.ByMouse || (ModifierKeys & Keys.Control) == 0 || SelectedNode == null)
				return;
			e.Cancel = true;
			if (!SelectedNodes.Remove((UltraTreeNode)e.Node))
				SelectedNodes.Add((UltraTreeNode)e.Node);
			Invalidate();
			OnSelectionChanged();
		}

		protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
		{
			e.CancelEdit = !EditRequested;
			EditRequested = false;
			base.OnBeforeLabelEdit(e);
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			SelectedNodes.Clear();
			if (e.Node != null)
				SelectedNodes.Add((UltraTreeNode)e.Node);
			Invalidate();
			OnSelectionChanged();
		}

		private void OnSelectionChanged()
		{
			if (AfterSelect != null)
				AfterSelect(this, new SelectEventArgs(SelectedNodes.Clone()));
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			base.OnItemDrag(e);
			if (SelectionDragStart != null && SelectedNodes.Contains((UltraTreeNode)e.Item))
				SelectionDragStart(this, EventArgs.Empty);
		}

		protected override void OnDrawNode(DrawTreeNodeEventArgs e)
		{
			base.OnDrawNode(e);
			UltraTreeNode node = (UltraTreeNode)e.Node;
			bool selected = node.Selected;
			Rectangle bounds = e.Bounds;
			using (Brush back = new SolidBrush(selected ? SystemColors.Highlight : BackColor))
				e.Graphics.FillRectangle(back, bounds);
			TextRenderer.DrawText(e.Graphics, node.Text, Font, bounds, selected ? SystemColors.HighlightText : ForeColor,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
			if (DrawFilter != null)
				DrawFilter.DrawNode(node, e.Graphics, bounds);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
