/*
 * Static state shared by the module: GoldOutForm's constructor reads the screen fields for its
 * size and stores itself in InterFace.myMainForm, through which TopLevel reads and writes.
 */
using System.Collections;
using System.Resources;
using HttpTrade.Zenvovel.ISSUE.Lib;

namespace GoldOutApp.Lib
{
	/// <summary>
	/// 出金模块的全局信息，由插件在建立主窗体前填写
	/// </summary>
	public static class Global
	{
		public static Hashtable HTConfig;
		public static ResourceManager M_ResourceManager;
		public static string UserID;
		public static string Password;
		public static string RegisterWord;
		public static TradeLibrary TradeLibrary;
		public static string ConfigPath;
		public static bool IsWriteLog;
		public static int screenWidth;
		public static int screenHight;
	}

	/// <summary>
	/// 模块对外接口
	/// </summary>
	public static class InterFace
	{
		/// <summary>
		/// Null until the first GoldOutForm is built, so TopLevel throws NullReferenceException
		/// before then; each later form replaces the earlier one.
		/// </summary>
		internal static GoldOutForm myMainForm;

		/// <summary>
		/// 模块版本
		/// </summary>
		public static string AssemblyVersion
		{
			get{ return typeof(InterFace).Assembly.GetName().Version.ToString(); }
		}

		/// <summary>
		/// 主窗体是否为顶层窗体
		/// </summary>
		public static bool TopLevel
		{
			get{ return myMainForm.TopLevel; }
			set{ myMainForm.TopLevel = value; }
		}
	}
}
