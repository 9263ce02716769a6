// Small working replacement for the outside MELNOTOR.Log library: writes dated lines to Log.txt
// in the program's folder.
using System;
using System.IO;

namespace MELNOTOR.Log
{
	public enum MsgType
	{
		Error
	}

	public static class Logger
	{
		public static void wirte(MsgType type, string message)
		{
			File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + type + " " + message + Environment.NewLine);
		}
	}
}
