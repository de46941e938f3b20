/*
 * Runs a signage player as one static coordinator. Start logs a user in, starts reports and starts
 * a timer whose OnTick callback first fires after one second and then every 1,800,000 ms (30
 * minutes). When the user is logged in and content is not temporary, OnTick downloads the
 * location's playlists, their signs and each media file they name, then passes the built list to
 * Playlists.Update. Otherwise OnTick uses the DirectoryUpdate setting to decide whether to reload
 * the content folder through TSChanged. The Updating and Changing flags are set under a lock on
 * the class type, so overlapping updates or reloads return early. Folder paths are cached in
 * static fields and cleared on a content change, so the next access rebuilds them and may copy
 * remote folders again.
 */
using System;
using System.Threading;
using System.Collections;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.User;

namespace Teltevex.Signage

{
    class SignageClient
    {
        /// <summary>
        /// Client used for login, location queries, file downloads and custom commands; Start must
        /// run before OnTick, Stop or any download uses it.
        /// </summary>
        private static UserClient User;
        /// <summary>
        /// Null after Stop, which lets Stop tell whether it has already run.
        /// </summary>
        private static System.Threading.Timer MyTimer;
        /// <summary>
        /// Cached folder paths, where null means the next accessor call rebuilds the path and may
        /// copy the folder; TSChanged resets all three.
        /// </summary>
        private static string MyPlaylistsFolder = null;
        private static string MyMediaFolder = null;
        private static string MyFeedCacheFolder = null;
        /// <summary>
        /// Raised with true before a server update begins, and with false at the end of every
        /// logged-in tick.
        /// </summary>
        public static event UpdatingHandler OnUpdating;
        /// <summary>
        /// True while a server update is running; set inside the class-type lock in OnTick.
        /// </summary>
        private static bool MyUpdating = false;
        /// <summary>
        /// True while TSChanged reloads content, so change events that arrive during a reload are
        /// dropped rather than queued.
        /// </summary>
        private static bool MyChanging = false;

        /// <summary>
        /// Attaches the command and variable handlers, then logs in and starts reports, then
        /// normalises PlayAllPlaylists by assigning it to itself, and only then starts the timer
        /// and listens for content folder changes.
        /// </summary>
        public static void Start()
        {

            User = new UserClient();
            User.OnCustomCommand += new CustomCommandEventHandler(User_OnCustomCommand);
            Reports.OnVariableUpdate += new VariableUpdate(Reports_OnVariableUpdate);
            User.Login();
            Reports.Start(User);
            // Set the master report variable.
            PlayAllPlaylists = PlayAllPlaylists;
            // The null state means a timer tick is not forced, so it updates from the server only
            // once the stored last-update date is before today.
            MyTimer = new System.Threading.Timer(new TimerCallback(OnTick), null, 1000, 1800000);
            AppSettings.OnContentFolderChanged += new SimpleEventHandler(AppSettings_OnContentFolderChanged);
        }
        public static bool Updating
        {
            get {return MyUpdating;}
            set {MyUpdating = value;}
        }
        #region + Reports +

