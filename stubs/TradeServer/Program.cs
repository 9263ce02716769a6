// Stand-in for the trade server that TradeLibrary talks to: an HttpListener on loopback that answers
// Logon, ChangePwd, CheckUser and Logoff from the accounts in accounts.txt (trader ID, password,
// 1 when the trader may withdraw) and the sessions and logon history it keeps while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace TradeServer
{
	public static class Program
	{
		private class Account
		{
			public string Password;
			public bool MayWithdraw;
			public bool IsOnline;
			public bool ChgPWD = true;
			public string LastTime = string.Empty;
			public string LastIP = string.Empty;
		}

		private static Dictionary<string, Account> myAccounts = new Dictionary<string, Account>();

		/// <summary>
		/// 用法：TradeServer.exe 端口
		/// </summary>
		public static void Main(string[] args)
		{
			Start(args[0]);
			Console.WriteLine("交易服务器已在端口 " + args[0] + " 启动");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// 读入账户，在本机端口 port 上开始应答
		/// </summary>
		public static void Start(string port)
		{
			foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt")))
			{
				string[] fields = line.Split(' ');
				myAccounts[fields[0]] = new Account { Password = fields[1], MayWithdraw = fields[2] == "1" };
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					XmlDocument doc = new XmlDocument();
					doc.Load(context.Request.InputStream);
					XmlDocument reply = new XmlDocument();
					reply.AppendChild(reply.CreateElement("Response"));
					string message = Answer(doc.DocumentElement, context.Request.RemoteEndPoint.Address.ToString(), reply.DocumentElement);
					Add(reply.DocumentElement, "RetCode", message == null ? "0" : "-1");
					Add(reply.DocumentElement, "RetMessage", message);
					byte[] body = Encoding.UTF8.GetBytes(reply.OuterXml);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// 处理一个请求，把应答写入 reply；成功时返回 null，否则返回原因
		/// </summary>
		private static string Answer(XmlElement request, string clientIP, XmlElement reply)
		{
			Account account;
			if (!myAccounts.TryGetValue(request["UserID"].InnerText, out account))
			{
				return "交易员不存在";
			}
			switch (request.Name)
			{
				case "Logon":
					if (request["Password"].InnerText != account.Password)
					{
						return "密码错误";
					}
					account.IsOnline = true;
					Add(reply, "LastTime", account.LastTime);
					Add(reply, "LastIP", account.LastIP);
					Add(reply, "ChgPWD", account.ChgPWD.ToString());
					Add(reply, "UserID", request["UserID"].InnerText);
					account.LastTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
					account.LastIP = clientIP;
					return null;
				case "ChangePwd":
					if (request["OldPassword"].InnerText != account.Password)
					{
						return "原密码错误";
					}
					account.Password = request["NewPassword"].InnerText;
					account.ChgPWD = false;
					return null;
				case "CheckUser":
					if (!account.IsOnline)
					{
						return "未登录";
					}
					return account.MayWithdraw ? null : "没有出金权限";
				case "Logoff":
					if (!account.IsOnline)
					{
						return "未登录";
					}
					account.IsOnline = false;
					return null;
			}
			return "未知请求" + request.Name;
		}

		private static void Add(XmlElement parent, string name, string text)
		{
			parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = text;
		}
	}
}
