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
			Stand.Reset("INSERT INTO KBItem VALUES ('1', 'A', NULL, 2), ('2', 'B', NULL, 1), ('3', 'A2', '1', 2), ('4', 'A1', '1', 1);");
			using (Form form = Stand.Open(null, null))
			{
				UltraTree tree = Stand.Get<UltraTree>(form, "UTItem");
				Assert.Equal("知识管理", form.Text);
				Assert.Equal("B;A(A1;A2)", Stand.Outline(tree.Nodes));
			}
		}
	}
}
