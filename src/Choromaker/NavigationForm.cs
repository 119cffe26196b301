/*
 * A fixed-size dialog that shows the output folder in a read-only box, explains how to load it
 * into Chrome or upload the ZIP, and returns OK through its accept button.
 */
using System;
using System.Windows.Forms;

namespace Choromaker
{
	/// <summary>
	/// 生成後の案内
	/// </summary>
	public class NavigationForm : Form
	{
		/// <summary>
		/// 出力したフォルダ
		/// </summary>
		public string DirPath {
			get { return PathBox.Text; }
			set { PathBox.Text = value; }
		}

		public NavigationForm()
		{
			InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.DirLabel = new System.Windows.Forms.Label();
			this.PathBox = new System.Windows.Forms.TextBox();
			this.HelpLabel = new System.Windows.Forms.Label();
			this.OKButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// DirLabel
			// 
			this.DirLabel.AutoSize = true;
			this.DirLabel.Location = new System.Drawing.Point(12, 12);
			this.DirLabel.Name = "DirLabel";
			this.DirLabel.TabIndex = 0;
			this.DirLabel.Text = "ショートカットアプリを次のフォルダに出力しました。";
			// 
			// PathBox
			// 
			this.PathBox.Location = new System.Drawing.Point(12, 36);
			this.PathBox.Name = "PathBox";
			this.PathBox.ReadOnly = true;
			this.PathBox.Size = new System.Drawing.Size(436, 25);
			this.PathBox.TabIndex = 1;
			// 
			// HelpLabel
			// 
			this.HelpLabel.AutoSize = true;
			this.HelpLabel.Location = new System.Drawing.Point(12, 72);
			this.HelpLabel.Name = "HelpLabel";
			this.HelpLabel.TabIndex = 2;
			this.HelpLabel.Text = "Chromeで chrome://extensions を開き、デベロッパーモードをオンにして、\r\n「パッケージ化されていない拡張機能を読み込む」からこのフォルダを選択してください。\r\nZIPファイルに出力した場合、ZIPファイルはフォルダと同じ場所にあり、\r\nアップロード用に使用できます。";
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(360, 156);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(88, 28);
			this.OKButton.TabIndex = 3;
			this.OKButton.Text = "OK";
			this.OKButton.UseVisualStyleBackColor = true;
			// 
			// NavigationForm
			// 
			this.AcceptButton = this.OKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(460, 196);
			this.Controls.Add(this.DirLabel);
			this.Controls.Add(this.PathBox);
			this.Controls.Add(this.HelpLabel);
			this.Controls.Add(this.OKButton);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NavigationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ちょろめいかー";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label DirLabel;
		private System.Windows.Forms.TextBox PathBox;
		private System.Windows.Forms.Label HelpLabel;
		private System.Windows.Forms.Button OKButton;
	}
}
