// Small working replacement for the outside trade client library (TradeLibrary and its data objects):
// each call is an HTTP POST of <Call><Property>value</Property>...</Call> to CommunicationUrl, and the
// server's <Response> elements are read into the reply object by property name.
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

namespace TradeInterface.Zenvovel.ISSUE.DataVO
{
	public class ResponseVO
	{
		public int RetCode { get; set; }
		public string RetMessage { get; set; }
	}

	public class LogonRequestVO
	{
		public string UserID { get; set; }
		public string Password { get; set; }
		public string RegisterWord { get; set; }
		public string VersionInfo { get; set; }
		public string LogonType { get; set; }
	}

	public class LogonResponseVO : ResponseVO
	{
		public string LastTime { get; set; }
		public string LastIP { get; set; }
		public bool ChgPWD { get; set; }
		public string UserID { get; set; }
	}

	public class ChgPwdRequestVO
	{
		public string UserID { get; set; }
		public string OldPassword { get; set; }
		public string NewPassword { get; set; }
	}

	public class CheckUserRequestVO
	{
		public string UserID { get; set; }
		public string LogonType { get; set; }
	}
}

namespace HttpTrade.Zenvovel.ISSUE.Lib
{
	using TradeInterface.Zenvovel.ISSUE.DataVO;

	public class TradeLibrary
	{
		public string CommunicationUrl { get; set; }
		public bool IsWriteLog { get; set; }
		public string BuffPath { get; set; }
		public object MyEncrypthelper { get; set; }

		private Uri myUri;

		public void Initialize()
		{
			myUri = new Uri(CommunicationUrl);
		}

		public LogonResponseVO Logon(LogonRequestVO request)
		{
			return Post<LogonResponseVO>("Logon", request);
		}

		public ResponseVO ChangePwd(ChgPwdRequestVO request)
		{
			return Post<ResponseVO>("ChangePwd", request);
		}

		public ResponseVO CheckUser(CheckUserRequestVO request)
		{
			return Post<ResponseVO>("CheckUser", request);
		}

		public ResponseVO Logoff(string traderId)
		{
			return Post<ResponseVO>("Logoff", new { UserID = traderId });
		}

		/// <summary>
		/// 释放通讯对象，之后的调用失败
		/// </summary>
		public void Dispose()
		{
			myUri = null;
		}

		private T Post<T>(string call, object request) where T : new()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement(call);
			doc.AppendChild(root);
			foreach (PropertyInfo property in request.GetType().GetProperties())
			{
				root.AppendChild(doc.CreateElement(property.Name)).InnerText = Convert.ToString(property.GetValue(request, null));
			}
			using (WebClient client = new WebClient())
			{
				client.Encoding = Encoding.UTF8;
				doc.LoadXml(client.UploadString(myUri, doc.OuterXml));
			}
			T result = new T();
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				PropertyInfo property = typeof(T).GetProperty(node.Name);
				property.SetValue(result, Convert.ChangeType(node.InnerText, property.PropertyType), null);
			}
			return result;
		}
	}
}
