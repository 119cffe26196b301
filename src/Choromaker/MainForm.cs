/*
 * Builds a folder under the user's documents directory holding a manifest.json that launches the
 * entered URL and a 128-pixel PNG icon, and can also zip that folder. Icon images come from a file
 * dialog, a dropped file or dropped URL text. One of two background workers scales the image into
 * a shared temp PNG, and their common completion handler points Picture.ImageLocation at it. That
 * location both unlocks the Make button and is the file MakeManifestFile copies. The URL button
 * opens the page while a third worker scrapes its title to offer as the name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace Choromaker{
	/// <summary>
	/// MainForm
	/// </summary>
	public class MainForm : Form
	{
		//定数宣言
		private const string SuccessMsg = "生成に成功しました！";
		private const string FailMsg = "生成に失敗しました。";
		private const string PictureErrorMsg = "画像の読み取りに失敗しました。";
		private const string URLNONEMsg = "URLを入力してください。";
		private const string URLErrorMsg = "URLの入力が正しくありません。";
		private const string URLTitleLeft = "開いたページのタイトルの\n「";
		private const string URLTitleRight = "」\nを名前に挿入しますか？";
		/// <summary>
		/// The version text is written into every zip comment, so it is kept apart from the
		/// assembly version.
		/// </summary>
		private const string ZipMsg = "ちょろめいかー Ver1.2.3\n作者:山本\nTwitter:@BrineTo";

		/// <summary>
		/// The icon file name appears both as the copied file's name and as the "128" entry in the
		/// manifest, so both stay in step through this constant.
		/// </summary>
		private const string PngName = "icon_128.png";
		private const string JsonName = "manifest.json";
		
		//変数宣言
		private string TempDir;
		/// <summary>
		/// Holds the output root with a trailing separator; an output folder is this plus the
		/// sanitised name, e.g. "...\ちょろめいかー\My App".
		/// </summary>
		private string MyDocuments;
		
		//Icon
		private Icon useIcon;

		/// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // components is only created in InitializeComponent, so the null check covers disposal
            // before initialisation has run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.ShortcutName = new Choromaker.CustomTextBox();
            this.URL = new Choromaker.CustomTextBox();
            this.Discription = new Choromaker.CustomTextBox();
            this.Label = new System.Windows.Forms.Label();
            this.ZIP = new System.Windows.Forms.CheckBox();
            this.Picture = new System.Windows.Forms.PictureBox();
            this.OpenButton = new System.Windows.Forms.Button();
            this.LoadURLWorker = new System.ComponentModel.BackgroundWorker();
            this.LoadLocalWorker = new System.ComponentModel.BackgroundWorker();
            this.LoadTitleWorker = new System.ComponentModel.BackgroundWorker();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.Picture)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Enabled = false;
            this.button1.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.button1.Location = new System.Drawing.Point(245, 174);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(128, 28);
            this.button1.TabIndex = 1;
            this.button1.Text = "Make!";
            this.ToolTip.SetToolTip(this.button1, "ショートカットアプリを生成します。");
            this.button1.UseVisualStyleBackColor = true;
            // 
            // ShortcutName
            // 
            this.ShortcutName.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.ShortcutName.ForeColor = System.Drawing.Color.DarkGray;
            this.ShortcutName.Location = new System.Drawing.Point(12, 12);
            this.ShortcutName.Name = "ShortcutName";
            this.ShortcutName.Size = new System.Drawing.Size(218, 25);
            this.ShortcutName.TabIndex = 5;
            this.ToolTip.SetToolTip(this.ShortcutName, "ショートカットの名前を記入します。\r\n説明が空白の状態で名前を記入した場合、\r\n説明に「『名前』のリンク」と記入されます。");
            this.ShortcutName.WatermarkText = "名前";
            // 
            // URL
            // 
            this.URL.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.URL.ForeColor = System.Drawing.Color.DarkGray;
            this.URL.Location = new System.Drawing.Point(12, 43);
            this.URL.Name = "URL";
            this.URL.Size = new System.Drawing.Size(182, 25);
            this.URL.TabIndex = 6;
            this.ToolTip.SetToolTip(this.URL, "ショートカットのURLを記入します。\r\n隣のURLテストボタンで、記入したURLのページを開くことができます。");
            this.URL.WatermarkText = "URL";
            // 
            // Discription
            // 
            this.Discription.AcceptsReturn = true;
            this.Discription.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Discription.ForeColor = System.Drawing.Color.DarkGray;
            this.Discription.Location = new System.Drawing.Point(12, 74);
            this.Discription.Multiline = true;
            this.Discription.Name = "Discription";
            this.Discription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.Discription.Size = new System.Drawing.Size(218, 127);
            this.Discription.TabIndex = 7;
            this.ToolTip.SetToolTip(this.Discription, "ショートカットの説明を記入します。");
            this.Discription.WatermarkText = "説明";
            // 
            // Label
            // 
            this.Label.AllowDrop = true;
            this.Label.AutoSize = true;
            this.Label.BackColor = System.Drawing.Color.White;
            this.Label.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Label.Location = new System.Drawing.Point(247, 14);
            this.Label.Name = "Label";
            this.Label.Padding = new System.Windows.Forms.Padding(6, 26, 2, 27);
            this.Label.Size = new System.Drawing.Size(124, 125);
            this.Label.TabIndex = 8;
            this.Label.Text = "ここをクリックし、\r\nショートカットの\r\nアイコン用画像を\r\n選択してください。";
            this.ToolTip.SetToolTip(this.Label, "ショートカットのアイコンの画像を指定します。\r\nクリックしてPC内の画像ファイルを選択するか、\r\nドラックアンドドロップで画像を指定します。\r\nWeb上の画像をドラックアンドドロップすることもできます。");
            // 
            // ZIP
            // 
            this.ZIP.AutoSize = true;
            this.ZIP.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.ZIP.Location = new System.Drawing.Point(245, 146);
            this.ZIP.Name = "ZIP";
            this.ZIP.Size = new System.Drawing.Size(131, 22);
            this.ZIP.TabIndex = 9;
            this.ZIP.Text = "ZIPファイルに出力";
            this.ToolTip.SetToolTip(this.ZIP, "出力フォルダをZIPファイルに圧縮します。\r\nアプリケーション登録用として使用する場合に選択してください。\r\n");
            this.ZIP.UseVisualStyleBackColor = true;
            // 
            // Picture
            // 
            this.Picture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Picture.InitialImage = null;
            this.Picture.Location = new System.Drawing.Point(245, 12);
            this.Picture.Name = "Picture";
            this.Picture.Size = new System.Drawing.Size(128, 128);
            this.Picture.TabIndex = 0;
            this.Picture.TabStop = false;
            this.ToolTip.SetToolTip(this.Picture, "ショートカットのアイコンの画像を指定します。\r\nクリックしてPC内の画像ファイルを選択するか、\r\nドラックアンドドロップで画像を指定します。\r\nWeb上の画像をドラックアンドドロップすることもできます。");
            // 
            // OpenButton
            // 
            this.OpenButton.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.OpenButton.Image = global::Choromaker.Properties.Resources.Web;
            this.OpenButton.Location = new System.Drawing.Point(200, 43);
            this.OpenButton.Name = "OpenButton";
            this.OpenButton.Size = new System.Drawing.Size(30, 25);
            this.OpenButton.TabIndex = 10;
            this.ToolTip.SetToolTip(this.OpenButton, "URLのテストボタンです。記入したURLを開きます。\r\n開いたページのタイトルが取得できた場合、\r\n名前にタイトルを挿入することができます。");
            this.OpenButton.UseVisualStyleBackColor = true;
            this.OpenButton.Click += new System.EventHandler(this.OpenButton_Click);
            // 
            // LoadURLWorker
            // 
            this.LoadURLWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LoadURLWorker_DoWork);
            this.LoadURLWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunWorkerCompleted);
            // 
            // LoadLocalWorker
            // 
            this.LoadLocalWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LoadLocalWorker_DoWork);
            this.LoadLocalWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.RunWorkerCompleted);
            // 
            // LoadTitleWorker
            // 
            this.LoadTitleWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LoadTitleWorker_DoWork);
            this.LoadTitleWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.LoadTitleWorker_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AcceptButton = this.button1;
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(385, 214);
            this.Controls.Add(this.Label);
            this.Controls.Add(this.OpenButton);
            this.Controls.Add(this.ZIP);
            this.Controls.Add(this.Discription);
            this.Controls.Add(this.URL);
            this.Controls.Add(this.ShortcutName);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.Picture);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "ちょろめいかー";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Picture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button button1;
		private CustomTextBox ShortcutName;
		private CustomTextBox URL;
		private CustomTextBox Discription;
		private System.Windows.Forms.Label Label;
		private System.Windows.Forms.CheckBox ZIP;
		private System.Windows.Forms.PictureBox Picture;
		private System.Windows.Forms.Button OpenButton;
		private System.ComponentModel.BackgroundWorker LoadURLWorker;
		private System.ComponentModel.BackgroundWorker LoadLocalWorker;
		private System.ComponentModel.BackgroundWorker LoadTitleWorker;
		private System.Windows.Forms.ToolTip ToolTip;

		//UTF-8
		private Encoding UTF8 = System.Text.Encoding.GetEncoding("utf-8");

		#region メインエリア
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MainForm()
		{
			//初期化
			InitializeComponent();
			
			//Documentフォルダ案内
            if (!System.IO.Directory.Exists(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ちょろめいかー")))
            {
				// The folder is created only when it is missing, so Readme.txt is opened only on
				// the first run; it is looked up relative to the current working directory.
				System.IO.Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ちょろめいかー"));
				//初回起動時のみドキュメント案内
				if(System.IO.File.Exists("Readme.txt")){
					Process.Start("Readme.txt");
				}
            }

            // Ends with the directory separator so an output folder is formed by appending the
            // sanitised shortcut name directly.
            MyDocuments = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ちょろめいかー") + Path.DirectorySeparatorChar;
            // Both image workers write icon_128.png here, and the folder and everything in it is
            // deleted when the form closes.
            TempDir = MyDocuments + @"temp" ;
			// Dropping onto the picture box is enabled here because the designer only sets
			// AllowDrop on the label and the form.
			Picture.AllowDrop = true;
		}
		
		/*
		 * 出力
		 */
		void button1_Click(object sender, System.EventArgs e){
			// MakeManifestFile returns false if any step fails, but steps that succeeded before
			// the failure leave their files on disk.
			if(MakeManifestFile(ShortcutName.Text, URL.Text, Discription.Text)){
				System.Windows.Forms.MessageBox.Show(SuccessMsg, "成功！", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
				NavigationForm n = new NavigationForm();
				// This path must be built the same way as dirname in MakeManifestFile so the
				// navigation dialog opens the folder that was just written.
				n.DirPath = MyDocuments + ValidFileName(ShortcutName.Text);
				n.ShowDialog();
				n.Dispose();
			}else{
				System.Windows.Forms.MessageBox.Show(FailMsg, "エラー", System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}
		
		/*
		 * ファイル名の検証
		 */
		private string ValidFileName(string s)
		{
		    // Every character Path.GetInvalidFileNameChars reports is replaced with an underscore,
		    // e.g. "a/b:c" becomes "a_b_c"; an empty name stays empty.
		    string result = s;
		    char[] invalidChars = Path.GetInvalidFileNameChars();
		
		    foreach(char invalidChar in invalidChars)
		    {
		        result = result.Replace(invalidChar, '_');
		    }
		
		    return result;
		}
		
		/*
		 * JSON文字列のエスケープ
		 */
		private string EscapeJson(string s)
		{
			if(s == null) return s;
			// Backslashes are doubled first so that the backslashes added by the later
			// replacements are not doubled again; e.g. a"b becomes a\"b. A null string is returned
			// unchanged.
			return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
		}
		
		/*
		 * マニフェストファイル作成
		 */
		private bool MakeManifestFile(string name,string url,string discription) {
			bool result = true;
			// Two different names that sanitise to the same string, such as "a/b" and "a:b", share
			// one output folder and overwrite each other's files.
			string dirname = MyDocuments + ValidFileName(name);
			
			StringBuilder manifestStrBuilder = new StringBuilder();
				manifestStrBuilder.Append("{\n");
				manifestStrBuilder.Append("   \"manifest_version\": 2,");
				manifestStrBuilder.Append("  \"name\": \"");manifestStrBuilder.Append(EscapeJson(name));manifestStrBuilder.Append("\",\n");
				manifestStrBuilder.Append("  \"description\": \"");manifestStrBuilder.Append(EscapeJson(discription));manifestStrBuilder.Append("\",\n");
				manifestStrBuilder.Append("  \"version\": \"1.0\",\n");
				
				manifestStrBuilder.Append("  \"app\": {\n");
				manifestStrBuilder.Append("    \"urls\": [\n");
				manifestStrBuilder.Append("      \"");manifestStrBuilder.Append(EscapeJson(url));manifestStrBuilder.Append("\"\n");
				manifestStrBuilder.Append("    ],\n");
				manifestStrBuilder.Append("    \"launch\": {\n");
				manifestStrBuilder.Append("      \"web_url\": \"");manifestStrBuilder.Append(EscapeJson(url));manifestStrBuilder.Append("\"\n");
				manifestStrBuilder.Append("    }\n");
				manifestStrBuilder.Append("  },\n");
				
				manifestStrBuilder.Append("  \"icons\": {\n");
				manifestStrBuilder.Append("    \"128\": \"" + PngName + "\"\n");
				manifestStrBuilder.Append("  },\n");
				manifestStrBuilder.Append("  \"permissions\": [\n");
				manifestStrBuilder.Append("    \"notifications\"\n");
				manifestStrBuilder.Append("  ]\n");
				
				manifestStrBuilder.Append("}");
        	// A folder that already exists is reused, and its manifest.json and icon are
        	// overwritten.
        	try{
                System.IO.Directory.CreateDirectory(dirname);
            }catch{
                result = false;
            }
			if(result){
			try{
				using (StreamWriter manifestSW = new StreamWriter(Path.Combine( dirname, JsonName ), false, UTF8 ))
				{
					manifestSW.Write( manifestStrBuilder.ToString() );
				}
				}catch{
					result = false;
				}
			}
			//画像のコピー
			try{
				string pPath = Path.Combine(dirname, PngName);
				// File.Copy in this form refuses to overwrite, so an icon left by an earlier run
				// is deleted first.
				if(File.Exists(pPath)) File.Delete(pPath);
				// The source is the scaled temp PNG set by RunWorkerCompleted; a null
				// ImageLocation makes File.Copy throw, which is caught and reported as failure.
				File.Copy(Picture.ImageLocation,pPath);
			}catch{
				result = false;
			}
			// Runs even when earlier steps failed; a ZIP that cannot be written makes the result false.
			if(ZIP.Checked){
				try{
					// The archive is written beside the folder as "<folder>.zip", replacing any
					// earlier one, with Shift_JIS entry names and the ZipMsg comment.
					MakeZip(dirname);
				}catch{
					result = false;
				}
			}
			return result;
		}
		
		void Picture_Click(object sender, EventArgs e)
		{
			MakePicture();
		}
		
		private void MakePicture(){
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

			ofd.InitialDirectory = "C:\\";
			ofd.Filter = "画像ファイル|*.bmp;*.BMP;*.gif;*.GIF;*.jpg;*.JPG;*.jpeg;*.JPEG;*.png;*.PNG;*.tiff;*.TIFF";
			ofd.FilterIndex = 1;
			ofd.Title = "アイコン用pngファイルを選択してください";
			ofd.RestoreDirectory = true;
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			
			if( ofd.ShowDialog() == DialogResult.OK ){
				// A second pick while either load is running is dropped silently rather than queued,
				// as both loads write the same temp PNG.
				if(!LoadLocalWorker.IsBusy && !LoadURLWorker.IsBusy){
					// The picked path goes to LoadLocalWorker_DoWork as e.Argument.
					LoadLocalWorker.RunWorkerAsync(ofd.FileName);
				}
			}
		}
		
        void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        	if (Directory.Exists(TempDir)){
                // The delete is recursive, removing the temp PNG along with the folder.
                Directory.Delete(TempDir,true);
            }
        }
        
		private bool CheckURL(string url){
			// Any code below 400 counts as reachable, so redirects (3xx) pass and client or server
			// errors fail.
			return (int)GetStatusCode(url) < 400;
		}
		
		//URL存在確認 http://www.atmarkit.co.jp/fdotnet/dotnettips/1045httpchk/httpchk.html
		private HttpStatusCode GetStatusCode(string url)
		{
			System.Net.HttpWebRequest httpWebRequest;
			System.Net.HttpWebResponse httpWebResponse = null;
			
			// Setting the default proxy to null is process-wide and affects every later
			// WebRequest.Create call in the program.
			WebRequest.DefaultWebProxy = null;
			httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			try{
				httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				return httpWebResponse.StatusCode;
			}
			catch (WebException e){
				// Error statuses arrive as a WebException that still carries the response, so its
				// code is returned; failures without a response, such as name resolution, are
				// rethrown.
				httpWebResponse = (HttpWebResponse)e.Response;
				if (httpWebResponse != null){
					return httpWebResponse.StatusCode;
				}
				else{
					throw;
				}
			}
			finally{
				if (httpWebResponse != null){
					httpWebResponse.Close();
				}
			}
		}
		
		/*
		 * ZIP圧縮
		 */
		private void MakeZip(string dirname){
			//出力ファイルを決定
			string outputfilepath = dirname + ".zip";

			//前に出力したファイルを削除
			if(System.IO.File.Exists(outputfilepath)) File.Delete(outputfilepath);

			//zipを格納するchannel
			using(Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(System.Text.Encoding.GetEncoding("shift_jis"))){
				//comment
				zip.Comment = ZipMsg;

				//lv9
				zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;

				//詰める
				zip.AddDirectory(dirname);

				//出力
				zip.Save(outputfilepath);
				}
		}
		
		#endregion
		
		#region イベント
		
		/*
		 * ユーザー操作によるメインイベント
		 */
		void Label_Click(object sender, EventArgs e)
		{
			MakePicture();
		}

		//テキストボックスを触ったときのイベント
		void CheckStart(object sender, EventArgs e)
		{
			setButton();
		}
		
		private void setButton(){
			bool flag = true;
			// The Make button is enabled only when all three text boxes are non-empty and an icon
			// has loaded.
			if(Discription.Text.Length == 0) flag = false;
			if(URL.Text.Length == 0) flag = false;
			if(ShortcutName.Text.Length == 0) flag = false;
			if(Picture.ImageLocation == null) flag = false;
			
			button1.Enabled = flag;
		}
		
		//ドラック＆ドロップに関するイベント
		void Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				//ローカルファイル
				string[] filename =(string[])e.Data.GetData(DataFormats.FileDrop);
				if(!LoadLocalWorker.IsBusy && !LoadURLWorker.IsBusy){
					LoadLocalWorker.RunWorkerAsync(filename[0]);
				}
			}else if(e.Data.GetDataPresent(DataFormats.Text)){
				//Web上の画像収得
				string url = (string)e.Data.GetData(DataFormats.Text);
				if(!LoadURLWorker.IsBusy && !LoadLocalWorker.IsBusy){
					LoadURLWorker.RunWorkerAsync(url);
				}
			}
		}
		
		void Drag(object sender, DragEventArgs e)
		{
		    if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text))
		    {
		        // Copy is offered for files and for text, the two formats Drop handles; anything
		        // else shows the no-drop cursor.
		        e.Effect = DragDropEffects.Copy;
		    }
		    else
		    {
		        e.Effect = DragDropEffects.None;
		    }
		}
		
		//ショートカット名の更新
		void ShortcutName_Validating(object sender, CancelEventArgs e)
		{
			// An empty description is filled from the name, e.g. "Foo" gives "Fooのリンク"; this
			// handler is attached to the Validating event of all three text boxes, so it runs when
			// focus leaves any of them.
			if(Discription.Text.Length == 0 && ShortcutName.Text.Length > 0){
				Discription.Text = ShortcutName.Text + "のリンク";
			}
			// Filling the description can change whether the Make button is enabled, so the state
			// is recomputed afterwards.
			CheckStart(null,null);
		}
		
		#endregion
		
		#region Main_Load
		
		/*
		 * メインイベント
		 */
		void MainForm_Load(object sender, EventArgs e)
		{
			//クリック
			button1.Click += new System.EventHandler(button1_Click);
            // These handlers are attached here rather than in InitializeComponent, so none of
            // these controls respond until Load has run.
            Label.Click += new System.EventHandler(Label_Click);
            Picture.Click += new System.EventHandler(Picture_Click);
			
			//ドラック＆ドロップ
			Label.DragDrop += new DragEventHandler(this.Drop);
            Label.DragEnter += new DragEventHandler(this.Drag);
            Picture.DragDrop += new DragEventHandler(this.Drop);
            Picture.DragEnter += new DragEventHandler(this.Drag);
            
            //ボタンチェックイベント
			URL.TextChanged += new System.EventHandler(CheckStart);
			URL.Validating += new CancelEventHandler(ShortcutName_Validating);
            ShortcutName.TextChanged += new System.EventHandler(CheckStart);
			ShortcutName.Validating += new CancelEventHandler(ShortcutName_Validating);
            Discription.TextChanged += new System.EventHandler(CheckStart);
			Discription.Validating += new CancelEventHandler(ShortcutName_Validating);
			
            System.OperatingSystem OSInfo = System.Environment.OSVersion;
            // Only NT-family systems reporting major version 6 get the standard icon; every other
            // version, older or newer, gets icon_xp.
            if (OSInfo.Platform == System.PlatformID.Win32NT    //Windows NT系
                && OSInfo.Version.Major == 6)                   //かつ、メジャーバージョンが6
            {
                //6.0(vista),6.1(windows7),6.2(windows8),6.3(windows8.1)
                useIcon = Properties.Resources.icon;
            }
            else
            {
                //XP,windows2000,それ以外のOS
                useIcon = Properties.Resources.icon_xp;
            }
            Icon = useIcon;
		}
		
		#endregion
		
		#region OpenButton
		
		void OpenButton_Click(object sender, EventArgs e)
		{
			if(URL.Text.Length > 0 ){
				if(checkURL(URL.Text)){
					if(!LoadTitleWorker.IsBusy) {
						// The title fetch runs in parallel with the browser launch; a click while
						// a fetch is still running opens the page but fetches no title.
						LoadTitleWorker.RunWorkerAsync(URL.Text);
					}
					Process.Start(URL.Text);
				}else{
					System.Windows.Forms.MessageBox.Show(URLErrorMsg, "エラー", System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Exclamation);
				}
			}else{
				System.Windows.Forms.MessageBox.Show(URLNONEMsg, "エラー", System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
			
		}
		
		private bool checkURL(string text) {
			// Requires http or https, a host with at least one dot such as "a.b", and an optional
			// path of word characters, hyphens, spaces and ./?%&=.
			Regex regex = new Regex(@"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?");
			Match match = regex.Match(text);
			return match.Success;
		}
		#endregion
		
		#region ロード画像処理(URL,PC)
		
		/*
		 * URLからの読み込み
		 */
		void LoadURLWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			const int size = 128;
			int scrY = 0;
			int scrX = 0;
			int w=size,h=size;
			try {
				// Text that is not an absolute URI makes this constructor throw, which ends in the
				// picture error message.
				var url = new Uri((string)e.Argument);

				const int SplitSize = 65536; // 65536は勝手に決めた。
				
				// 画像読み込み
				var ms = new System.IO.MemoryStream();
				
				// The whole download is buffered in a MemoryStream because Bitmap needs a stream
				// it can read after the response is closed.
				System.Net.WebRequest req = System.Net.WebRequest.Create(url);
				// The data is copied fully into memory first because Bitmap needs a readable stream
				// that outlives the download; closing the reader closes the response stream.
				using (var br = new System.IO.BinaryReader(req.GetResponse().GetResponseStream()))
				while (true) {
					var img = new byte[SplitSize];
					var len = br.Read(img, 0, SplitSize);
					
					if (len <= 0) {
						break;
					} else {
						ms.Write(img, 0, len);
					}
				}
				// The stream is rewound because writing left the position at the end, where Bitmap
				// would find no data.
				ms.Position = 0;
				using (var bmp = new Bitmap(ms)) {
					//描画座標決定
					if(bmp.Size.Width != bmp.Size.Height){
			    		if(bmp.Size.Width > bmp.Size.Height){
			    			h = (int)(w * ((double)bmp.Size.Height / bmp.Size.Width));
			    			scrY = scrY + ((w - h) / 2);
			    		}else{
			    			w = (int)(h * ((double)bmp.Size.Width / bmp.Size.Height));
			    			scrX = scrX + ((h - w) / 2);
			    		}
			    	}
			    	
					using (var bmp2 = new Bitmap(size, size)) {
						//縮小して描画
						using(Graphics g = Graphics.FromImage(bmp2))
						{
							g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				        	g.DrawImage(bmp, scrX, scrY, w, h);
				    	}
						// The temp folder may have been deleted or never created, so it is created
						// before each save; an existing folder is left as it is.
						Directory.CreateDirectory(TempDir);
						
						bmp2.Save(System.IO.Path.Combine( TempDir, PngName ), System.Drawing.Imaging.ImageFormat.Png);
					}
				}
			
			} catch {
				// Setting Cancel makes RunWorkerCompleted see Cancelled and show PictureErrorMsg
				// instead of loading the image.
				e.Cancel = true;
			}
			
		}
		
		/*
		 * PCからの読み込み
		 */
		void LoadLocalWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			const int size = 128;
			int scrY=0;
			int scrX=0;
			int w=size,h=size;
			
			try {
				// The same centring as LoadURLWorker_DoWork is applied, but the bitmap is read
				// straight from the file path; a file that is not an image throws and is reported
				// as cancelled.
				using (var bmp = new Bitmap((string) e.Argument)) {
					//描画座標決定
					if(bmp.Size.Width != bmp.Size.Height){
			    		if(bmp.Size.Width > bmp.Size.Height){
			    			h = (int)(w * ((double)bmp.Size.Height / bmp.Size.Width));
			    			scrY = scrY + ((w - h) / 2);
			    		}else{
			    			w = (int)(h * ((double)bmp.Size.Width / bmp.Size.Height));
			    			scrX = scrX + ((h - w) / 2);
			    		}
			    	}
			    	
					using (var bmp2 = new Bitmap(size, size)) {
						//縮小して描画
						using(Graphics g = Graphics.FromImage(bmp2))
						{
							g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				        	g.DrawImage(bmp, scrX, scrY, w, h);
				    	}
						Directory.CreateDirectory(TempDir);
						
						bmp2.Save(System.IO.Path.Combine( TempDir, PngName ), System.Drawing.Imaging.ImageFormat.Png);
					}
				}
			}catch {
				e.Cancel = true;
			}
		}
		
		/*
		 * 画像読み込みUI処理
		 */
		void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// This handler serves both image workers, so success always means the shared temp PNG
			// was just rewritten.
			if (e.Cancelled) {
				System.Windows.Forms.MessageBox.Show(PictureErrorMsg,"エラー",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Exclamation);
			}else{
				Label.Visible = false;
				// Picture reloads from this path, and MakeManifestFile later copies the icon from
				// it.
				Picture.ImageLocation =  System.IO.Path.Combine( TempDir, PngName );
				setButton();
			}
		}
		
		#endregion

		#region ロード処理(webtitle)
		
		/*
		 * URLの中身を取得して、タイトルをResultに格納する
		 */
		void LoadTitleWorker_DoWork(object sender,DoWorkEventArgs e){
			//WebClientの用意
         	WebClient wc = new WebClient();
         	try {
				//Webページを取得して
				using(System.IO.Stream st = wc.OpenRead((string)e.Argument)){
					//タイトルを取得して、Resultに入れる。
					using(System.IO.StreamReader s = new System.IO.StreamReader(st, System.Text.Encoding.UTF8)) {
						string content = s.ReadToEnd();
						// Takes the text between the first "<title>" and the next "</title>", e.g.
						// "<title>Foo</title>" gives "Foo"; a page without a lowercase "<title>"
						// has no second split part, the index throws, and the request is cancelled
						// so no title is offered. The page is always decoded as UTF-8.
						e.Result = content.Split(new string[]{"<title>"},StringSplitOptions.None)[1].Split(new string[]{"</title>"},StringSplitOptions.None)[0];
					}
				}
         	}catch{
         		e.Cancel = true;
         	}finally{
         		wc.Dispose();
         	}
		}
		
		/*
		 * UIスレッドに引数を渡す
		 */
		void LoadTitleWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (!e.Cancelled) {
				string title = (string)e.Result;
				// An empty name is filled without asking; otherwise the user confirms before the
				// current name is replaced.
				if(ShortcutName.Text.Length == 0){
					ShortcutName.Text = title;
				}else{
					DialogResult msg = System.Windows.Forms.MessageBox.Show(URLTitleLeft + title + URLTitleRight,"Webページタイトル挿入",System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk);
					if(msg == DialogResult.Yes){
						ShortcutName.Text = title;
					}
				}
			}
		}
		
		#endregion ロード処理(webtitle)
	}
}
