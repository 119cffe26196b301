/*
 * Starts the application by hooking two global exception handlers and then running MainForm on an
 * STA thread. Both handlers pass the exception to ShowErrorMessage, which shows a message box with
 * its message, type name and stack trace.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Text;

namespace Choromaker
{
	/// <summary>
	/// Program
	/// </summary>
	static class Program
	{
		/// <summary>
		/// メイン処理
		/// </summary>
		[STAThread]
		static void Main()
		{
			//スレッドエラー
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			// This catches exceptions on non-UI threads, which Application.ThreadException does
			// not cover.
			Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

			//フォーム呼び出し
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
		
		#region ErrorMessage
		
		public static void Application_ThreadException(Object sender, ThreadExceptionEventArgs e) {
		    ShowErrorMessage(e.Exception, "Application_ThreadExceptionによる例外通知です。");
		}

		public static void Application_UnhandledException(Object sender, UnhandledExceptionEventArgs e) {
		    // ExceptionObject need not be an Exception, and when it is not, nothing is shown.
		    Exception ex = (e.ExceptionObject as Exception);
		    if (ex != null) {
		        ShowErrorMessage(ex, "Application_UnhandledExceptionによる例外通知です。");
		    }
		}

		/// <summary>
		/// The box reads: the caller's source line, a request to report the error, then the
		/// message, full type name and stack trace, each under its own heading.
		/// </summary>
		public static void ShowErrorMessage(Exception ex, string extraMessage) {
		    StringBuilder message = new StringBuilder();
		    message.Append(extraMessage);
		    message.Append(" \n――――――――\n\nエラーが発生しました。開発元にお知らせください\n\n【エラー内容】\n");
		    message.Append(ex.Message);
		    message.Append("\n\n【エラー名】\n");
		    message.Append(ex.GetType().FullName);
		    message.Append("\n\n【スタックトレース】\n");
		    message.Append(ex.StackTrace);
		    System.Windows.Forms.MessageBox.Show(message.ToString());
		}
		
		#endregion
	}
}
