using System;
using System.Drawing;
using System.Windows.Forms;

namespace Choromaker
{
	/// <summary>
	/// 空欄の間、透かし文字を表示するテキストボックス
	/// </summary>
	public class CustomTextBox : TextBox
	{
		private const int WM_PAINT = 0x000F;

		/// <summary>
		/// 空欄でフォーカスが無いときに灰色で表示する文字
		/// </summary>
		public string WatermarkText { get; set; }

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			// Text stays empty while the watermark shows: it is only drawn over the box.
			if(m.Msg == WM_PAINT && Text.Length == 0 && !Focused && !string.IsNullOrEmpty(WatermarkText)){
				using(Graphics g = CreateGraphics()){
					TextRenderer.DrawText(g, WatermarkText, Font, ClientRectangle, SystemColors.GrayText, TextFormatFlags.Left | TextFormatFlags.Top);
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}
	}
}
