/*
 * Starts the app and shuts it down. The constructor flags slow hardware and sets up logging and
 * the progress dialog. A background task then loads settings and proxy options, opens the database
 * and makes sure it holds an Account, and writes the connection page. Next it builds the pages and
 * runs Start, which probes the remote servers and keeps retrying the LMS page through the
 * connection form. State is shared through the static _this and App globals such as the proxy
 * fields, REMOTE_COURSESPATH and IsCanceling. Every exit path goes through CloseApp, which saves
 * data and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BelroRex.DatabaseModels;
using BelroRex.Utils;
using Logging;

using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using System.Net;
using System.Text;
using Android.Runtime;
using Android.Content;
using Android.Telephony;
using Android.App;

namespace BelroRex {
	internal class MainView {
		/// <summary>
		/// Set in the constructor, so it points to the most recently built instance.
		/// </summary>
		internal static MainView _this;

		Account account;
		MasterDB mdb;
		ContentDownloader downloader;
		BackDownloader backDownloader;
		ProgressDialog progress;
		LmsPage lmsPage;
		LessonPage lessonPage;
		LessonPage downloadLessonPage;
		FormErrorConnection formErrorConnection;
		/// <summary>
		/// endingSession is true while CloseApp's task runs, and sessionEnded is set just before
		/// the process exits; MainClosing checks both so it does not start a second shutdown.
		/// </summary>
		bool endingSession;
		bool sessionEnded;
		bool runningLesson;
		/// <summary>
		/// Only ever set to null here; SaveAppData updates login data only while it is null.
		/// </summary>
		Lesson runLesson;

		public MainView() {

			_this = this;

			App.SLOWHARDWARE = false;
			// TotalMem is in bytes, so two divisions by 1024 give megabytes: 512 MB falls in the
			// 10–900 range and counts as slow, 2048 MB does not. If GetMemory fails it returns 0,
			// which is not above 10, so memory alone does not mark the device slow.
			long totalMemory = MainView.GetMemory() / 1024 / 1024;
			if ((totalMemory > 10 && totalMemory < 900) || System.Environment.ProcessorCount < 2 || MainView.IsPhone) {
				App.SLOWHARDWARE = true;
			}

			this.InitMain();

			// The rest of startup runs on a pool thread so the constructor returns at once.
			Task.Run(() => {
				this.InitStart();
			});
		}

		public static bool IsPhone {
			// Any phone type other than None counts as a phone, which also marks the hardware as
			// slow.
			get { return ((TelephonyManager)SellaFen.AppMain.GetSystemService(Android.Content.Context.TelephonyService)).PhoneType!=PhoneType.None; }
		}
		/// <summary>
		/// Returns AvailMem instead of TotalMem when available is true, and 0 if any Android call
		/// throws.
		/// </summary>
		public static long GetMemory(bool available=false) {
			long result = 0;
			try {
				ActivityManager.MemoryInfo memoryInfo = new ActivityManager.MemoryInfo();
				ActivityManager activityManager = ((ActivityManager)Android.App.Application.Context.GetSystemService(Context.ActivityService));
				activityManager.GetMemoryInfo(memoryInfo);
				activityManager.Dispose();
				result = memoryInfo.TotalMem;
				if (available)
					result = memoryInfo.AvailMem;
				memoryInfo.Dispose();
			}
			catch {}
			return result;
		}

		/// <summary>
		/// Returns true below Android M or when already granted. Otherwise it sends the request
		/// with code 2 and returns false without waiting for the user's answer. An exception leaves
		/// the result true.
		/// </summary>
		public bool CheckMicrophonePermission() {
			bool result = true;
			try {
				if (Build.VERSION.SdkInt >= BuildVersionCodes.M && SellaFen.AppMain.CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted) {
					result = false;
					SellaFen.AppMain.RequestPermissions(new string[] { Android.Manifest.Permission.RecordAudio }, 2);
				}
			}
			catch {}
			return result;
		}

		void InitMain() {
			App.IsCanceling = false;

			LogEvent.LogFile = Path.Combine(App.GetDirectoryAppData(), App.NAME);
			if (App.DEBUG)
				LogEvent.Level = LogLevel.Debug;
			else
				LogEvent.Level = LogLevel.Warn;
			SellaFen.InvokeOnMainThread(() => {
				this.progress = new ProgressDialog();
			});
			LogEvent.Log.Info("Init. " + App.NAME);

			// Logs the fault and marks it observed, so an unobserved task exception is only
			// recorded.
			TaskScheduler.UnobservedTaskException += (sender, excArgs) => {
				Console.WriteLine("Task Exception.Message: {0}", excArgs.Exception.Message);
				Console.WriteLine("Task Exception.InnerException.Message: {0}\n", excArgs.Exception.InnerException.Message);
				LogEvent.Log.Warn("Task Exception.Message: " + excArgs.Exception.Message);
				LogEvent.Log.Warn("Task Exception.InnerException.Message: " + excArgs.Exception.InnerException.Message);
				excArgs.SetObserved();
			};
		}

		/// <summary>
		/// The setter runs on the main thread and adds the target WebView at full size: the lesson
		/// page for true, the LMS page for false. It then detaches the other view if it is a child.
		/// Any exception, such as adding a view that already has a parent, is swallowed before
		/// runningLesson is assigned, so the flag changes only when the add succeeds.
		/// </summary>
		internal bool RunningLesson {
			get { return this.runningLesson; }
			set {
				SellaFen.InvokeOnMainThread(() => {
					try {
						WebView showView = this.lmsPage.WebView;
						WebView hideView = this.lessonPage.WebView;
						if (value) {
							showView = this.lessonPage.WebView;
							hideView = this.lmsPage.WebView;
						}
						ViewGroup.LayoutParams layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
						SellaFen.AppView.AddView(showView, layoutParams);
						this.runningLesson = value;
						if (this.IsChildView(hideView))
							SellaFen.AppView.RemoveView(hideView);
					}
					catch { }
				});
			}
		}
		/// <summary>
		/// Without urlData it returns to the LMS page, refreshing that lesson when lms_sellafen is
		/// set. With urlData set, leaving the lesson ends the whole app.
		/// </summary>
		internal void ExitLesson(Lesson lessonForUpdate) {
			if (string.IsNullOrEmpty(App.urlData)) {
				if(App.lms_sellafen)
					this.lmsPage.UpdateLessons(lessonForUpdate);
				this.RunningLesson = false;
			}
			else
				this.ExitApplication();
		}

		internal LmsPage LmsPage {
			get { return this.lmsPage; }
		}
		internal LessonPage LessonPage {
			get { return this.lessonPage; }
		}
		internal LessonPage DownloadLessonPage {
			get { return this.downloadLessonPage; }
		}
		internal FormErrorConnection FormErrorConnection {
			get { return this.formErrorConnection; }
		}

		internal Account Account {
			get { return this.account; }
		}
		internal MasterDB Mdb {
			get { return this.mdb; }
		}
		internal ContentDownloader Downloader {
			get { return this.downloader; }
		}
		internal BackDownloader BackDownloader {
			get { return this.backDownloader; }
		}
		internal ProgressDialog Progress {
			get { return this.progress; }
		}

		void InitStart() {
			// Settings must load first because GetProxySettings reads them.
			this.LoadAppData();

			this.GetProxySettings();
			this.downloader = new ContentDownloader();
			this.backDownloader = new BackDownloader();

			bool error = false;
			this.account = null;
			string basePath = "";
			try {
				basePath = Path.Combine(App.GetDirectoryDatabase(), "SellaFen-DB");
				mdb = MasterDB.OpenOrCreateDB("DB", basePath);
				if (mdb.TableAccount.Count > 0) {
					this.account = mdb.TableAccount.First();
				}
			}
			catch (Exception exception) {
				// Deletes the database folder so the next launch recreates it. If basePath is
				// still empty, the delete throws and the error is ignored.
				try { System.IO.Directory.Delete(basePath, true); }
				catch { }
				LogEvent.Log.Error("Error creating database.", exception);
				this.account = null;
				error = true;
			}
			if (error) {
				MsgBox.Show("DatabaseErrorKey", "", MsgBox.MsgBoxButton.Close);
				this.ExitApplication();
				return;
			}

			// Only the first stored Account is used. When there is none, a blank one pointing at
			// localhost is stored, so later code always has an account.
			if (this.account == null) {
				this.account = new Account();
				this.account.UserName = "";
				this.account.Password = "";
				this.account.Server = "localhost";

				this.mdb.AddItem(this.account);
			}

			// Written before the pages are created, since the connection form displays this file.
			this.CreateHtmlFilesInLocalFolder();

			// The pages are built on the main thread. InvokeOnMainThread waits for them, so Start,
			// which reads lmsPage, runs after they exist.
			SellaFen.InvokeOnMainThread(() => {
				this.formErrorConnection = new FormErrorConnection();
				this.lmsPage = new LmsPage();
				this.lessonPage = new LessonPage(false);
				this.downloadLessonPage = new LessonPage(true);
			});
			Task.Run(() => {
				this.Start();
			});
		}

		internal static bool CheckRemoteCNCP(string cncp_server) {
			bool result = false;
			try {
				if (!string.IsNullOrEmpty(cncp_server)) {
					string url = "http://" + cncp_server;
					if (cncp_server.StartsWith("http://") || cncp_server.StartsWith("https://")) {
						url = cncp_server;
					}
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "/check");
					request.Proxy = WebRequest.DefaultWebProxy;
					request.Timeout = 10000;
					request.AllowWriteStreamBuffering = false;
					WebResponse response = request.GetResponse();
					string txt = "";
					using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
						txt = reader.ReadToEnd();
					}
					response.Close();
					if (txt == "CNCP OK") {
						App.REMOTE_COURSESPATH[0] = url + "/courses/";
						if (NetworkInfo.GetNetworkStatus() != NetworkInfo.NetworkStatus.None) {
							App.REMOTE_RUNTIMEPATH[0] = App.REMOTE_COURSESPATH[0];
							result = true;
						}
						else {
							App.REMOTE_COURSESPATH[0] = App.REMOTE_RUNTIMEPATH[0];
						}
					}
				}
			}
			catch {
			}
			return result;
		}
		void Start() {
			if (!MainView.CheckRemoteCNCP(App.cncp_server)) {
				this.CheckProxySettings();
				try {
					string path = "config/cloudfront-host.txt";
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(App.REMOTE_DEFAULTPATH.Replace("/courses/", "/") + path);
					request.Proxy = WebRequest.DefaultWebProxy;
					request.Timeout = 10000;
					request.AllowWriteStreamBuffering = false;
					WebResponse response = request.GetResponse();
					string txt = "";
					using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
						txt = "https://" + reader.ReadToEnd();
					}
					response.Close();
					request = (HttpWebRequest)WebRequest.Create(txt + "/" + path);
					request.Proxy = WebRequest.DefaultWebProxy;
					request.Timeout = 10000;
					request.AllowWriteStreamBuffering = false;
					response = request.GetResponse();
					string host = "";
					using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
						host = "https://" + reader.ReadToEnd();
					}
					response.Close();
					if (host == txt) {
						App.REMOTE_COURSESPATH[0] = host + "/courses/";
					}
				}
				catch {
				}
			}
			this.runLesson = null;
			// Only without urlData: if Execute fails, the connection form is shown; OK retries
			// Execute, and cancel exits the app.
			if (string.IsNullOrEmpty(App.urlData)) {
				this.CheckPendingBackDownloads();
				while (!this.lmsPage.Execute()) {
					if (!this.FormConnection()) {
						this.ExitApplication();
						return;
					}
				}
			}
		}

		void WriteDataRunLesson() {
		}
		internal void ExitApplication() {
			this.CloseApp();
		}

		/// <summary>
		/// Compares by reference against each direct child of AppView.
		/// </summary>
		public bool IsChildView(View view) {
			for (int i = 0; i < SellaFen.AppView.ChildCount; i++) {
				if (ReferenceEquals(SellaFen.AppView.GetChildAt(i), view))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Starts a shutdown without the progress dialog only if one is not already running or
		/// finished, waits 100 ms, and always allows closing.
		/// </summary>
		public bool MainClosing() {
			if (!this.sessionEnded && !this.endingSession) {
				this.CloseApp(false);
			}

			App.Sleep(100);
			return true;
		}
		public void MainClosed() {
			LogEvent.Log.Info("Exit " + App.NAME);
		}

		void CreateHtmlFilesInLocalFolder() {
			// The connection page ships in the assembly; its {{key}} labels are given in the user's
			// language.
			string folder = FIO.CheckDir(Path.Combine(App.GetDirectoryAppData(), "data"));
			using (StreamReader reader = new StreamReader(typeof(MainView).Assembly.GetManifestResourceStream("BelroRex.data.connection.htm"))) {
				// The lazy pattern replaces each {{key}} separately with the HTML-encoded
				// Lang.Text(key), so a label such as {{OkKey}} becomes localized text that cannot
				// break the markup. The file is rewritten on every start.
				string html = System.Text.RegularExpressions.Regex.Replace(reader.ReadToEnd(), @"\{\{(.+?)\}\}", m => WebUtility.HtmlEncode(Lang.Text(m.Groups[1].Value)));
				File.WriteAllText(Path.Combine(folder, "connection.htm"), html, Encoding.UTF8);
			}
		}

		/// <summary>
		/// Shows the form on the main thread, then polls Result every 10 ms on the calling thread
		/// until it is no longer -1. Only 1 counts as accepted.
		/// </summary>
		internal bool FormConnection(string exMsg=null) {
			bool result = false;
			SellaFen.InvokeOnMainThread(() => {
				try {
					this.formErrorConnection.ShowDialog(exMsg);
					SellaFen.AppView.AddView(this.formErrorConnection.WebView);
				}
				catch {
				}
			});
			while (this.formErrorConnection.Result == -1) {
				App.Sleep(10);
			}
			if (this.formErrorConnection.Result == 1) {
				result = true;
			}
			SellaFen.InvokeOnMainThread(() => {
				try {
					SellaFen.AppView.RemoveView(this.formErrorConnection.WebView);
				}
				catch {
				}
			});
			// After acceptance the edited settings are saved, the proxy is rebuilt and the CNCP
			// server is probed again.
			if(result) {
				MainView.SetProxySettings();
				this.ProxySettings();
				if (!MainView.CheckRemoteCNCP(App.cncp_server)) {
					this.CheckProxySettings();
				}
			}
			return result;
		}

		/// <summary>
		/// Copies stored values into the App globals, then applies them to the default proxy.
		/// </summary>
		void GetProxySettings() {
			App.proxy_server = Settings.Load("ProxyServer");
			App.proxy_user = Settings.Load("ProxyLogin");
			App.proxy_password = Settings.Load("ProxyPassword");
			App.cncp_server = Settings.Load("CNCPServer");
			this.ProxySettings();
		}

		internal static void SetProxySettings() {
			Settings.Save("ProxyServer", App.proxy_server);
			Settings.Save("ProxyLogin", App.proxy_user);
			Settings.Save("ProxyPassword", App.proxy_password);
			Settings.Save("CNCPServer", App.cncp_server);
		}
		/// <summary>
		/// If a custom proxy is set but there is no network, the default proxy becomes an empty
		/// WebProxy with no address.
		/// </summary>
		void CheckProxySettings() {
			try {
				if (!string.IsNullOrEmpty(App.proxy_server) && NetworkInfo.GetNetworkStatus() == NetworkInfo.NetworkStatus.None) {
					WebRequest.DefaultWebProxy = new WebProxy();
				}
			}
			catch {
			}
		}
		/// <summary>
		/// With no proxy server set, the system proxy is used, with default credentials when it is
		/// a WebProxy. Otherwise an explicit proxy that bypasses local addresses is used. It takes
		/// user credentials only when both name and password are set, and default credentials
		/// otherwise.
		/// </summary>
		void ProxySettings() {
			try {
				if (string.IsNullOrEmpty(App.proxy_server)) {
					var proxy = WebRequest.GetSystemWebProxy();
					if (proxy != null) {
						var p = proxy as WebProxy;
						if (p != null) {
							p.UseDefaultCredentials = true;
						}
					}
					else {
						proxy = new WebProxy();
					}
					WebRequest.DefaultWebProxy = proxy;
				}
				else {
					WebProxy proxy = new WebProxy(App.proxy_server, true);

					if (proxy != null) {
						if (!string.IsNullOrEmpty(App.proxy_user) && !string.IsNullOrEmpty(App.proxy_password)) {
							proxy.UseDefaultCredentials = false;
							proxy.Credentials = new System.Net.NetworkCredential(App.proxy_user, App.proxy_password);
						}
						else {
							proxy.UseDefaultCredentials = true;
						}
					}
					else {
						proxy = new WebProxy();
					}
					WebRequest.DefaultWebProxy = proxy;
				}
			}
			catch {
			}
		}

		/// <summary>
		/// A positive count asks to resume, but only when there is a network; any other answer
		/// marks the pending files as abandoned. A count of -1 (read error) also takes the abandon
		/// path, and 0 does nothing.
		/// </summary>
		void CheckPendingBackDownloads() {
			int ret = this.GetPendingBackDownloads();
			if (ret > 0) {
				ret = -1;
				if ((NetworkInfo.GetNetworkStatus() != NetworkInfo.NetworkStatus.None) && MsgBox.Show("ResumeDownloadsKey", "", MsgBox.MsgBoxButton.YesNo) == MsgBox.MsgBoxResult.Yes) {
					this.RestorePendingBackDownloads(true);
					ret = 0;
				}
			}
			if (ret < 0) {
				this.RestorePendingBackDownloads(false);
			}
		}
		/// <summary>
		/// Counts files whose status is neither negative nor 200; returns -1 if reading the table
		/// throws.
		/// </summary>
		int GetPendingBackDownloads() {
			int result = 0;
			try {
				foreach (Downloads downloads in this.Mdb.TableDownloads) {
					foreach (DownloadFile item in downloads.DownloadFiles) {
						if (item.Status >= 0 && item.Status != 200) {
							result++;
						}
					}
				}
			}
			catch {
				result = -1;
			}
			return result;
		}
		/// <summary>
		/// Runs in the background and stops early once IsCanceling is set. The table is saved once,
		/// and only if some file was changed.
		/// </summary>
		void RestorePendingBackDownloads(bool resume) {
			Task.Run(() => {
				bool modified = false;
				try {
					WinDatabase.Table<Downloads> downloadsTable = this.Mdb.TableDownloads;
					foreach (Downloads downloads in downloadsTable) {
						if (App.IsCanceling)
							break;
						string filenameLesson = downloads.Course + "-" + downloads.Lesson;
						DownloadFile downloadLesson = null;
						foreach (DownloadFile item in downloads.DownloadFiles) {
							if (App.IsCanceling)
								break;
							if (item.Status >= 0 && item.Status != 200) {
								modified = true;
								if (resume) {
									// Resuming resets the status to 0. The lesson's main file,
									// named Course-Lesson, restarts the full lesson download,
									// while any other file goes to the back downloader.
									item.Status = 0;
									if (item.File == filenameLesson) {
										downloadLesson = item;
										string version = "";
										short version_n = 6;
										// "a-7" gives version "7" with version_n left at 6. "5"
										// gives version "" and version_n 5. TryParse sets
										// version_n to 0 on unparsable text, and "-7" (index 0)
										// parses to -7.
										int index = item.Version.IndexOf('-');
										if (index > 0) {
											version = item.Version.Substring(index + 1);
										}
										else {
											short.TryParse(item.Version, out version_n);
										}
										this.lmsPage.DownloadLessonFiles(version, downloads.Course, downloads.Lesson, "", version_n, true);
									}
									else {
										this.backDownloader.DownloadFile(item, filenameLesson);
									}
								}
								else {
									item.Status = -1;
									if (item.File == filenameLesson) {
										downloadLesson = item;
									}
								}
							}
						}
						// The lesson's main entry is removed in both the resume and abandon cases.
						if (downloadLesson != null) {
							downloads.DownloadFiles.Remove(downloadLesson);
						}
					}
					if (modified) {
						downloadsTable.Updated();
					}
				}
				catch {
				}
			});
		}

		/// <summary>
		/// Reloads settings. If a lesson is running and its recorder was released, for example by
		/// SaveAppData(false), the media objects are rebuilt.
		/// </summary>
		internal void LoadAppData() {
			try {
				Settings.GetSettings();
				if (this.runningLesson && this.lessonPage.AudioRecorder == null) {
					this.lessonPage.InitMediaObjects();
				}
			}
			catch { }
		}
		/// <summary>
		/// exit true stores final progress and leaves the lesson; false stores progress and only
		/// releases media, for a pause. The database is saved even if the earlier steps threw.
		/// </summary>
		internal void SaveAppData(bool exit=true) {
			try {
				if (this.runningLesson) {
					if (exit) {
						this.lessonPage.SetLessonProgress(false);
						this.lessonPage.ExitLesson();
						this.WriteDataRunLesson();
					}
					else {
						this.lessonPage.SetLessonProgress(true);
						this.lessonPage.CloseMediaObjects();
					}
				}
				if (this.lmsPage != null && this.runLesson == null && App.lms_sellafen) {
					this.lmsPage.UpdateLoginData();
				}
			}
			catch { }
			if (this.mdb != null) {
				this.mdb.Save(false);
			}
		}
		internal void CloseApp(bool showProgress=true) {
			this.endingSession = true;
			if (showProgress) {
				this.Progress.SetTextAction("EndingSessionKey");
				this.Progress.Show(false);
			}
			// Setting IsCanceling and waiting 350 ms lets loops that check it, such as
			// RestorePendingBackDownloads, stop before data is saved. JavaSystem.Exit then ends
			// the process, so nothing runs after it.
			Task.Run(() => {
				if (!App.IsCanceling) {
					App.IsCanceling = true;
					App.Sleep(350);
				}
				this.SaveAppData();

				this.sessionEnded = true;
				this.endingSession = false;
				Java.Lang.JavaSystem.Exit(0);
			});
		}
	}
}
