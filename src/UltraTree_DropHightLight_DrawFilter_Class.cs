namespace DormeVan.WinKB
{
	using System.Drawing;
	using Infragistics.Win.UltraWinTree;

	/// <summary>
	/// Holds the drop place of a drag over the topic tree, the node and where on it, and draws it
	/// when the tree paints that node: a line above or below it, or a frame around it.
	/// </summary>
	public class UltraTree_DropHightLight_DrawFilter_Class : ITreeNodeDrawFilter
	{
		public UltraTreeNode DropHightLightNode { get; private set; }
		public DropLinePositionEnum DropLinePosition { get; private set; }

		/// <summary>
		/// The top third of the node means above it, the bottom third below it, the rest onto it.
		/// </summary>
		public void SetDropHighlightNode(UltraTreeNode node, Point point)
		{
			Rectangle bounds = node.Bounds;
			DropLinePositionEnum position = DropLinePositionEnum.OnNode;
			if (point.Y < bounds.Top + bounds.Height / 3)
				position = DropLinePositionEnum.AboveNode;
			else if (point.Y >= bounds.Bottom - bounds.Height / 3)
				position = DropLinePositionEnum.BelowNode;
			if (node == DropHightLightNode && position == DropLinePosition)
				return;
			ClearDropHighlight();
			DropHightLightNode = node;
			DropLinePosition = position;
			Repaint();
		}

		public void ClearDropHighlight()
		{
			Repaint();
			DropHightLightNode = null;
			DropLinePosition = DropLinePositionEnum.None;
		}

		private void Repaint()
		{
			if (DropHightLightNode != null && DropHightLightNode.TreeView != null)
				DropHightLightNode.TreeView.Invalidate();
		}

		public void DrawNode(UltraTreeNode node, Graphics graphics, Rectangle bounds)
		{
			if (node != DropHightLightNode)
				return;
			int right = node.TreeView.ClientSize.Width - 1;
			switch (DropLinePosition)
			{
				case DropLinePositionEnum.AboveNode:
					graphics.FillRectangle(Brushes.Black, bounds.Left, bounds.Top, right - bounds.Left, 2);
					break;
				case DropLinePositionEnum.BelowNode:
					graphics.FillRectangle(Brushes.Black, bounds.Left, bounds.Bottom - 2, right - bounds.Left, 2);
					break;
				case DropLinePositionEnum.OnNode:
					graphics.DrawRectangle(Pens.Black, bounds.Left, bounds.Top, bounds.Width - 1, bounds.Height - 1);
					break;
			}
		}
	}
}
