// Stand-in for the host program's plug-in contract (PluginInterface): the host itself is not rebuilt,
// so this holds only what GoldOutPlugin and the example host use.
using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using ToolsLibrary.XmlUtil;

namespace PluginInterface
{
	/// <summary>
	/// 插件接口：宿主调用的成员
	/// </summary>
	public interface IPlugin
	{
		IPluginHost Host { get; set; }
		string Name { get; }
		string Text { get; }
		string Description { get; }
		string Version { get; }
		bool IsEnable { get; }
		string ConfigFileName { get; set; }
		string SettingConfigName { get; set; }
		Hashtable HashConfigSettings { get; set; }
		string CommunicationUrl { get; }
		void Initialize();
		bool Logon(ref string info);
		bool chgPWD(ChgPWD chgpwd, string newPWD, string oldPWD, ref string info);
		Form GetForm(bool isLoad, ref string info);
		void Dispose();
	}

	/// <summary>
	/// 插件拥有者
	/// </summary>
	public interface IPluginHost
	{
		Hashtable HtConfigInfo { get; }
		ConfigurationInfo ConfigurationInfo { get; }
		SysLogonInfo SysLogonInfo { get; }
		object MyEncryptHelper { get; }
		ResourceManager ISSUE_ResourceManager { get; }
	}

	/// <summary>
	/// 宿主配置：按节名取节
	/// </summary>
	public class ConfigurationInfo
	{
		private Hashtable mySections;

		public ConfigurationInfo(Hashtable sections)
		{
			mySections = sections;
		}

		public Hashtable getSection(string name)
		{
			return XmlParse.getSection(mySections, name);
		}
	}

	/// <summary>
	/// 登录信息
	/// </summary>
	public class SysLogonInfo
	{
		public string TraderID;
		public string Password;
		public string RegisterWord;
		public string VersionInfo;
		public string LastTime;
		public string LastIP;
		public bool ChgPWD;
	}

	/// <summary>
	/// 插件配置：XML 文档及其所在目录
	/// </summary>
	public class PluginConfigInfo
	{
		public XmlDocument XmlDoc;
		public string XmlPath;
	}

	/// <summary>
	/// 显示类型：取值属于宿主，插件只转换配置中的整数
	/// </summary>
	public enum DisplayTypes
	{
	}

	public class PluginCommunicateInfo
	{
	}

	public class ChgPWD
	{
	}

	/// <summary>
	/// 用于量取屏幕大小的空窗体
	/// </summary>
	public class Form1 : Form
	{
	}

	public delegate void EventAgencyLogOut();
	public delegate void EventLockTree();
	public delegate void EventLogOut();
	public delegate void EventPlayMessage();
	public delegate void EventInitData();
	public delegate void EventReLoad();
}
