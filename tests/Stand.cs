using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DormeVan.WinKB;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WinKB.Tests
{
	/// <summary>
	/// The web-service stand-in the tests run against, on the port of the tests' app config, with
	/// a database of their own; and ways to reach the form's parts as the program joins them.
	/// </summary>
	static class Stand
	{
		public static readonly string Database = Path.Combine(Path.GetTempPath(), "winkb-tests-" + Guid.NewGuid().ToString("N") + ".db");

		static Stand()
		{
			// Mono's web-services classes put System.Web's config system in place, which reads the
			// config of the process's program, the test host; the tests' app config is put back.
			FieldInfo system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
			System.Configuration.ConfigurationManager.AppSettings.Get(0);
			object client = system.GetValue(null);
			System.Web.Services.Configuration.WebServicesSection.Current.GetType();
			system.SetValue(null, client);
			new KBService.Server(Database).Start(8732);
		}

		public static object Scalar(string sql)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + Database))
			{
				connection.Open();
				return new SqliteCommand(sql, connection).ExecuteScalar();
			}
		}

		/// <summary>
		/// Empties the tables, then runs the seed SQL.
		/// </summary>
		public static void Reset(string seed)
		{
			Scalar("DELETE FROM KBItem; DELETE FROM KBItemContent; DELETE FROM KBControl; DELETE FROM SysParm; DELETE FROM ExceptionReport; " + seed);
		}

		public static frmKBViewer Open(string mode, string parm2)
		{
			frmKBViewer form = new frmKBViewer();
			form.parm1 = mode;
			form.parm2 = parm2;
			Xunit.Assert.Empty(Boxes(form.Show));
			return form;
		}

		/// <summary>
		/// The tree as text: siblings joined by ";", children in brackets, as "B;A(A1;A2)".
		/// </summary>
		public static string Outline(Infragistics.Win.UltraWinTree.TreeNodesCollection nodes)
		{
			List<string> parts = new List<string>();
			foreach (Infragistics.Win.UltraWinTree.UltraTreeNode node in nodes)
				parts.Add(node.Text + (node.Nodes.GetEnumerator().MoveNext() ? "(" + Outline(node.Nodes) + ")" : ""));
			return String.Join(";", parts);
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		public static object Call(object target, string method, params object[] arguments)
		{
			try
			{
				return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
			}
			catch (TargetInvocationException ep)
			{
				throw ep.InnerException;
			}
		}

		/// <summary>
		/// Runs the action and closes each message box it shows, giving "caption: text" of each.
		/// </summary>
		public static List<string> Boxes(Action action)
		{
			List<string> shown = new List<string>();
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form form in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
					if (form.GetType().Name == "MessageBoxForm")
					{
						shown.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
						form.Close();
					}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Dispose();
			}
			return shown;
		}
	}
}
