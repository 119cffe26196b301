/*
 * Tests MainForm through reflection on its private fields and handlers. xunit builds a new
 * instance for each test, so each test gets a fresh form and a freshly written 256x128 red PNG,
 * and Dispose removes the form's temp and output folders afterwards. Each worker's DoWork handler
 * is called directly on the test thread, and its completion handler is invoked by hand with a
 * chosen result. A loopback HTTP server serves the pages and icons that the web-loading workers
 * fetch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

// The tests share MainForm's working folders, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Choromaker.Tests
{
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// Binding flags for the form's private instance fields and methods, which hold the state
		/// under test.
		/// </summary>
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;
		private const string Name = "choromaker-test";

		private readonly MainForm form = new MainForm();
		private readonly string tempDir;
		private readonly string outputDir;
		private readonly string source = Path.Combine(Path.GetTempPath(), "choromaker-test-source.png");

		public MainFormTests()
		{
			tempDir = Field<string>("TempDir");
			// MyDocuments is joined to the name by plain concatenation.
			// MakeWritesManifestIconAndZip checks that this gives
			// Personal\ちょろめいかー\choromaker-test, so the field must already end with a separator.
			outputDir = Field<string>("MyDocuments") + Name;
			// A 2:1 picture, so fitting it into a square leaves transparent bands that
			// AssertFittedIcon can measure.
			using(var bmp = new Bitmap(256, 128)){
				using(Graphics g = Graphics.FromImage(bmp)){
					g.Clear(Color.Red);
				}
				bmp.Save(source, ImageFormat.Png);
			}
		}

		public void Dispose()
		{
			form.Dispose();
			File.Delete(source);
			// The ZIP exists only after the ZIP test has run. File.Delete does not throw for a
			// missing file.
			File.Delete(outputDir + ".zip");
			foreach(string dir in new[]{ tempDir, outputDir }){
				// Directory.Delete throws on a missing folder, hence the check. Recursive, because
				// the output folder holds the manifest and the icon.
				if(Directory.Exists(dir)) Directory.Delete(dir, true);
			}
		}

		private T Field<T>(string name)
		{
			return (T)typeof(MainForm).GetField(name, Members).GetValue(form);
		}

		private static object Call(object target, string name, params object[] args)
		{
			// Looks the method up on the target's runtime type. For a CustomTextBox this also
			// finds OnValidating, which is protected and inherited from Control.
			return target.GetType().GetMethod(name, Members).Invoke(target, args);
		}

		private DoWorkEventArgs DoWork(string worker, object argument)
		{
			var e = new DoWorkEventArgs(argument);
			// The sender is null. The caller reads the handler's outcome from Cancel and Result on
			// the returned arguments.
			Call(form, worker + "_DoWork", null, e);
			return e;
		}

		// Loads the source picture as the program does once a chosen file has been read. The
		// picture box loads ImageLocation asynchronously and reports to the thread's context:
		// the WinForms one, as under Application.Run, since xunit's would wait for it forever.
		private void LoadIcon()
		{
			Assert.False(DoWork("LoadLocalWorker", source).Cancel);
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			// A null result with no error and no cancellation, passed to the completion handler
			// shared by the image workers.
			Call(form, "RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(null, null, false));
		}

		// The 256x128 source fitted into 128x128: 32 transparent rows above and below (the
		// bicubic scaling leaves a faint edge on the rows next to the picture).
		private void AssertFittedIcon()
		{
			using(var icon = new Bitmap(Path.Combine(tempDir, "icon_128.png"))){
				Assert.Equal(ImageFormat.Png, icon.RawFormat);
				Assert.Equal(new Size(128, 128), icon.Size);
				for(int y = 0; y < 128; y++){
					// Scale 128/256 = 0.5 gives a 128x64 picture, offset (128-64)/2 = 32. Rows
					// 0-31 and 96-127 are transparent, and rows 32-95 are opaque.
					bool band = y < 32 || y >= 96;
					Assert.True(band == (icon.GetPixel(64, y).A < 128), "row " + y);
				}
				// The centre pixel must come out as exact red, not blended with the edges.
				Assert.Equal(Color.Red.ToArgb(), icon.GetPixel(64, 64).ToArgb());
			}
		}

		[Fact]
		public void StartShowsResourceIconAndDisabledMake()
		{
			form.Show();
			var resources = typeof(MainForm).Assembly.GetType("Choromaker.Properties.Resources");
			// Not Windows NT 6, so the XP icon is the one picked.
			var expected = (Icon)resources.GetProperty("icon_xp", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// Icon has no value equality, so the two icons are compared by their saved bytes.
			Assert.Equal(IconBytes(expected), IconBytes(form.Icon));
			Assert.False(Field<Button>("button1").Enabled);
		}

		private static byte[] IconBytes(Icon icon)
		{
			using(var ms = new MemoryStream()){
				icon.Save(ms);
				return ms.ToArray();
			}
		}

		[Fact]
		public void MakeIsEnabledOnlyWithAllFieldsAndAnImage()
		{
			form.Show();
			var button = Field<Button>("button1");
			var name = Field<CustomTextBox>("ShortcutName");
			var url = Field<CustomTextBox>("URL");
			url.Text = "http://127.0.0.1/";
			name.Text = Name;
			Assert.False(button.Enabled);

			// Validating the name fills the description with the name plus "のリンク" and still leaves
			// the button disabled.
			Call(name, "OnValidating", new CancelEventArgs());
			Assert.Equal(Name + "のリンク", Field<CustomTextBox>("Discription").Text);
			Assert.False(button.Enabled);

			LoadIcon();
			// With URL, name and icon all present, the button turns on. Clearing any one field
			// turns it off again.
			Assert.True(button.Enabled);
			url.Text = "";
			Assert.False(button.Enabled);
		}

		[Fact]
		public void PageTitleIsReadBetweenTitleTags()
		{
			var pages = new Dictionary<string, byte[]>{
				{ "/titled", Encoding.UTF8.GetBytes("<html><head><title>ちょろ Page</title></head></html>") },
				{ "/untitled", Encoding.UTF8.GetBytes("<html><body>no title</body></html>") },
			};
			using(var server = new Server(pages)){
				var e = DoWork("LoadTitleWorker", server.Url + "titled");
				Assert.False(e.Cancel);
				Assert.Equal("ちょろ Page", e.Result);
				// The completion handler copies the fetched title into the name box.
				Call(form, "LoadTitleWorker_RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(e.Result, null, false));
				Assert.Equal("ちょろ Page", Field<CustomTextBox>("ShortcutName").Text);

				// A page without a title tag cancels the worker instead of returning an empty
				// title.
				Assert.True(DoWork("LoadTitleWorker", server.Url + "untitled").Cancel);
			}
		}

		[Fact]
		public void IconFromFileIsFittedAndCentred()
		{
			Assert.False(DoWork("LoadLocalWorker", source).Cancel);
			AssertFittedIcon();

			// Overwriting the source with text makes decoding fail, which the worker reports as
			// Cancel.
			File.WriteAllText(source, "not an image");
			Assert.True(DoWork("LoadLocalWorker", source).Cancel);
		}

		[Fact]
		public void IconFromWebIsFittedAndCentred()
		{
			var pages = new Dictionary<string, byte[]>{ { "/icon.png", File.ReadAllBytes(source) } };
			using(var server = new Server(pages)){
				Assert.False(DoWork("LoadURLWorker", server.Url + "icon.png").Cancel);
				AssertFittedIcon();

				// A 404 from the server also ends in Cancel.
				Assert.True(DoWork("LoadURLWorker", server.Url + "missing.png").Cancel);
			}
		}

		[Fact]
		public void MakeWritesManifestIconAndZip()
		{
			const string url = "https://example.com/app?a=1&b=2";
			const string description = "\"引用\" C:\\path\r\n\t次の行";
			// Without a loaded icon, making the manifest fails and returns false.
			Assert.False((bool)Call(form, "MakeManifestFile", Name, url, description));

			LoadIcon();
			Assert.True((bool)Call(form, "MakeManifestFile", Name, url, description));
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ちょろめいかー", Name), outputDir);
			var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Path.Combine(outputDir, "manifest.json")));
			Assert.Equal(Name, json["name"]);
			// Quotes, backslashes, CRLF and tab must survive the JSON round trip, so the manifest
			// writer must escape them.
			Assert.Equal(description, json["description"]);
			var app = (Dictionary<string, object>)json["app"];
			Assert.Equal(url, ((object[])app["urls"])[0]);
			Assert.Equal(url, ((Dictionary<string, object>)app["launch"])["web_url"]);
			Assert.Equal("icon_128.png", ((Dictionary<string, object>)json["icons"])["128"]);
			Assert.Equal(File.ReadAllBytes(Path.Combine(tempDir, "icon_128.png")), File.ReadAllBytes(Path.Combine(outputDir, "icon_128.png")));
			// Without the ZIP box checked, only the folder is written.
			Assert.False(File.Exists(outputDir + ".zip"));

			Field<CheckBox>("ZIP").Checked = true;
			Assert.True((bool)Call(form, "MakeManifestFile", Name, url, description));
			using(var zip = Ionic.Zip.ZipFile.Read(outputDir + ".zip")){
				Assert.Equal(new[]{ "icon_128.png", "manifest.json" }, zip.EntryFileNames.OrderBy(n => n));
			}
		}

		[Fact]
		public void CloseRemovesTempDir()
		{
			form.Show();
			LoadIcon();
			Assert.True(Directory.Exists(tempDir));
			// Closing the form deletes its temp folder along with the loaded icon.
			form.Close();
			Assert.False(Directory.Exists(tempDir));
		}

		/// <summary>
		/// Serves fixed pages on 127.0.0.1 and answers 404 to any other path.
		/// </summary>
		private sealed class Server : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			public readonly string Url;

			public Server(Dictionary<string, byte[]> pages)
			{
				// Binding to port 0 lets the system pick a free port. The probe is stopped so that
				// HttpListener can take that port.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				listener.Prefixes.Add(Url);
				listener.Start();
				// A background thread, so it cannot keep the test process alive. GetContext throws
				// once Dispose closes the listener, which ends the loop.
				new Thread(() => {
					try{
						while(true){
							HttpListenerContext c = listener.GetContext();
							byte[] body;
							if(pages.TryGetValue(c.Request.Url.AbsolutePath, out body)){
								c.Response.OutputStream.Write(body, 0, body.Length);
							}else{
								c.Response.StatusCode = 404;
							}
							// Close sends the response. A 404 goes out with an empty body.
							c.Response.Close();
						}
					}catch(Exception){
						// The listener was closed.
					}
				}){ IsBackground = true }.Start();
			}

			public void Dispose()
			{
				listener.Close();
			}
		}
	}
}
