/*
 * Implements the host plugin for a withdrawal module. The host sets Host, then calls Initialize.
 * Initialize reads this plugin's XML config from the host's config table, picks a server from the
 * list for the host's current network line, builds the communication URL and creates the
 * TradeLibrary that later calls go through. Logon, chgPWD, CheckUser and Logoff each stop early
 * when the host or TradeLibrary is missing, send a request carrying the host's TraderID, and
 * report the outcome through a ref info string. GetForm checks permission through CheckUser, then
 * GetCurrentForm fills shared Global state and builds the main form, reusing it until it is
 * disposed. Dispose closes the form, logs off if a Logon or CheckUser succeeded, and disposes
 * TradeLibrary.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;

using PluginInterface;
using ToolsLibrary.util;
using MELNOTOR.Log;

using HttpTrade.Zenvovel.ISSUE.Lib;
using TradeInterface.Zenvovel.ISSUE;
using TradeInterface.Zenvovel.ISSUE.DataVO;
using ToolsLibrary.XmlUtil;
using GoldOutApp.Lib;
using GoldOutApp;


namespace GoldOutPlugin
{
	public class GoldOutPlugin : PluginInterface.IPlugin
	{
		private readonly int  myPluginNO = 2;
		private readonly string myName = "MEBS_GoldOutPlugin";
		private string myConfigFileName = "MEBS_GoldOutPlugin.xml";
		private string mySettingConfigName = "ISSUE_Trade.xml";
		/// <summary>
		/// Section table set by the host through HashConfigSettings; GetForm and GetCurrentForm
		/// look up its "Trade" section with XmlParse.getSection.
		/// </summary>
		private Hashtable myHashConfigSettings = new Hashtable();
		private readonly string myDescription = "出金模块插件";
		private readonly string myAuthor = "示例作者";
		private string myText = string.Empty;
		private bool myIsEnable = true;
		private bool myIsNeedLoad = true;
		private string myIpAddress = string.Empty;
		private int myPort;
		private string myCommunicationUrl = string.Empty;
	    /// <summary>
	    /// Created in GetCurrentForm and also stored as myLoginedForm, which is the reference
	    /// GetForm hands back.
	    /// </summary>
	    private GoldOutApp.GoldOutForm mainForm;
		private DisplayTypes myDisplayType;
		/// <summary>
		/// Returned unchanged by GetForm when isLoad is false, with no permission check.
		/// </summary>
		private Form myPreLoginForm;
		private Form myLoginedForm;
        private IPluginHost myHost;
        private PluginConfigInfo pluginConfigInfo;
	    /// <summary>
	    /// Scheme prefix placed directly before the IP in the URL, so a value read from the Http
	    /// element must carry its own "://".
	    /// </summary>
	    private String strHttp = "http://";

		/// <summary>
		/// 插件描述
		/// </summary>
		public string Description
		{
			get{ return myDescription; }
		}

		/// <summary>
		/// 插件作者
		/// </summary>
		public string Author
		{
			get{ return myAuthor; }
		}


		/// <summary>
		/// 插件拥有者
		/// </summary>
		public IPluginHost Host
		{
			get{ return myHost; }
			set{ myHost = value; }
		}

		/// <summary>
		/// 插件编号
		/// </summary>
		public int PluginNO
		{
			get{ return myPluginNO; }
		}

		/// <summary>
		/// 插件名称
		/// </summary>
		public string Name
		{
			get{ return myName; }
		}

		/// <summary>
		/// 插件配置文件名
		/// </summary>
		public string ConfigFileName
		{
			get{ return myConfigFileName; }
			set{ myConfigFileName = value; }
		}

		/// <summary>
		/// 插件基本信息配置文件名
		/// </summary>
		public string SettingConfigName
		{
			get{ return mySettingConfigName; }
			set{ mySettingConfigName = value; }
		}

		/// <summary>
		/// 插件基本信息
		/// </summary>
		public Hashtable HashConfigSettings
		{
			get{ return myHashConfigSettings; }
			set{ myHashConfigSettings = value; }
		}

		/// <summary>
		/// 插件客户端版本
		/// </summary>
		public string Version
		{
			get
			{
				// Joins the executing assembly's version with InterFace.AssemblyVersion in
				// brackets, giving the form "a.b.c.d[...]".
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "[" + GoldOutApp.Lib.InterFace.AssemblyVersion + "]";
			}
		}

		/// <summary>
		/// 插件显示名称
		/// </summary>
		public string Text
		{
			get{ return myText; }
		}

		/// <summary>
		/// 是否启用
		/// </summary>
		public bool IsEnable
		{
			get{ return myIsEnable; }
		}

		/// <summary>
		/// 是否需要加载
		/// </summary>
		public bool IsNeedLoad
		{
			get{ return myIsNeedLoad; }
		}

		/// <summary>
		/// 显示类型
		/// </summary>
		public DisplayTypes DisplayType
		{
			get{ return myDisplayType; }
		}

		/// <summary>
		/// 通讯服务器IP
		/// </summary>
		public string IpAddress
		{
			get{ return myIpAddress; }
		}

		/// <summary>
		/// 通讯服务器端口
		/// </summary>
		public int Port
		{
			get{ return myPort; }
		}

		/// <summary>
		/// 通讯服务器URL
		/// </summary>
		public string CommunicationUrl
		{
			get{ return myCommunicationUrl; }
		}

		/// <summary>
		/// Stays null until Initialize runs to its end; each request method checks it and reports
		/// "not initialized" instead of calling it.
		/// </summary>
		HttpTrade.Zenvovel.ISSUE.Lib.TradeLibrary tradeLibrary;

		/// <summary>
		/// 初始化插件
		/// </summary>
		public void Initialize()
		{
            // Remains null when the host or its config table is absent, or when the entry has no
            // document; the plugin is then disabled and returns early, leaving tradeLibrary null.
            XmlDocument tmpXmlDoc = null;

            if (myHost != null && myHost.HtConfigInfo != null)
            {
                pluginConfigInfo = (PluginConfigInfo)myHost.HtConfigInfo[myName];
                tmpXmlDoc = pluginConfigInfo.XmlDoc;
            }
            if (tmpXmlDoc == null)
            {
                myIsEnable = false;
                return;
            }

			string tmpEnable = string.Empty;
			string tmpText = string.Empty;
			string tmpCurTelecomServer = string.Empty;
			string tmpCurNetcomServer = string.Empty;
			string tmpCommunicationUrl = string.Empty;
			string tmpCurMovecomServer=string.Empty;

			// Every child of ConfigInfo is optional; a missing one leaves its empty-string default
			// or the field's previous value.
			XmlElement tmpXmlEle = (XmlElement)tmpXmlDoc.SelectSingleNode("ConfigInfo");
			if( tmpXmlEle.SelectSingleNode("Enable") != null )
			{
				tmpEnable = tmpXmlEle.SelectSingleNode("Enable").InnerText.Trim();
			}
			if( tmpXmlEle.SelectSingleNode("Text") != null )
			{
				tmpText = tmpXmlEle.SelectSingleNode("Text").InnerText.Trim();
			}
            if( tmpXmlEle.SelectSingleNode("Http") != null )
            {
                strHttp = tmpXmlEle.SelectSingleNode("Http").InnerText.Trim();
            }

		    if( tmpXmlEle.SelectSingleNode("CommunicationUrl") != null )
			{
				tmpCommunicationUrl = tmpXmlEle.SelectSingleNode("CommunicationUrl").InnerText.Trim();
			}
			if( tmpXmlEle.SelectSingleNode("CurTelecomServer") != null )
			{
				tmpCurTelecomServer = tmpXmlEle.SelectSingleNode("CurTelecomServer").InnerText.Trim();
			}
			if( tmpXmlEle.SelectSingleNode("CurNetcomServer") != null )
			{
				tmpCurNetcomServer = tmpXmlEle.SelectSingleNode("CurNetcomServer").InnerText.Trim();
			}
			if( tmpXmlEle.SelectSingleNode("CurMovecomServer") != null )
			{
				tmpCurMovecomServer = tmpXmlEle.SelectSingleNode("CurMovecomServer").InnerText.Trim();
			}
			if( tmpXmlEle.SelectSingleNode("DisplayTypes") != null )
			{
				// The element text is parsed as an integer and cast to DisplayTypes, so it must be
				// numeric.
				myDisplayType = (DisplayTypes)int.Parse(tmpXmlEle.SelectSingleNode("DisplayTypes").InnerText.Trim());
			}
			myIsEnable = Tools.StrToBool(tmpEnable);
			myText = tmpText;

            // The host's Systems/CurServer value selects the line: 0 uses CurTelecomServer with
            // AllTelecomServer, 1 uses CurNetcomServer with AllNetcomServer, and any other value
            // uses the Movecom pair.
            int tmpCurISP = Tools.StrToInt((string)myHost.ConfigurationInfo.getSection("Systems")["CurServer"]);
            XmlNode nodeAllServer = null;
            int tmpCurIndex = -1;
            if (tmpCurISP == 0)
            {
                tmpCurIndex =Tools.StrToInt(tmpCurTelecomServer);
                nodeAllServer = tmpXmlEle.SelectSingleNode("AllTelecomServer");
            }
            else if (tmpCurISP == 1)
            {
                tmpCurIndex = Tools.StrToInt(tmpCurNetcomServer);
                nodeAllServer = tmpXmlEle.SelectSingleNode("AllNetcomServer");
            }
            else
            {
                tmpCurIndex = Tools.StrToInt(tmpCurMovecomServer);
                nodeAllServer = tmpXmlEle.SelectSingleNode("AllMovecomServer");
            }

            // An index of -1 means no fixed server, so one child is picked at random; with three
            // servers, Next(3) yields 0, 1 or 2.
            if (tmpCurIndex == -1)
            {
                tmpCurIndex = new Random().Next(nodeAllServer.ChildNodes.Count);
            }
            XmlElement tmpXmlEleNode = (XmlElement)nodeAllServer.ChildNodes[tmpCurIndex];
            
			if( tmpXmlEleNode.SelectSingleNode("IPAddress") != null )
			{
				myIpAddress = tmpXmlEleNode.SelectSingleNode("IPAddress").InnerText.Trim();
			}
			if( tmpXmlEleNode.SelectSingleNode("Port") != null )
			{
				myPort = Tools.StrToInt(tmpXmlEleNode.SelectSingleNode("Port").InnerText.Trim());
			}

            myCommunicationUrl = strHttp + myIpAddress + ":" + myPort +  "/" + tmpCommunicationUrl;
			// All properties are assigned before tradeLibrary.Initialize is called; the buffer
			// path is the plugin's XML path and the encryption helper comes from the host.
			tradeLibrary = new TradeLibrary();
			tradeLibrary.CommunicationUrl = myCommunicationUrl;
			tradeLibrary.IsWriteLog = Global.IsWriteLog;
			tradeLibrary.BuffPath = pluginConfigInfo.XmlPath;
			tradeLibrary.MyEncrypthelper = myHost.MyEncryptHelper;
			tradeLibrary.Initialize();
		}

		/// <summary>
		/// 登录
		/// </summary>
		/// <returns></returns>
		public bool Logon(ref string info)
		{
			// Success requires a non-null response with RetCode 0. Exceptions become the info text
			// and a false result.
			bool result = false;
			if( myHost == null )
			{
			    info = "没有发现插件拥有者，登陆失败！";
			}
			else if( tradeLibrary == null )
			{
				info = "没有初始化通讯对象，登陆失败！";
			}
			else
			{
				try
				{
					LogonRequestVO sendValue = new LogonRequestVO();
					sendValue.UserID = myHost.SysLogonInfo.TraderID;
					sendValue.Password = myHost.SysLogonInfo.Password;
					sendValue.RegisterWord = myHost.SysLogonInfo.RegisterWord;
					sendValue.VersionInfo = myHost.SysLogonInfo.VersionInfo;
					// The same "pc" logon type is sent by CheckUser.
					sendValue.LogonType = "pc";

					LogonResponseVO resultValue = tradeLibrary.Logon(sendValue);
					if( resultValue != null && resultValue.RetCode == 0 )
					{
						result = true;
						this.isLogin = true;
						// Server-side login details are copied back into the host's SysLogonInfo.
						// TraderID is replaced only when the server returns a non-empty UserID.
						myHost.SysLogonInfo.LastTime = resultValue.LastTime;
						myHost.SysLogonInfo.LastIP = resultValue.LastIP;
						myHost.SysLogonInfo.ChgPWD = resultValue.ChgPWD;
						if( resultValue.UserID.Length > 0 )
						{
							myHost.SysLogonInfo.TraderID = resultValue.UserID;
						}
					}
					else
					{
					    info = "登陆失败！" + resultValue.RetMessage;
					}
				}
				catch(Exception ex)
				{
					info = ex.Message;
				}
			}
			return result;
		}


		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="oldPWD"></param>
		/// <param name="newPWD"></param>
		/// <returns></returns>
		public bool chgPWD(ChgPWD chgpwd, string newPWD, string oldPWD, ref string info)
		{
			// newPWD precedes oldPWD in the signature; they map by name onto NewPassword and
			// OldPassword. The request's UserID comes from the host's TraderID.
			bool result = false;
			if( myHost == null )
			{
				info = "没有发现插件拥有者，验证失败！";
			}
			else if( tradeLibrary == null )
			{
				info = "没有初始化通讯对象，验证失败！";
			}
			else
			{
				try
				{
					ChgPwdRequestVO sendValue = new ChgPwdRequestVO();
					sendValue.UserID = myHost.SysLogonInfo.TraderID;
					sendValue.OldPassword = oldPWD;
					sendValue.NewPassword = newPWD;

					ResponseVO resultValue = tradeLibrary.ChangePwd(sendValue);
					if( resultValue.RetCode == 0 )
					{
						result = true;
						info = "密码修改信息：成功！";
					}
					else
					{
						info = "密码修改信息：失败！原因：" + resultValue.RetMessage;
					}
				}
				catch(Exception ex)
				{
					info = ex.Message;
				}
			}
			return result;
		}

		/// <summary>
		/// 验证用户是否有交易模块权限
		/// </summary>
		/// <returns></returns>
		private bool CheckUser(ref string info)
		{
			// Builds a CheckUser request from the host's TraderID. Success also sets isLogin, so
			// Dispose will log off even if Logon was never called.
			bool result = false;
			if( myHost == null )
			{
				info = "没有发现插件拥有者，验证失败！";
			}
			else if( tradeLibrary == null )
			{
				info = "没有初始化通讯对象，验证失败！";
			}
			else
			{
				try
				{
					CheckUserRequestVO sendValue = new CheckUserRequestVO();
					sendValue.UserID = myHost.SysLogonInfo.TraderID;
					sendValue.LogonType = "pc";

					ResponseVO resultValue = tradeLibrary.CheckUser(sendValue);
					if( resultValue != null && resultValue.RetCode == 0 )
					{
						result = true;
						// Marks the session as logged in, exactly as a successful Logon does.
						this.isLogin = true;
						info = "通过身份验证！";
					}
					else
					{
						info = "没配权限或登录已超时！" + resultValue.RetMessage;
					}
				}
				catch(Exception ex)
				{
					info = ex.Message;
				}
			}
			return result;
		}

		/// <summary>
		/// 退出
		/// </summary>
		/// <returns></returns>
		private bool Logoff(ref string info)
		{
			// Called only from Dispose, and only when isLogin is true.
			bool result = false;
			if( myHost == null )
			{
				info = "没有发现插件拥有者，注销失败！";
			}
			else if( tradeLibrary == null )
			{
				info = "没有初始化通讯对象，退出失败！";
			}
			else
			{
				try
				{
					ResponseVO resultValue = tradeLibrary.Logoff(myHost.SysLogonInfo.TraderID);
					if( resultValue != null && resultValue.RetCode == 0 )
					{
						result = true;
						info = "注销成功！";
					}
					else
					{
						info = "注销失败！" + resultValue.RetMessage;
					}
				}
				catch(Exception ex)
				{
					info = ex.Message;
				}
			}
			return result;
		}

		/// <summary>
		/// 打开主程序界面
		/// </summary>
		/// <returns></returns>
		public Form GetForm( bool isLoad , ref string info )
		{
			// A false isLoad skips every check and returns the pre-login form.
			if ( !isLoad )
			{
				return myPreLoginForm;
			}
			// The Trade section must exist before the permission check is attempted.
			if(XmlParse.getSection(myHashConfigSettings,"Trade") == null)
            {
                info = "交易系统没有发现配置信息！";
                return null;
            }

			// When CheckUser fails, its own info text is replaced by a fixed message about module
			// permission and bank-card binding.
			if (!(CheckUser(ref info)))
			{
				info = "您没有登录交易模块的权限，原因可能是您未绑定银行卡，请到“银行业务”中办理。仅查看行情可重新打开软件后直接点击 查看行情";
				return null;
			}
			else
			{
				return GetCurrentForm( ref info );
			}
			
			
		}

		private Form GetCurrentForm( ref string info)
		{
			// The form is built only on first use or after it was disposed; otherwise the same
			// instance is returned and Global is left untouched.
			if( myLoginedForm == null || myLoginedForm.IsDisposed )
			{
				// Global values are filled from the plugin and host before the form is
				// constructed, each time a new form is created.
				Global.HTConfig = XmlParse.getSection(myHashConfigSettings,"Trade");
				Global.M_ResourceManager = myHost.ISSUE_ResourceManager;
				Global.UserID = myHost.SysLogonInfo.TraderID;
				Global.Password = myHost.SysLogonInfo.Password;
				Global.RegisterWord = myHost.SysLogonInfo.RegisterWord;
				Global.TradeLibrary = tradeLibrary;
                Global.ConfigPath = pluginConfigInfo.XmlPath;

                // Records the screen working area in Global before the form is built.
                setScreenSize();
				try
				{
					mainForm = new GoldOutApp.GoldOutForm();
					InterFace.TopLevel= false;
					myLoginedForm = mainForm;
				}
				catch(Exception ex)
				{
					// If construction fails, the caller gets null and the error.
					myLoginedForm = null;
					info = ex.Message;
				}
			}
			return myLoginedForm;
		}

		/// <summary>
		/// A temporary Form1 exists only so Screen.GetWorkingArea can find its screen; it is
		/// disposed right after the rectangle is read.
		/// </summary>
		private ScreenSize getScreenSize()
		{
			PluginInterface.Form1 f = new PluginInterface.Form1();
		    System.Drawing.Rectangle r = System.Windows.Forms.Screen.GetWorkingArea(f);
			f.Dispose();
			ScreenSize s = new ScreenSize();
			s.width = r.Width;
			s.hight = r.Height;
			

			return s;
		}

		private class ScreenSize
		{
			public int width;
			public int hight;
		}

		private void setSize( ScreenSize screenSize)
		{
			// Only a width of exactly 800 triggers the warning; the size is stored in Global
			// either way.
			if (screenSize.width == 800)
			{
				System.Windows.Forms.MessageBox.Show("不建议使用800*600分辨率","提示");
			}
			Global.screenWidth = screenSize.width;
			Global.screenHight = screenSize.hight;
		}

		private void setScreenSize()
		{
			setSize(getScreenSize());
		}


		/// <summary>
		/// 接受其他插件传递过来的消息
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="Plugin"></param>
		public void AcceptInfo(PluginInterface.PluginCommunicateInfo pluginCommunicateInfo, PluginInterface.IPlugin Plugin)
		{
		}

		/// <summary>
		/// 卸载插件
		/// </summary>
		public void Dispose()
		{
			if( myPreLoginForm != null && !myPreLoginForm.IsDisposed )
			{
				((GoldOutApp.GoldOutForm)myLoginedForm).CloseMainForm();
			}
			if( myLoginedForm != null && !myLoginedForm.IsDisposed )
			{
				((GoldOutApp.GoldOutForm)myLoginedForm).CloseMainForm();
			}

            // Logoff runs only after a successful Logon or CheckUser. A failure is written to the
            // log with myText as prefix rather than thrown.
            if(isLogin)
            {
                string info1 = string.Empty;
                if( !Logoff( ref info1 ) )
                {
                    Logger.wirte( MsgType.Error , myText + "注销用户时发生错误，错误信息：" + info1 );
                }
            }
			// Disposed last, because Logoff above still sends its request through tradeLibrary.
			if( tradeLibrary != null )
			{
				tradeLibrary.Dispose();
			}
		}

		/// <summary>
		/// Agency logon is not supported and always reports failure without touching info.
		/// </summary>
		public bool AgencyLogon( ref string info )
		{
			return false;
		}

		/// <summary>
		/// This and the following IPlugin members are empty, so callbacks and flags passed by the
		/// host are not kept.
		/// </summary>
		public void CloseForm()
		{
		}

		public void SetAgencyLogoutEvent( EventAgencyLogOut _AgencyLogoutEvent )
		{
		}

		public void SetLockTree( EventLockTree _LogoutEvent )
		{
		}

		public void SetLogoutEvent( EventLogOut _LogoutEvent )
		{
		}

		public void SetMessageEvent( EventHandler _messageEvent )
		{
		}

		public void SetPlayMessage(EventPlayMessage _PlayMessage)
		{
		}

		public void SetProgressEvent( EventInitData _initDataMainForm )
		{
		}

		public void SetReLoad( EventReLoad _ReLoad )
		{
		}

		public void SetUnLock( bool _UnLock )
		{
		}

		/// <summary>
		/// Set by a successful Logon or CheckUser, never cleared in this class, and read by Dispose
		/// to decide whether to log off.
		/// </summary>
		bool isLogin = false;
	}
}
