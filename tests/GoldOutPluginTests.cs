using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Example;
using GoldOutApp.Lib;
using PluginInterface;
using Xunit;

// The plug-in writes static Global state and every test talks to the one trade server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GoldOutPluginTests
{
	private static readonly string myDir = AppDomain.CurrentDomain.BaseDirectory;
	private string myInfo = string.Empty;

	static GoldOutPluginTests()
	{
		// This Start call only yields the URL; its port is where the server listens, so the
		// plug-in posts to it.
		TradeServer.Program.Start(new Uri(Start("1001", "111111").Plugin.CommunicationUrl).Port.ToString());
	}

	private static Host Start(string traderId, string password, string curServer = "0")
	{
		Host host = new Host(myDir, traderId, password);
		// getSection returns the table held by the host's config, so this write is visible to
		// Initialize; Host.xml needs a Systems section, or this line throws
		// NullReferenceException.
		host.ConfigurationInfo.getSection("Systems")["CurServer"] = curServer;
		host.Plugin.Initialize();
		return host;
	}

	[Fact]
	public void HostReadsWhatThePluginIs()
	{
		IPlugin plugin = Start("1001", "111111").Plugin;
		Assert.Equal("出金", plugin.Text);
		Assert.True(plugin.IsEnable);
		Assert.Equal("1.0.0.0[1.1.0.0]", plugin.Version);
	}

	[Fact]
	public void InitializePicksTheServerListByCurServerAndIndex()
	{
		string[] servers = { "http://127.0.0.1:18600/TradeServer", "http://localhost:18600/TradeServer" };
		Assert.Equal(servers[0], Start("1001", "111111", "0").Plugin.CommunicationUrl);
		Assert.Equal(servers[1], Start("1001", "111111", "1").Plugin.CommunicationUrl);
		// CurServer 2 may give either URL; twenty tries check that only the listed ones come back.
		for (int i = 0; i < 20; i++)
		{
			Assert.Contains(Start("1001", "111111", "2").Plugin.CommunicationUrl, servers);
		}
	}

	[Fact]
	public void WithoutPluginXmlThePluginIsDisabledAndLogonRefused()
	{
		Host host = new Host(myDir, "1001", "111111");
		// An empty PluginConfigInfo has a null XmlDoc and XmlPath, as if the plug-in's XML were
		// absent.
		host.HtConfigInfo[host.Plugin.Name] = new PluginConfigInfo();
		host.Plugin.Initialize();
		Assert.False(host.Plugin.IsEnable);
		Assert.False(host.Plugin.Logon(ref myInfo));
		Assert.Equal("没有初始化通讯对象，登陆失败！", myInfo);
	}

	[Fact]
	public void LogonFillsSysLogonInfoFromTheServer()
	{
		Host host = Start("1002", "222222");
		Assert.True(host.Plugin.Logon(ref myInfo));
		// The second logon reports the time and IP that the server stored during the first; the
		// first reply still had them empty.
		Assert.True(host.Plugin.Logon(ref myInfo));
		Assert.True(DateTime.Now - DateTime.Parse(host.SysLogonInfo.LastTime) < TimeSpan.FromMinutes(1));
		Assert.Equal("127.0.0.1", host.SysLogonInfo.LastIP);
		Assert.True(host.SysLogonInfo.ChgPWD);
		Assert.Equal("1002", host.SysLogonInfo.TraderID);

		// Only the host's copy changes, so 1002 keeps 222222 on the server while this logon is
		// expected to fail.
		host.SysLogonInfo.Password = "111111";
		Assert.False(host.Plugin.Logon(ref myInfo));
		Assert.Equal("登陆失败！密码错误", myInfo);
	}

	[Fact]
	public void ChgPWDChangesThePasswordOnlyForTheRightOldOne()
	{
		Host host = Start("1003", "333333");
		Assert.False(host.Plugin.chgPWD(null, "444444", "000000", ref myInfo));
		Assert.Equal("密码修改信息：失败！原因：原密码错误", myInfo);
		// The new password persists on the server for the rest of the run, and ChgPWD is false on
		// later logons.
		Assert.True(host.Plugin.chgPWD(null, "444444", "333333", ref myInfo));
		Assert.Equal("密码修改信息：成功！", myInfo);

		host.SysLogonInfo.Password = "444444";
		Assert.True(host.Plugin.Logon(ref myInfo));
		Assert.False(host.SysLogonInfo.ChgPWD);
	}

	[Fact]
	public void GetFormBuildsTheModuleOnceForAPermittedTrader()
	{
		Host host = Start("1001", "111111");
		host.Plugin.Logon(ref myInfo);
		Form form = host.Plugin.GetForm(true, ref myInfo);
		Assert.IsType<GoldOutApp.GoldOutForm>(form);
		Assert.False(form.TopLevel);
		Assert.Equal("1001", Global.UserID);
		Assert.Same(form, host.Plugin.GetForm(true, ref myInfo));
		host.Plugin.Dispose();
	}

	[Fact]
	public void GetFormRefusesWithoutTradeSectionOrPermission()
	{
		Host host = Start("1001", "111111");
		host.Plugin.HashConfigSettings = new Hashtable();
		Assert.Null(host.Plugin.GetForm(true, ref myInfo));
		Assert.Equal("交易系统没有发现配置信息！", myInfo);

		host = Start("1002", "222222");
		host.Plugin.Logon(ref myInfo);
		Assert.Null(host.Plugin.GetForm(true, ref myInfo));
		Assert.StartsWith("您没有登录交易模块的权限", myInfo);
	}

	[Fact]
	public void DisposeClosesTheFormAndLogsOffAndLogsAFailedLogoff()
	{
		// Deleted first so that the log holds only this test's lines.
		File.Delete(Path.Combine(myDir, "Log.txt"));
		Host first = Start("1001", "111111");
		Host second = Start("1001", "111111");
		first.Plugin.Logon(ref myInfo);
		second.Plugin.Logon(ref myInfo);
		Form form = first.Plugin.GetForm(true, ref myInfo);
		// The server keeps one online flag per trader, so this logoff ends the second host's
		// session too; its GetForm then fails, and its own logoff gets a not-logged-on reply,
		// which is written to the log.
		first.Plugin.Dispose();
		Assert.True(form.IsDisposed);
		Assert.Null(second.Plugin.GetForm(true, ref myInfo));

		second.Plugin.Dispose();
		Assert.Contains("注销用户时发生错误", File.ReadAllText(Path.Combine(myDir, "Log.txt")));
	}
}
