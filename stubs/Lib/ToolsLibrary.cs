// Small working replacement for the outside ToolsLibrary: only the members this project calls.
using System.Collections;

namespace ToolsLibrary.util
{
	public static class Tools
	{
		/// <summary>
		/// 文本转布尔值，空文本为 false
		/// </summary>
		public static bool StrToBool(string text)
		{
			bool result;
			bool.TryParse(text, out result);
			return result;
		}

		/// <summary>
		/// 文本转整数，空文本为 0
		/// </summary>
		public static int StrToInt(string text)
		{
			int result;
			int.TryParse(text, out result);
			return result;
		}
	}
}

namespace ToolsLibrary.XmlUtil
{
	public static class XmlParse
	{
		/// <summary>
		/// 取节：节名对应的 Hashtable（键 -> 文本），没有时为 null
		/// </summary>
		public static Hashtable getSection(Hashtable sections, string name)
		{
			return sections == null ? null : sections[name] as Hashtable;
		}
	}
}
