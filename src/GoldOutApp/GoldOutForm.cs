/*
 * Constructing it makes it InterFace's main form and sizes it from Global's screen fields, which
 * must be set beforehand.
 */
using System.Drawing;
using System.Windows.Forms;
using GoldOutApp.Lib;

namespace GoldOutApp
{
	/// <summary>
	/// 出金模块主窗体
	/// </summary>
	public class GoldOutForm : Form
	{
		public GoldOutForm()
		{
			InterFace.myMainForm = this;
			Text = "出金";
			Size = new Size(Global.screenWidth, Global.screenHight);
		}

		/// <summary>
		/// 关闭主窗体
		/// </summary>
		public void CloseMainForm()
		{
			Close();
		}
	}
}
