// The start: the host program's part, and no more. It loads the plug-in through IPlugin, hands it its
// settings and the trader's logon, and places the module inside its own window.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using PluginInterface;

namespace Example
{
	/// <summary>
	/// 示例宿主
	/// </summary>
	public class Host : IPluginHost
	{
		/// <summary>
		/// The plug-in reads these through IPluginHost; the public setters let this host and the
		/// tests fill or replace them.
		/// </summary>
		public Hashtable HtConfigInfo { get; set; }
		public ConfigurationInfo ConfigurationInfo { get; set; }
		public SysLogonInfo SysLogonInfo { get; set; }
		public object MyEncryptHelper { get; set; }
		public ResourceManager ISSUE_ResourceManager { get; set; }
		public IPlugin Plugin;

		/// <summary>
		/// 从目录 dir 加载插件及其配置
		/// </summary>
		public Host(string dir, string traderId, string password)
		{
			// Loads GoldOutPlugin.dll from dir and creates the type by its full name; a missing
			// file makes LoadFrom throw, and a missing type makes GetType return null, so
			// CreateInstance throws. Host is assigned before any other plug-in member is read.
			Plugin = (IPlugin)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(dir, "GoldOutPlugin.dll")).GetType("GoldOutPlugin.GoldOutPlugin"));
			Plugin.Host = this;
			ConfigurationInfo = new ConfigurationInfo(LoadSections(Path.Combine(dir, "Host.xml")));
			PluginConfigInfo configInfo = new PluginConfigInfo();
			configInfo.XmlPath = dir;
			// The file name comes from the plug-in itself; when that file is absent, XmlDoc stays
			// null while XmlPath is still set.
			string configFile = Path.Combine(dir, Plugin.ConfigFileName);
			if (File.Exists(configFile))
			{
				configInfo.XmlDoc = new XmlDocument();
				configInfo.XmlDoc.Load(configFile);
			}
			HtConfigInfo = new Hashtable();
			// Keyed by Plugin.Name; a test replaces this entry with an empty PluginConfigInfo to
			// run the plug-in without its XML.
			HtConfigInfo[Plugin.Name] = configInfo;
			Plugin.HashConfigSettings = LoadSections(Path.Combine(dir, Plugin.SettingConfigName));
			SysLogonInfo = new SysLogonInfo();
			SysLogonInfo.TraderID = traderId;
			SysLogonInfo.Password = password;
			SysLogonInfo.RegisterWord = string.Empty;
			SysLogonInfo.VersionInfo = typeof(Host).Assembly.GetName().Version.ToString();
			ISSUE_ResourceManager = new ResourceManager(typeof(Host));
		}

		/// <summary>
		/// 读取分节的 XML 文件：节名 -> (键 -> 文本)
		/// </summary>
		private static Hashtable LoadSections(string file)
		{
			// A missing file gives an empty table, not an error. Each child of the root becomes a
			// section and each grandchild a key with trimmed text; a repeated name overwrites the
			// earlier one. Example: <Root><Systems><CurServer> 0 </CurServer></Systems></Root>
			// gives sections["Systems"]["CurServer"] == "0".
			Hashtable sections = new Hashtable();
			if (File.Exists(file))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				foreach (XmlNode section in doc.DocumentElement.ChildNodes)
				{
					Hashtable values = new Hashtable();
					foreach (XmlNode value in section.ChildNodes)
					{
						values[value.Name] = value.InnerText.Trim();
					}
					sections[section.Name] = values;
				}
			}
			return sections;
		}

		/// <summary>
		/// 用法：Example.exe 交易员代码 密码 [新密码]
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("用法：Example.exe 交易员代码 密码 [新密码]");
				return;
			}
			IPlugin plugin = new Host(AppDomain.CurrentDomain.BaseDirectory, args[0], args[1]).Plugin;
			string info = string.Empty;
			plugin.Initialize();
			Console.WriteLine(plugin.Name + " " + plugin.Text + " " + plugin.Description + " " + plugin.Version + " IsEnable=" + plugin.IsEnable + " " + plugin.CommunicationUrl);
			bool result = plugin.Logon(ref info);
			Console.WriteLine("Logon: " + result + " " + info);
			// After a failed logon, a null form or a closed window, the plug-in is disposed.
			if (!result)
			{
				plugin.Dispose();
				return;
			}
			if (args.Length > 2)
			{
				// chgPWD takes the new password before the old one, so args[2] comes before
				// args[1]; a failure is only printed, and the form is still requested.
				result = plugin.chgPWD(null, args[2], args[1], ref info);
				Console.WriteLine("chgPWD: " + result + " " + info);
			}
			Form form = plugin.GetForm(true, ref info);
			Console.WriteLine("GetForm: " + (form != null) + " " + info);
			if (form != null)
			{
				// The form is added as a child control, which WinForms allows only when it is not
				// top-level; the window's client area takes the form's size.
				Form window = new Form();
				window.Text = plugin.Text;
				window.ClientSize = form.Size;
				window.Controls.Add(form);
				form.Show();
				window.FormClosed += delegate { plugin.Dispose(); };
				Application.Run(window);
			}
			else
			{
				plugin.Dispose();
			}
		}
	}
}