        /// <summary>
        /// Reacts to two variable names and ignores all others; after each handled change the
        /// reports are saved.
        /// </summary>
        private static void Reports_OnVariableUpdate(string NewName, string NewValue)
        {
            if (NewName == "PlaylistName")
            {
                Playlists.ChangeName(NewValue);
                Reports.Save();
            }
            else if (NewName == "PlayAllPlaylists")
            {
                // Accepts "true" or "yes" in any case; null or any other text turns the option
                // off.
                if (NewValue != null&& (NewValue.ToLower() == "true" || NewValue.ToLower() == "yes"))
                {
                    PlayAllPlaylists = true;
                }
                else
                {
                    PlayAllPlaylists = false;
                }
                Reports.Save();
            }
        }
        /// <summary>
        /// Getter returns true only for "true" or "yes" in any case. A missing or empty value
        /// registers the variable as "No" with choices Yes/No and returns false. Any other text
        /// returns false but leaves the stored value unchanged.
        /// </summary>
        public static bool PlayAllPlaylists
        {
            get
            {
                string strPlayAllPlaylists = Reports.GetVariable("PlayAllPlaylists");
                if (strPlayAllPlaylists != null && (strPlayAllPlaylists.ToLower() == "true" || strPlayAllPlaylists.ToLower() == "yes"))
                {
                    return true;
                }
                else if (string.IsNullOrEmpty(strPlayAllPlaylists))
                {
                    Reports.SetVariable("PlayAllPlaylists", "No", new string[] { "Yes", "No" });
                    return false;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Always stores the normalised "Yes" or "No", so the self-assignment in Start
                // rewrites a value such as "true" as "Yes".
                string strPlayAllPlaylists = "No";
                if (value) {strPlayAllPlaylists = "Yes";}

                Reports.SetVariable("PlayAllPlaylists", strPlayAllPlaylists, new string[] { "Yes", "No" });
            }
        }
        #endregion

        #region ~ Content ~

        private static void AppSettings_OnContentFolderChanged(object Sender)
        {
            // The reload runs on its own thread, so the code that raised the folder-change event
            // returns at once.
            Thread T = new Thread(TSChanged);
            T.Start();
        }
        private static bool Changing
        {
            get { return MyChanging; }
            set { MyChanging = value; }
        }
        private static void TSChanged()
        {
            // The check and the set happen together under the lock, so when two change events
            // race, one reloads and the other returns.
            lock (typeof(SignageClient))
            {
                if (Changing)
                {
                    return;
                }
                Changing = true;
            }
            try
            {
                Console.WriteLine("New Content");

                // Clearing the caches makes the next PlaylistsFolder, MediaFolder or
                // FeedCacheFolder call rebuild its path from the new ContentFolder.
                MyPlaylistsFolder = null;
                MyMediaFolder = null;
                MyFeedCacheFolder = null;

                // The current sign name is captured before Clear and handed to Load; it stays null
                // when no playlist is current.
                string strCurrentName = null;
                if (Playlists.CurrentPlaylist != null)
                {
                    strCurrentName = Playlists.CurrentPlaylist.GetCurrentName();
                    Console.WriteLine("Current Sign Before Loading=" + strCurrentName);
                }

                Playlists.Clear();
                Playlists.Load(strCurrentName);
                // Starts a forced server update on another thread once the local content has been
                // reloaded.
                Refresh();
            }
            catch (Exception exp)
            {
                Errors.AddError("New Content", exp.Message, true);
            }
            // Every exception is caught above, so the flag is always reset and a failed reload
            // does not block later ones.
            Changing = false;
            Application.DoEvents();
        }
        #endregion

        #region ~ Main Logic ~
        public static void SendReports()
        {
            Reports.SendReports();
        }
        #endregion
        
        #region ~ Directories ~

        /// <summary>
        /// Compares path roots without regard to case, so "\\server\share\Content\Media\" (root
        /// "\\server\share") against an executable on "C:\" counts as not local.
        /// </summary>
        private static bool IsLocal(string Dir)
        {
            string strPath = Path.GetPathRoot(Dir).ToLower();
            string strLocalPath = Path.GetPathRoot(Application.ExecutablePath).ToLower();

            return strPath == strLocalPath;
        }
        /// <summary>
        /// Mirrors the top-level files of From into To. A file is copied when it is missing or the
        /// source has a newer write time, and destination files absent from the source are deleted.
        /// Subfolders are not copied. To must end with a separator, because file paths are built by
        /// plain concatenation. The first exception stops the mirror, and the remaining files are
        /// left as they are.
        /// </summary>
        private static void CopyFolder(string From, string To)
        {
            try
            {
                if (!Directory.Exists(To))
                {
                    Directory.CreateDirectory(To);
                }

                string[] arrFiles = Directory.GetFiles(From);
                // Names of the source files, used by the second pass to find destination files to
                // delete.
                Hashtable htFiles = new Hashtable();
                foreach (string strFile in arrFiles)
                {
                    string strFileName = Path.GetFileName(strFile);
                    htFiles.Add(strFileName, null);
                    FileInfo fiFrom = new FileInfo(strFile);
                    string strToFile = To + strFileName;
                    FileInfo fiTo = new FileInfo(strToFile);
                    if (!File.Exists(strToFile) || fiFrom.LastWriteTime > fiTo.LastWriteTime)
                    {
                        File.Copy(strFile, strToFile, true);
                    }
                }
                arrFiles = Directory.GetFiles(To);
                foreach (string strFile in arrFiles)
                {
                    string strFileName = Path.GetFileName(strFile);
                    if (!htFiles.ContainsKey(strFileName))
                    {
                        File.Delete(strFile);
                    }
                }
            }
            catch (Exception exp)
            {
                Errors.AddError("Copy Local Folder", exp.Message, true);
            }
        }
        /// <summary>
        /// Builds the path only once per cache reset, so the remote folder is mirrored on the first
        /// call after startup or a content change, not on every call. ContentFolder is concatenated
        /// directly and must end with a separator.
        /// </summary>
        public static string PlaylistsFolder()
        {
            if (MyPlaylistsFolder == null)
            {
                MyPlaylistsFolder = AppSettings.ContentFolder + "Playlists" + Path.DirectorySeparatorChar;
                if (AppSettings.AllowCopyLocal && !IsLocal(MyPlaylistsFolder))
                {
                    // The local mirror is LocalApplicationData\Teltevex\<AppName>\Playlists\, with
                    // a trailing separator, as CopyFolder requires.
                    string strTemp = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Teltevex", AppSettings.AppName, "Playlists") + Path.DirectorySeparatorChar;
                    CopyFolder(MyPlaylistsFolder, strTemp);
                    MyPlaylistsFolder = strTemp;
                }
                if (!Directory.Exists(MyPlaylistsFolder))
                {
                    Directory.CreateDirectory(MyPlaylistsFolder);
                }
            }
            return MyPlaylistsFolder;
        }
        public static string FeedCacheFolder()
        {
            if (MyFeedCacheFolder == null)
            {
                MyFeedCacheFolder = AppSettings.ContentFolder + "FeedCache" + Path.DirectorySeparatorChar;
                if (AppSettings.AllowCopyLocal && !IsLocal(MyFeedCacheFolder))
                {
                    // Unlike the other two folders, the feed cache is only redirected to local
                    // storage; nothing is copied from the remote folder.
                    MyFeedCacheFolder = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Teltevex", AppSettings.AppName, "FeedCache") + Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(MyFeedCacheFolder))
                {
                    Directory.CreateDirectory(MyFeedCacheFolder);
                }
            }
            return MyFeedCacheFolder;
        }
        /// <summary>
        /// Checks the location of the media.  If it is on a remote drive, it copies the media folder to the local drive.
        /// </summary>
        /// <returns>The Media directory</returns>
        public static string MediaFolder()
        {
            // The copy happens only when the cache is empty, so files added remotely afterwards
            // reach the local mirror only after TSChanged clears the cache.
            if (MyMediaFolder == null)
            {
                MyMediaFolder = AppSettings.ContentFolder + "Media" + Path.DirectorySeparatorChar;
                if (AppSettings.AllowCopyLocal && !IsLocal(MyMediaFolder))
                {
                    string strTemp = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Teltevex", AppSettings.AppName, "Media") + Path.DirectorySeparatorChar;
                    CopyFolder(MyMediaFolder, strTemp);
                    MyMediaFolder = strTemp;
                }
                if (!Directory.Exists(MyMediaFolder))
                {
                    Directory.CreateDirectory(MyMediaFolder);
                }
            }
            return MyMediaFolder;
        }
        #endregion

        #region ~ Location ~

        /// <summary>
        /// Runs a forced tick on a new thread so the caller is not blocked by downloads.
        /// </summary>
        public static void Refresh()
        {
            Thread T = new Thread(TSRefresh);
            T.Start();
        }
        private static void TSRefresh()
        {
            OnTick(true);
        }
        /// <summary>
        /// State is true for forced updates from Refresh or the "update" command; timer ticks pass
        /// null.
        /// </summary>
        private static void OnTick(object State)
        {
            // This unlocked test is a quick exit; the binding check is the locked one below.
            if (Updating)
            {
                return;
            }
            DateTime LastUpdate;
            // Logged-in, non-temporary content is fetched from the server; otherwise the content
            // folder is reloaded on a schedule.
            if (!AppSettings.IsTempContent && User.IsLoggedIn)
            {
                try
                {
                    LastUpdate = Tools.StringToDateTime(Reg.Read(@"Signage\LastUpdate"));
                    // Example: last update yesterday at 23:00 and now today at 00:05 gives a later
                    // date, so an unforced tick updates.
                    if ((State is bool && (bool) State) || (DateTime.Now.Date > LastUpdate.Date))
                    {
                        // If we are going to get new information, then we are updating now. The
                        // check and set are one step, so a second tick or Refresh skips.
                        lock (typeof(SignageClient))
                        {
                            if (Updating)
                            {
                                return;
                            }
                            Updating = true;
                        }
                        if (OnUpdating != null)
                        {
                            OnUpdating(true);
                        }
                        Console.WriteLine("Update Playlists");
                        ArrayList arrPlaylists = new ArrayList();

                        ConnectionResult crLocation = User.GetLocationItems(AppSettings.Location, true);
                        if (crLocation.Success)
                        {
                            if (crLocation.Records.Length == 0)
                            {
                                Errors.AddError("Update", "There are no playlists available for the location '" + AppSettings.Location + "'.", true);
                            }
                            // Unique media names, collected from infobar logos and sign media, so
                            // each file is downloaded once.
                            Hashtable htMedia = new Hashtable();
                            Playlist Current = null;
                            for (int intPlaylist = 0; intPlaylist < crLocation.Records.Length; intPlaylist++)
                            {
                                Current = new Playlist(crLocation.Records[intPlaylist]);
                                if (!string.IsNullOrEmpty(Current.InfoBarLogo) && !htMedia.ContainsKey(Current.InfoBarLogo)) {htMedia.Add(Current.InfoBarLogo, null);}

                                // SubId of the playlist record selects its "Signs" sub-items.
                                ConnectionResult crSubLocation = User.GetComponentSubItems("Playlist", "Signs", Convert.ToInt64(crLocation.Records[intPlaylist]["SubId"]));
                                if (crSubLocation.Success)
                                {
                                    for (int intSign = 0; intSign < crSubLocation.Records.Length; intSign++)
                                    {
                                        Current.AddSign(new Teltevex.Signage.Signs.Sign(crSubLocation.Records[intSign], User));
                                        if (!htMedia.ContainsKey(crSubLocation.Records[intSign]["Media"])) { htMedia.Add(crSubLocation.Records[intSign]["Media"], null); }
                                    }
                                }
                                arrPlaylists.Add(Current);
                            }
                            // Each unique file goes into MediaFolder(); an .xml file is a media
                            // descriptor, so the image it names is fetched too.
                            foreach (string strMedia in htMedia.Keys)
                            {
                                User.DownloadFile(@"\Media\" + strMedia, MediaFolder(), true);
                                if (strMedia.ToLower().EndsWith(".xml"))
                                {

                                    GetMediaImage(strMedia);
                                }
                            }
                            // Playlists are replaced only when the location request succeeded. The
                            // timestamp below is written in either case, but not when an exception
                            // was thrown.
                            Playlists.Update(arrPlaylists);
                        }
                        Reg.Write(@"Signage\LastUpdate", DateTime.Now.DateTimeToString());
                    }
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp);
                }
                // Runs whether or not an update took place, so handlers can receive false without
                // an earlier true.
                if (OnUpdating != null)
                {
                    OnUpdating(false);
                }
                Updating = false;
            }
            else
            {
                // Reload schedule: "weekly" needs seven calendar days, "hourly" one elapsed hour,
                // and any other value a new date. Example: hourly with the last update at 10:30
                // and now 11:20 gives 0.83 hours, so no reload.
                LastUpdate = Tools.StringToDateTime(Reg.Read(@"Signage\LastUpdate"));

                bool blUpdate = false;
                switch (AppSettings.DirectoryUpdate.ToLower())
                {
                    case "weekly":
                        if ((DateTime.Now.Date - LastUpdate.Date).TotalDays >= 7) {blUpdate = true;}
                        break;
                    case "hourly":
                        if ((DateTime.Now - LastUpdate).TotalHours >= 1) { blUpdate = true; }
                        break;
                    default:
                        if (DateTime.Now.Date > LastUpdate.Date) { blUpdate = true; }
                        break;
                }

                if (blUpdate)
                {
                    // The timestamp is written before the reload starts, so the next tick does not
                    // start it again.
                    Reg.Write(@"Signage\LastUpdate", DateTime.Now.DateTimeToString());
                    AppSettings_OnContentFolderChanged(null);
                }
            }
        }
        /// <summary>
        /// The command "update", in any case, runs a forced tick on the calling thread; every
        /// command returns false.
        /// </summary>
        private static bool User_OnCustomCommand(string Title, XmlNode Details)
        {
            switch (Title.ToLower())
            {
                case "update":
                    OnTick(true);
                    break;
            }
            return false;
        }

        #endregion     

        /// <summary>
        /// Only logs out and disposes when the timer exists, so a second call does nothing.
        /// </summary>
        public static void Stop()
        {
            if (MyTimer != null)
            {
                User.Logout();
                MyTimer.Dispose();
                MyTimer = null;
            }
        }
        /// <summary>
        /// Returns the text of the first direct child of the descriptor's root named "media" or
        /// "image" in any case, after downloading that file into the media folder. A load or parse
        /// failure returns null without an error.
        /// </summary>
        private static string GetMediaImage(string NewMedia)
        {
            string strFilename = MediaFolder() + NewMedia;
            try
            {
                XmlDocument xtemp = new XmlDocument();
                xtemp.LoadXml(Teltevex.Client.Tools.Load(strFilename));
                for (XmlNode nChild = xtemp.DocumentElement.FirstChild; nChild != null; nChild = nChild.NextSibling)
                {
                    if (nChild.Name.ToLower() == "media" || nChild.Name.ToLower() == "image")
                    {
                        User.DownloadFile(@"\Media\" + nChild.InnerText, MediaFolder(), true);
                        return nChild.InnerText;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Writes the error to the console as well as recording it with Errors.
        /// </summary>
        public static void AddError(string NewTitle, string NewDetails, bool NewImportant)
        {
            Console.WriteLine("Error! " + NewTitle + "\r\n" + NewDetails);
            Errors.AddError(NewTitle, NewDetails, NewImportant);
        }
        /// <summary>
        /// Both Count overloads pass straight to Reports.
        /// </summary>
        public static void Count(string Group, string Value)
        {
            Reports.Count(Group, Value);
        }
        public static void Count(string Value)
        {
            Reports.Count(Value);
        }
    }
}
