/*
 * Keeps a static, process-wide set of playlists keyed by name and tracks which one is current. It
 * persists that choice in the PlaylistName report variable unless PlaylistForce overrides it. Load
 * reads every *.xml file in the playlists folder, and when the content folder sits on the
 * executable's drive a FileSystemWatcher answers any change with Clear then Load, passing the
 * current sign's name so position survives. Update swaps in a supplied list, saves each playlist,
 * deletes files of dropped ones and then reloads from disk the same way. LoadNextSign moves
 * through playlists in sorted name order, wrapping around. State changes happen under a lock on
 * the Playlists type.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.Win32;

using Teltevex.Client.User;
using Teltevex.Signage.Signs;

namespace Teltevex.Signage
{
    internal class Playlists
    {
        /// <summary>
        /// Keyed by Playlist.Name, so within the set names are unique.
        /// </summary>
        private static System.Collections.Hashtable MyPlaylists = new System.Collections.Hashtable();
        private static Playlist MyCurrentPlaylist = null;
        /// <summary>
        /// When non-empty, Load and Update choose this name over the saved one and leave
        /// PlaylistName unwritten; ChangeName clears it.
        /// </summary>
        public static string PlaylistForce = null;
        /// <summary>
        /// Recreated by each Load when the content folder is local; Update disposes it while it
        /// writes files.
        /// </summary>
        private static FileSystemWatcher FSW = null;

        public static int Count
        {
            get { return MyPlaylists.Count; }
        }

        /// <summary>
        /// Moves to the playlist after Current in sorted name order and returns its next sign. With
        /// names A, B and C and Current C, index 2 becomes 3, wraps to 0, and A's next sign is
        /// returned.
        /// </summary>
        public static Sign LoadNextSign(Playlist Current)
        {
            lock (typeof(Playlists))
            {
                string[] MyNames=Names;

                int CurrentInt = -1;
                for (int i = 0; i < MyNames.Length; i++)
                {
                    if (MyNames[i] == Current.Name)
                    {
                        CurrentInt = i;
                        break;
                    }
                }

                // Should never occur unless everything is fubar
                if (CurrentInt == -1)
                {
                    // Current is no longer in the set, so the same playlist is simply advanced.
                    return Current.NextSign();
                }

                CurrentInt = CurrentInt + 1;
                if (CurrentInt >= Names.Length)
                {
                    CurrentInt = 0;
                }

                // ChangeName takes the same lock again; Monitor locks are reentrant, so this does
                // not block.
                ChangeName(Names[CurrentInt]);

                // If ChangeName found no match, the previous current playlist is still current and
                // advances.
                return MyCurrentPlaylist.NextSign();
            }
        }

        /// <summary>
        /// The enumerator is taken inside the lock. The chosen playlist's name is saved to Reports
        /// and PlaylistForce is cleared, so a reload keeps it. When no playlist carries NewName,
        /// the previous current playlist is kept.
        /// </summary>
        public static void ChangeName(string NewName)
        {
            Playlist MyPlaylist = null;

            lock (typeof(Playlists))
            {
                System.Collections.IDictionaryEnumerator MyEnumerator = MyPlaylists.GetEnumerator();
                Playlist OldPlaylist = MyCurrentPlaylist;

                // Cleared first so that, after the scan, null means no name matched.
                MyCurrentPlaylist = null;

                while (MyEnumerator.MoveNext())
                {
                    MyPlaylist = (Playlist)MyEnumerator.Value;
                    if (MyPlaylist.Name == NewName)
                    {
                        MyCurrentPlaylist = MyPlaylist;
                    }
                }

                if (MyCurrentPlaylist == null)
                {
                    MyCurrentPlaylist = OldPlaylist;
                    if (MyCurrentPlaylist != null)
                    {
                        Teltevex.Client.User.Reports.SetVariable("PlaylistName", MyCurrentPlaylist.Name, Names);
                    }
                    else
                    {
                        Teltevex.Client.User.Reports.SetVariable("PlaylistName", null, Names);
                    }
                    PlaylistForce = null;
                }
                else
                {
                    Teltevex.Client.User.Reports.SetVariable("PlaylistName", MyCurrentPlaylist.Name, Names);
                    PlaylistForce = null;
                }
            }
        }

        /// <summary>
        /// Sorted copy of all playlist names, ordered by a bubble sort using culture-sensitive
        /// string.Compare; an empty set yields an empty array. It takes no lock itself.
        /// </summary>
        private static string[] Names
        {
            get
            {
                string[] MyNames = new string[MyPlaylists.Count];
                int MyNameCounter = 0;

                System.Collections.IDictionaryEnumerator MyEnumerator = MyPlaylists.GetEnumerator();
                while (MyEnumerator.MoveNext())
                {
                    MyNames[MyNameCounter] = ((Playlist)MyEnumerator.Value).Name;
                    MyNameCounter++;
                }

                Boolean Changed = false;
                string Temp = null;
                do
                {
                    Changed = false;
                    // Passes repeat until one makes no swap; for B, C, A the first pass gives B,
                    // A, C and the second gives A, B, C.
                    for (int i = 0; i < MyNames.Length - 1; i++)
                    {
                        if (string.Compare(MyNames[i], MyNames[i + 1]) > 0)
                        {
                            Temp = MyNames[i];
                            MyNames[i] = MyNames[i + 1];
                            MyNames[i + 1] = Temp;
                            Changed = true;
                        }
                    }
                } while (Changed);

                return MyNames;
            }
        }



        /// <summary>
        /// Only the set and the current playlist are reset; the watcher, PlaylistForce and the
        /// report variable are left as they are.
        /// </summary>
        public static void Clear()
        {
            lock (typeof(Playlists))
            {
                MyCurrentPlaylist = null;
                MyPlaylists.Clear();
            }
        }

        /// <summary>
        /// Adds playlists from disk to the existing set, so callers run Clear first. CurrentName,
        /// when given, repositions the restored current playlist on that sign.
        /// </summary>
        public static void Load(string CurrentName)
        {
            lock (typeof(Playlists))
            {
                // The saved name from the last run or change, used to restore the current
                // playlist.
                string OldPlaylist = Teltevex.Client.User.Reports.GetVariable("PlaylistName");

                if (!String.IsNullOrEmpty(PlaylistForce))
                {
                    OldPlaylist = PlaylistForce;
                }

                // The files are listed before the watcher is recreated.
                string[] MyPlaylistFiles = Directory.GetFiles(SignageClient.PlaylistsFolder(), "*.xml");

                // The watcher is only set up when the content folder shares the executable's drive
                // root.
                if (IsLocal(Teltevex.Client.AppSettings.ContentFolder))
                {
                    if (FSW != null)
                    {
                        FSW.Dispose();
                        FSW = null;
                    }
                    FSW = new FileSystemWatcher(SignageClient.PlaylistsFolder(), "*.xml");
                    FSW.Changed += new FileSystemEventHandler(FSW_Changed);
                    FSW.Renamed += new RenamedEventHandler(FSW_Renamed);
                    FSW.Deleted += new FileSystemEventHandler(FSW_Changed);
                    FSW.Created += new FileSystemEventHandler(FSW_Changed);
                    FSW.EnableRaisingEvents = true;
                }

                Playlist MyPlaylist = null;
                // A failure in one file is reported and the rest still load.
                for (int i = 0; i < MyPlaylistFiles.Length; i++)
                {
                    try
                    {
                        MyPlaylist = new Playlist();
                        MyPlaylist.Load(MyPlaylistFiles[i]);
                        // A second file carrying an already-loaded name is skipped; the earlier
                        // one in GetFiles order stays.
                        if (!MyPlaylists.ContainsKey(MyPlaylist.Name))
                        {
                            MyPlaylists.Add(MyPlaylist.Name, MyPlaylist);
                            // The saved name wins over the default, even when it appears in a
                            // later file.
                            if ((!String.IsNullOrEmpty(OldPlaylist)) && (MyPlaylist.Name == OldPlaylist))
                            {
                                MyCurrentPlaylist = MyPlaylist;
                                if (!String.IsNullOrEmpty(CurrentName))
                                {
                                    MyCurrentPlaylist.FindSign(CurrentName);
                                }
                            }
                            else if (MyCurrentPlaylist == null)
                            {
                                // Without a saved match, the first playlist loaded becomes
                                // current.
                                MyCurrentPlaylist = MyPlaylist;
                            }
                        }
                        Console.WriteLine("Loaded " + MyPlaylist.Name);
                    }
                    catch (Exception err)
                    {
                        Errors.AddError("Load Playlists", err.Message, true);
                    }
                }
                // With a forced name in effect, the saved variable is left unchanged.
                if (String.IsNullOrEmpty(PlaylistForce))
                {
                    if (MyCurrentPlaylist == null)
                    {
                        Teltevex.Client.User.Reports.SetVariable("PlaylistName", null, Names);
                    }
                    else
                    {
                        Teltevex.Client.User.Reports.SetVariable("PlaylistName", MyCurrentPlaylist.Name, Names);
                    }
                }
            }
        }

        /// <summary>
        /// Compares path roots case-insensitively: C:\Content and c:\Program Files\app.exe both
        /// give c:\, so the folder counts as local.
        /// </summary>
        private static bool IsLocal(string Dir)
        {
            // Heres a handy bit for finding out if it is local or not.
            string MyDrive = Path.GetPathRoot(Dir).ToLower();
            string MyLocalDrive = Path.GetPathRoot(Application.ExecutablePath).ToLower();
            return (MyDrive == MyLocalDrive);
        }

        /// <summary>
        /// Handles renames like any other change: remember the sign, empty the set, reload.
        /// </summary>
        private static void FSW_Renamed(object sender, RenamedEventArgs e)
        {
            // File Event caught so they change? Reload.
            string CurrentSign = null;
            if (Playlists.CurrentPlaylist != null)
            {
                CurrentSign = Playlists.CurrentPlaylist.GetCurrentName();
                Console.WriteLine("Current Sign Before Loading=" + CurrentSign);
            }
            // Clear and Load each take the lock separately, so another caller can briefly see an
            // empty set between them.
            Clear();
            Load(CurrentSign);

        }

        /// <summary>
        /// Also wired to Created and Deleted events.
        /// </summary>
        private static void FSW_Changed(object sender, FileSystemEventArgs e)
        {
            // File Event caught so they change? Reload.
            string CurrentSign = null;
            if (Playlists.CurrentPlaylist != null)
            {
                CurrentSign = Playlists.CurrentPlaylist.GetCurrentName();
                Console.WriteLine("Current Sign Before Loading=" + CurrentSign);
            }
            Clear();
            Load(CurrentSign);
        }

        public static Playlist CurrentPlaylist
        {
            get { return MyCurrentPlaylist; }
        }



        /// <summary>
        /// Replaces the playlists with NewPlaylists while keeping the current playlist and sign by
        /// name, then rebuilds from the saved files.
        /// </summary>
        public static void Update(System.Collections.ArrayList NewPlaylists)
        {
            // On an update the current playlist is to be maintained and re-loaded.
            string CurrentSign = null;

            lock (typeof(Playlists))
            {
                if (Playlists.CurrentPlaylist != null)
                {
                    CurrentSign = Playlists.CurrentPlaylist.GetCurrentName();
                    Console.WriteLine("Current Sign Before Loading=" + CurrentSign);
                }
                // The watcher is dropped so the saves and deletes below do not trigger reloads
                // part-way through; the final Load recreates it.
                if (FSW != null)
                {
                    FSW.Dispose();
                    FSW = null;
                }

                // Variables.
                Playlist MyPlaylist = null;

                string OldPlaylist = Teltevex.Client.User.Reports.GetVariable("PlaylistName");

                if (!String.IsNullOrEmpty(PlaylistForce))
                {
                    OldPlaylist = PlaylistForce;
                }


                // Now reset playlists
                if (CurrentPlaylist != null)
                {
                    // Cleared so the first new playlist added becomes current by default.
                    MyCurrentPlaylist = null;
                }

                // Now we update playlists, 
                //
                // By default the first playlist in the collection should become the current one until told otherwise.
                System.Collections.Hashtable ToDelete = new System.Collections.Hashtable();
                // Every old playlist starts out marked for deletion; any that reappear in
                // NewPlaylists are unmarked below.
                System.Collections.IDictionaryEnumerator MyEnumerator = MyPlaylists.GetEnumerator();
                while (MyEnumerator.MoveNext())
                {
                    ToDelete.Add(MyEnumerator.Key, MyEnumerator.Value);
                }
                MyPlaylists.Clear();

                // A playlist whose name is already present is skipped and is not saved.
                for (int i = 0; i < NewPlaylists.Count; i++)
                {
                    MyPlaylist = (Playlist)NewPlaylists[i];
                    if (!MyPlaylists.ContainsKey(MyPlaylist.Name))
                    {
                        // Removing a name that is not marked has no effect on a Hashtable.
                        ToDelete.Remove(MyPlaylist.Name);
                        MyPlaylists.Add(MyPlaylist.Name, MyPlaylist);
                        if (MyCurrentPlaylist == null)
                        {
                            MyCurrentPlaylist = MyPlaylist;
                        }
                        else if ((!String.IsNullOrEmpty(OldPlaylist)) && (MyPlaylist.Name == OldPlaylist))
                        {
                            // The saved or forced name replaces the default when it is present.
                            MyCurrentPlaylist = MyPlaylist;
                        }
                        // Written to disk so the reload at the end finds it.
                        MyPlaylist.Save();
                    }
                }

                // Trigger Deletion
                if (ToDelete.Count > 0)
                {
                    MyEnumerator = ToDelete.GetEnumerator();
                    while (MyEnumerator.MoveNext())
                    {
                        MyPlaylist = (Playlist)MyEnumerator.Value;
                        // The file path is built from the playlist name, matching the names that
                        // Load reads back.
                        File.Delete(SignageClient.PlaylistsFolder() + MyPlaylist.Name + ".xml");
                    }
                }

                // Now we need to save the current playlist name, if there is one.
                if (String.IsNullOrEmpty(PlaylistForce))
                {
                    // The name is recorded only when no forced name is in effect.
                    if (MyCurrentPlaylist == null)
                    {
                        Teltevex.Client.User.Reports.SetVariable("PlaylistName", null, Names);
                    }
                    else
                    {
                        Teltevex.Client.User.Reports.SetVariable("PlaylistName", MyCurrentPlaylist.Name, Names);
                    }
                }
            }
            // Thats that!
            Clear();
            // Outside the lock, the set is rebuilt from disk and the sign captured earlier is
            // restored.
            Load(CurrentSign);
        }
    }
}
