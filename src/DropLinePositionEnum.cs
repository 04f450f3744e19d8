/*
 * Combinable bit flags for drop positions on, above or below a node.
 */
using System;

namespace DormeVan.WinKB
{
	[Flags()]
	public enum DropLinePositionEnum
	{
		None		= 0,
		OnNode		= 1,
		AboveNode	= 2,
		BelowNode	= 4,
		All			= (OnNode | AboveNode | BelowNode),
	}
}
