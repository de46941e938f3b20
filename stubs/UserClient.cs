// Stand-in for the back-office service client (Teltevex.Client.User.UserClient): it serves a plain
// folder named by the environment variable TELTEVEX_BACKOFFICE instead of the maker's online
// service. See stubs/README.md for the folder layout.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Xml;

namespace Teltevex.Client.User
{
	/// <summary>
	/// A command from the back office: the root element's name and the root element itself.
	/// </summary>
	public delegate bool CustomCommandEventHandler(string Title, XmlNode Details);

	/// <summary>
	/// The answer to a request: whether it succeeded and one record per item.
	/// </summary>
	public class ConnectionResult
	{
		public bool Success { get; set; }
		public StringDictionary[] Records { get; set; }
	}

	/// <summary>
	/// Serves the back-office folder named by TELTEVEX_BACKOFFICE.
	/// </summary>
	public class UserClient
	{
		public event CustomCommandEventHandler OnCustomCommand;

		string MyFolder = null;
		bool MyLoggedIn = false;
		Timer CommandTimer = null;
		readonly object PollLock = new object();

		public bool IsLoggedIn
		{
			get { return MyLoggedIn; }
		}

		/// <summary>
		/// Succeeds only when the folder named by TELTEVEX_BACKOFFICE exists; never throws.
		/// While logged in, Commands/ is polled every second.
		/// </summary>
		public void Login()
		{
			string strFolder = Environment.GetEnvironmentVariable("TELTEVEX_BACKOFFICE");
			MyLoggedIn = !string.IsNullOrEmpty(strFolder) && Directory.Exists(strFolder);
			if (!MyLoggedIn)
			{
				return;
			}
			MyFolder = strFolder;
			if (CommandTimer == null)
			{
				CommandTimer = new Timer(new TimerCallback(OnPoll), null, 1000, 1000);
			}
		}

		public void Logout()
		{
			MyLoggedIn = false;
			if (CommandTimer != null)
			{
				CommandTimer.Dispose();
				CommandTimer = null;
			}
		}

		/// <summary>
		/// The playlists of a location: one record per element of Locations/&lt;Location&gt;.xml.
		/// The flag is not used here.
		/// </summary>
		public ConnectionResult GetLocationItems(string Location, bool Latest)
		{
			return ReadRecords(Path.Combine("Locations", Location + ".xml"));
		}

		/// <summary>
		/// The sub-items of one component: one record per element of &lt;Component&gt;s/&lt;Id&gt;.xml,
		/// so the signs of playlist 3 come from Playlists/3.xml. The kind of sub-item is not checked.
		/// </summary>
		public ConnectionResult GetComponentSubItems(string Component, string SubItems, long Id)
		{
			return ReadRecords(Path.Combine(Component + "s", Id + ".xml"));
		}

		/// <summary>
		/// Each element under the root becomes a record of its attributes; fails when not logged in
		/// or the file is missing.
		/// </summary>
		private ConnectionResult ReadRecords(string Relative)
		{
			ConnectionResult Result = new ConnectionResult();
			Result.Records = new StringDictionary[0];
			if (!IsLoggedIn || !File.Exists(Path.Combine(MyFolder, Relative)))
			{
				return Result;
			}
			XmlDocument Document = new XmlDocument();
			Document.Load(Path.Combine(MyFolder, Relative));
			List<StringDictionary> Records = new List<StringDictionary>();
			foreach (XmlNode Node in Document.DocumentElement.ChildNodes)
			{
				if (Node.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				StringDictionary Record = new StringDictionary();
				foreach (XmlAttribute Attribute in Node.Attributes)
				{
					Record[Attribute.Name] = Attribute.Value;
				}
				Records.Add(Record);
			}
			Result.Records = Records.ToArray();
			Result.Success = true;
			return Result;
		}

		public bool DownloadFile(string Remote, string Folder)
		{
			return DownloadFile(Remote, Folder, false);
		}

		/// <summary>
		/// Copies &lt;backoffice&gt;/&lt;Remote&gt; (\ or / separators) into Folder under its own name.
		/// An existing file is kept unless Overwrite. True when the file was copied.
		/// </summary>
		public bool DownloadFile(string Remote, string Folder, bool Overwrite)
		{
			if (!IsLoggedIn)
			{
				return false;
			}
			string strRelative = Remote.Replace('\\', '/').TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
			string strSource = Path.Combine(MyFolder, strRelative);
			string strTarget = Path.Combine(Folder, Path.GetFileName(strSource));
			if (!File.Exists(strSource) || (!Overwrite && File.Exists(strTarget)))
			{
				return false;
			}
			File.Copy(strSource, strTarget, true);
			return true;
		}

		/// <summary>
		/// The current program version from Version.txt; null when not logged in or absent.
		/// </summary>
		public string GetCurrentVersion()
		{
			if (!IsLoggedIn || !File.Exists(Path.Combine(MyFolder, "Version.txt")))
			{
				return null;
			}
			return File.ReadAllText(Path.Combine(MyFolder, "Version.txt")).Trim();
		}

		/// <summary>
		/// Writes the report into Reports/&lt;timestamp&gt;.xml; true on success.
		/// </summary>
		public bool SendReport(string Xml)
		{
			if (!IsLoggedIn)
			{
				return false;
			}
			try
			{
				string strFolder = Path.Combine(MyFolder, "Reports");
				Directory.CreateDirectory(strFolder);
				File.WriteAllText(Path.Combine(strFolder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".xml"), Xml);
				return true;
			}
			catch (Exception exp)
			{
				Console.WriteLine(exp.Message);
				return false;
			}
		}

		/// <summary>
		/// Raises each Commands/*.xml (in name order) on every handler, then deletes it. A file that
		/// does not load yet (still being written) waits for the next poll. A poll still running
		/// (a long "update") makes the next one skip.
		/// </summary>
		private void OnPoll(object State)
		{
			if (!Monitor.TryEnter(PollLock))
			{
				return;
			}
			try
			{
				string strFolder = Path.Combine(MyFolder, "Commands");
				if (!IsLoggedIn || !Directory.Exists(strFolder))
				{
					return;
				}
				string[] arrFiles = Directory.GetFiles(strFolder, "*.xml");
				Array.Sort(arrFiles, StringComparer.Ordinal);
				foreach (string strFile in arrFiles)
				{
					XmlDocument Document = new XmlDocument();
					try
					{
						Document.Load(strFile);
					}
					catch (Exception)
					{
						continue;
					}
					File.Delete(strFile);
					CustomCommandEventHandler Handlers = OnCustomCommand;
					if (Handlers == null)
					{
						continue;
					}
					foreach (CustomCommandEventHandler Handler in Handlers.GetInvocationList())
					{
						Handler(Document.DocumentElement.Name, Document.DocumentElement);
					}
				}
			}
			catch (Exception exp)
			{
				// An exception left on a timer thread would end the program.
				Console.WriteLine(exp);
			}
			finally
			{
				Monitor.Exit(PollLock);
			}
		}
	}
}
