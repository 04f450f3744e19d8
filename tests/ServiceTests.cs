/*
 * Tests WSLayer's calls to the service: which address it uses, the box and log entry for each kind
 * of fault, and the report written when the form fails to load. Failed calls return null or false
 * after their box.
 */
using System;
using System.Data;
using System.IO;
using DormeVan.WinKB;
using Xunit;

namespace WinKB.Tests
{
	/// <summary>
	/// Web-service failures, the service address and load failure reports.
	/// </summary>
	public class ServiceTests
	{
		[Fact]
		public void TheSystemParameterCMSUriComesBeforeTheAppConfig()
		{
			// A SysParm CMSUri with no service behind it yields the network box, so this parameter
			// takes precedence; once it is emptied, the app config address is used again.
			Stand.Reset("INSERT INTO KBItem VALUES ('1', 'A', NULL, 1); INSERT INTO SysParm VALUES ('CMSUri', 'http://127.0.0.1:9/Service.asmx');");
			DataSet data = new DataSet();
			Assert.Equal(new[] { "网络错误: 远程服务器没有响应，请稍后再试！" }, Stand.Boxes(() => data = WSLayer.GetKBItemByKBItemID("1")));
			Assert.Null(data);

			Stand.Scalar("UPDATE SysParm SET SysParmValue = ''");
			Assert.Equal("A", WSLayer.GetKBItemByKBItemID("1").Tables["KBItem"].Rows[0]["ItemName"]);
		}

		[Fact]
		public void FaultsShowTheBoxOfTheirActorAndAreLogged()
		{
			Stand.Reset("INSERT INTO KBItem VALUES ('1', 'A', NULL, 1);");
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserLog.txt");
			File.Delete(log);
			DataSet data = new DataSet();
			// A condition naming an unknown column gives the system box, and its text goes to
			// UserLog.txt.
			Assert.Equal(new[] { "系统错误: 系统发生错误，请通知系统管理员！" }, Stand.Boxes(() => data = WSLayer.GetKBItemByCondition(" WHERE Nothing = 1")));
			Assert.Null(data);
			Assert.Contains("Nothing", File.ReadAllText(log));

			DataSet items = WSLayer.GetKBItemByCondition("");
			// Emptying the database removes the row being edited, so the save reports a
			// concurrency fault.
			Stand.Reset("");
			items.Tables["KBItem"].Rows[0]["ItemName"] = "B";
			bool saved = true;
			Assert.Equal(new[] { "并发错误: 系统并发错误！" }, Stand.Boxes(() => saved = WSLayer.SaveKBItem(items)));
			Assert.False(saved);
			Assert.Contains("KBItem row 1 is gone", File.ReadAllText(log));
		}

		[Fact]
		public void ALoadFailureIsReportedWithTheOperatorAndRethrown()
		{
			Stand.Reset("ALTER TABLE KBItem RENAME TO Away;");
			try
			{
				frmKBViewer form = new frmKBViewer();
				// With KBItem renamed the load fails; the report names the operator, and the
				// exception still reaches the caller.
				Stand.Boxes(() => Assert.Throws<NullReferenceException>(() => Stand.Call(form, "SetDefaultValue")));
				Assert.Contains("Operator:" + DormeVan.WinMain.frmMain.operatorID, (string)Stand.Scalar("SELECT Report FROM ExceptionReport"));
			}
			finally
			{
				Stand.Scalar("ALTER TABLE Away RENAME TO KBItem");
			}
		}
	}
}
