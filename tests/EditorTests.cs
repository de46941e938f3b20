/*
 * Tests the signage editor end to end. Each test builds a fresh content folder under the temp
 * directory holding one image, one clock media file and a three-sign "Lobby" playlist. It points
 * the app settings at that folder and opens a TestEditor form on it. Helpers find nodes by label
 * and click menu items by their text. They also call protected WinForms handlers through
 * reflection, so selections, label edits and property-grid edits act as if a user made them. The
 * tests then check the trees, the property grid, the title's "*", the Saved flag and the files
 * written, and Dispose closes the form and deletes the folder.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.SignageEditor;
using Xunit;

namespace Teltevex.Tests
{
	/// <summary>
	/// The editor's jobs, driven through its own form, trees and menus on a content folder in /tmp.
	/// </summary>
	public class EditorTests : IDisposable
	{
		/// <summary>
		/// Overrides AskSave so that closing with unsaved work gets a fixed answer instead of a
		/// dialog. Asked counts the calls: the closing tests expect 1 when there are changes and 0
		/// when there are none.
		/// </summary>
		internal class TestEditor : global::Teltevex.SignageEditor.SignageEditor
		{
			/// <summary>
			/// Tests that never set Answer get No.
			/// </summary>
			internal DialogResult Answer = DialogResult.No;
			internal int Asked = 0;
			internal override DialogResult AskSave() { Asked++; return Answer; }
		}

		// Signs of every tree made in this process hear MediaTree's static rename/delete events,
		// so each test uses its own media names.
		private readonly string Id = Guid.NewGuid().ToString("N").Substring(0, 8);
		private readonly string Dir;
		private string Img, Clock;
		private TestEditor Form;

		public EditorTests()
		{
			// Dir ends in a separator because every path helper appends "Media" or "Playlists"
			// straight onto it. StartLoadsTheContentFolder also expects MediaFolder.Directory to
			// be exactly Dir + "Media" + separator.
			Dir = Path.Combine(Path.GetTempPath(), "EditorTests" + Id) + Path.DirectorySeparatorChar;
			Img = "logo" + Id + ".png";
			Clock = "clock" + Id + ".xml";
			Directory.CreateDirectory(Dir + "Playlists");
			Directory.CreateDirectory(Dir + "Media");
			MakeImage(MediaFile(Img));
			File.WriteAllText(MediaFile(Clock), "<CustomMedia>\r\n\t<Type>Clock</Type>\r\n</CustomMedia>\r\n");
			// Welcome shows the image for 10 seconds and Time shows the clock file. Extra names
			// extra.mp4, which is never created, so the playlist holds three signs while the media
			// tree holds only two files.
			File.WriteAllText(PlaylistFile("Lobby"), "<playlist name=\"Lobby\">\r\n\t<sign name=\"Welcome\" media=\"" + Img
				+ "\" duration=\"10\" />\r\n\t<sign name=\"Time\" media=\"" + Clock + "\" />\r\n\t<sign name=\"Extra\" media=\"extra.mp4\" />\r\n</playlist>\r\n");
			// Start runs last so the form opens on a complete folder. Tests that add files later
			// dispose the form and call Start again.
			Start();
		}

		public void Dispose()
		{
			Form.Dispose();
			Directory.Delete(Dir, true);
		}

		private void Start()
		{
			// The folder must be set before the form is built. The tests expect the editor to load
			// Media and Playlists from Dir, and to create both folders when Dir is missing.
			AppSettings.SetTempContentFolder(Dir);
			Form = new TestEditor();
			Form.Show();
			// Lets the messages queued by Show be handled before a test acts.
			Application.DoEvents();
		}

		private static void MakeImage(string Path)
		{
			// A blank 40x30 PNG. ViewImageWithZoom overwrites it with a 400x300 one so that its
			// zoomed sizes come out whole.
			using (Bitmap B = new Bitmap(40, 30)) B.Save(Path, ImageFormat.Png);
		}

		private string MediaFile(string Name) { return Dir + "Media" + Path.DirectorySeparatorChar + Name; }
		private string PlaylistFile(string Name) { return Dir + "Playlists" + Path.DirectorySeparatorChar + Name + ".xml"; }
		private PlaylistTree Playlists { get { return Form.PlaylistTree; } }
		private MediaTree Media { get { return Form.MediaTree; } }
		/// <summary>
		/// First throws when nothing matches, so a missing node fails the test at once. MediaNode
		/// uses FirstOrDefault instead, so tests can assert that a node is gone.
		/// </summary>
		private TreeNode Lobby { get { return Playlists.Nodes.Cast<TreeNode>().First(N => N.Text == "Lobby"); } }
		private TreeNode Sign(string Name) { return Lobby.Nodes.Cast<TreeNode>().First(N => N.Text == Name); }
		private TreeNode MediaNode(string Name) { return Media.Nodes.Cast<TreeNode>().FirstOrDefault(N => N.Text == Name); }
		/// <summary>
		/// The labels in tree order, e.g. "Welcome,Time,Extra" for the fresh Lobby.
		/// </summary>
		private static string Names(TreeNodeCollection Nodes) { return string.Join(",", Nodes.Cast<TreeNode>().Select(N => N.Text)); }

		/// <summary>
		/// Depth-first search by exact text, mnemonic "&amp;" included, so the main menu's item is
		/// found as "&amp;Save". It returns null when no item matches, and Click then throws.
		/// </summary>
		private static MenuItem Item(Menu M, string Text)
		{
			foreach (MenuItem I in M.MenuItems)
			{
				MenuItem Found = I.Text == Text ? I : Item(I, Text);
				if (Found != null) return Found;
			}
			return null;
		}

		private static void Click(TreeView T, string Text) { Item(T.ContextMenu, Text).PerformClick(); }
		private void Save() { Item(Form.Menu, "&Save").PerformClick(); }

		/// <summary>A user's click on a node.</summary>
		private static void Pick(TreeView T, TreeNode N)
		{
			// Setting SelectedNode alone reports no mouse action. Invoking OnAfterSelect with
			// ByMouse raises AfterSelect as a click would, and the tests expect the property grid
			// to follow the node.
			T.SelectedNode = N;
			typeof(TreeView).GetMethod("OnAfterSelect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(T, new object[] { new TreeViewEventArgs(N, TreeViewAction.ByMouse) });
		}

		/// <summary>Rename from the menu, typing the new label into the in-place edit box.</summary>
		private void Rename(TreeView T, TreeNode N, string NewText)
		{
			// The cast requires the tree to sit directly on a tab page. Selecting that tab shows
			// the tree before its label edit starts.
			Form.Tabs.SelectedTab = (TabPage)T.Parent;
			Pick(T, N);
			Click(T, "Rename");
			// Lets the in-place edit box appear before it is looked up.
			Application.DoEvents();
			// Single fails the test unless exactly one visible TextBox is present.
			TextBox Box = T.Controls.OfType<TextBox>().Single(B => B.Visible);
			// The Delete key typed while editing belongs to the edit box, not to the tree's Delete.
			typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Box, new object[] { new Message(), Keys.Delete });
			Box.Text = NewText;
			// EndEdit(false) commits the typed label instead of cancelling it. The editor's own
			// handling then decides whether the rename stands, and a clash is expected to be
			// refused.
			N.EndEdit(false);
		}

		/// <summary>A value typed into the property grid: converted by the property's converter.</summary>
		private static void Set(PropertyGrid Grid, string Name, string Value)
		{
			// Parses the text with the property's own converter, as the grid would, e.g. "30" for
			// Duration or "Left" for ShowInfoBar. The invariant culture keeps the result the same
			// on every machine.
			PropertyDescriptor D = TypeDescriptor.GetProperties(Grid.SelectedObject)[Name];
			D.SetValue(Grid.SelectedObject, D.Converter.ConvertFromInvariantString(Value));
			// Setting the value through the descriptor raises no grid event. Invoking
			// OnPropertyValueChanged is what lets the editor mark the document unsaved.
			typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Grid, new object[] { new PropertyValueChangedEventArgs(null, null) });
		}

		private static T Find<T>(Control Parent) where T : Control
		{
			foreach (Control C in Parent.Controls)
			{
				// Checks each child and then its descendants before moving to the next child;
				// gives null when no control matches.
				T Found = C as T ?? Find<T>(C);
				if (Found != null) return Found;
			}
			return null;
		}

		[Fact]
		public void StartLoadsTheContentFolder()
		{
			Assert.Equal(Dir + "Media" + Path.DirectorySeparatorChar, MediaFolder.Directory);
			Assert.Equal("Lobby", Names(Playlists.Nodes));
			Assert.Equal("Welcome,Time,Extra", Names(Lobby.Nodes));
			Assert.Equal(new[] { Clock, Img }.OrderBy(N => N), Media.Nodes.Cast<TreeNode>().Select(N => N.Text).OrderBy(N => N));
			// Loading files without changing them leaves the document saved, with no "*" in the
			// title.
			Assert.True(Playlists.Saved);
			Assert.DoesNotContain("*", Form.Text);
		}

		[Fact]
		public void EmptyContentFolderStartsWithOneUnsavedPlaylist()
		{
			// Deleting the whole folder and restarting shows the editor recreating both folders
			// and opening one default playlist that counts as unsaved.
			Form.Dispose();
			Directory.Delete(Dir, true);
			Start();
			Assert.Equal("Playlist1", Names(Playlists.Nodes));
			Assert.True(Directory.Exists(Dir + "Media") && Directory.Exists(Dir + "Playlists"));
			Assert.False(Playlists.Saved);
			Assert.EndsWith("*", Form.Text);
			Assert.Same(Playlists.Nodes[0], Form.PropertyGrid.SelectedObject);
		}

		[Fact]
		public void AddPlaylistAndSign()
		{
			Click(Playlists, "Add Playlist");
			// The new playlist is expected after Lobby and is named Playlist1.
			TreeNode New = Playlists.Nodes[1];
			Assert.Equal("Playlist1", New.Text);
			Assert.Same(New, Form.PropertyGrid.SelectedObject);
			// Adding a playlist selects it, so the signs go into it. The second click gives Sign2,
			// which is then selected.
			Click(Playlists, "Add Sign");
			Click(Playlists, "Add Sign");
			Assert.Equal("Sign1,Sign2", Names(New.Nodes));
			Assert.Same(New.Nodes[1], Form.PropertyGrid.SelectedObject);
			Assert.False(Playlists.Saved);
			Assert.EndsWith("*", Form.Text);
		}

		[Fact]
		public void RenamePlaylistThenSaveDeletesTheStaleFile()
		{
			// Files that do not load, wholly or in part, are kept as they are.
			string[] Bad = { "<playlist name=\"Cut\">", "<playlist name=\"Half\"><sign name=\"A\" /><sign name=\"B\" starttime=\"8am\" /></playlist>" };
			// One file is cut short and one has a starttime that does not parse. Both must survive
			// the save byte for byte.
			for (int i = 0; i < Bad.Length; i++) File.WriteAllText(PlaylistFile("Bad" + i), Bad[i]);
			Form.Dispose();
			Start();
			Rename(Playlists, Lobby, "Hall");
			Assert.Equal("Hall", Playlists.Nodes[0].Text);
			Assert.EndsWith("*", Form.Text);
			Save();
			Assert.True(File.Exists(PlaylistFile("Hall")));
			// Saving writes the playlist under its new name and removes the old file.
			Assert.False(File.Exists(PlaylistFile("Lobby")));
			for (int i = 0; i < Bad.Length; i++) Assert.Equal(Bad[i], File.ReadAllText(PlaylistFile("Bad" + i)));
			Assert.True(Playlists.Saved);
			Assert.DoesNotContain("*", Form.Text);
		}

		[Fact]
		public void DeleteSignAndPlaylist()
		{
			Pick(Playlists, Sign("Welcome"));
			Assert.Same(Sign("Welcome"), Form.PropertyGrid.SelectedObject);
			Click(Playlists, "Delete");
			Assert.Equal("Time,Extra", Names(Lobby.Nodes));
			Assert.Null(Form.PropertyGrid.SelectedObject);
			Assert.False(Playlists.Saved);
			Pick(Playlists, Lobby);
			Click(Playlists, "Delete");
			Assert.Equal(0, Playlists.Nodes.Count);
			Save();
			// After both deletes, the save leaves no files at all in Playlists.
			Assert.Empty(Directory.GetFiles(Dir + "Playlists"));
		}

		/// <summary>
		/// Moving the first sign up leaves the order unchanged. Moving Time down puts it after
		/// Extra.
		/// </summary>
		[Theory]
		[InlineData("Move Up", "Time", "Time,Welcome,Extra")]
		[InlineData("Move Up", "Welcome", "Welcome,Time,Extra")]
		[InlineData("Move Down", "Time", "Welcome,Extra,Time")]
		[InlineData("Move To Top", "Extra", "Extra,Welcome,Time")]
		[InlineData("Move To Bottom", "Welcome", "Time,Extra,Welcome")]
		public void MoveSign(string Menu, string Name, string Order)
		{
			TreeNode S = Sign(Name);
			Pick(Playlists, S);
			Click(Playlists, Menu);
			Assert.Equal(Order, Names(Lobby.Nodes));
			// The moved node keeps the selection as the same object.
			Assert.Same(S, Playlists.SelectedNode);
			Assert.False(Playlists.Saved);
		}

		[Fact]
		public void CutCopyPasteSignsAndPlaylists()
		{
			Click(Playlists, "Add Playlist");
			TreeNode Other = Playlists.Nodes[1];
			Pick(Playlists, Sign("Welcome"));
			Click(Playlists, "Copy");
			Pick(Playlists, Other);
			Click(Playlists, "Paste");
			Pick(Playlists, Sign("Time"));
			// Cut removes the sign at once, before any paste.
			Click(Playlists, "Cut");
			Assert.Equal("Welcome,Extra", Names(Lobby.Nodes));
			// Pasting with a sign selected is expected to add the pasted sign after it in the same
			// playlist.
			Pick(Playlists, Other.Nodes[0]);
			Click(Playlists, "Paste");
			Assert.Equal("Welcome,Time", Names(Other.Nodes));
			// The copy carries over the media and the 10-second duration.
			Assert.Equal(Img, ((SignNode)Other.Nodes[0]).Media);
			Assert.Equal(10, ((SignNode)Other.Nodes[0]).Duration);
			Assert.Same(Other.Nodes[1], Form.PropertyGrid.SelectedObject);

			Pick(Playlists, Lobby);
			// The cut playlist comes back after Playlist1, with its signs as they were left.
			Click(Playlists, "Cut");
			Assert.Equal("Playlist1", Names(Playlists.Nodes));
			Click(Playlists, "Paste");
			Assert.Equal("Playlist1,Lobby", Names(Playlists.Nodes));
			Assert.Equal("Welcome,Extra", Names(Lobby.Nodes));
		}

		[Fact]
		public void EditPlaylistAndSignPropertiesThenSave()
		{
			Pick(Playlists, Lobby);
			Assert.IsType<PlaylistNode>(Form.PropertyGrid.SelectedObject);
			Set(Form.PropertyGrid, "ShowInfoBar", "Left");
			Assert.False(Playlists.Saved);
			Assert.EndsWith("*", Form.Text);
			Pick(Playlists, Sign("Welcome"));
			Assert.IsType<SignNode>(Form.PropertyGrid.SelectedObject);
			Set(Form.PropertyGrid, "Duration", "30");
			Save();
			string Xml = File.ReadAllText(PlaylistFile("Lobby"));
			// Attribute names are written in lower case.
			Assert.Contains("showinfobar=\"Left\"", Xml);
			Assert.Contains("duration=\"30\"", Xml);
		}

		[Fact]
		public void SavedPlaylistHasWhatThePlayerReads()
		{
			Pick(Playlists, Sign("Welcome"));
			// Sets seven sign properties through their converters, then checks how each one is
			// written to the file.
			foreach (string[] V in new[] { new[] { "TransitionType", "Fade" }, new[] { "StartTime", "08:30" }, new[] { "EndDate", "2031-05-06" },
				new[] { "StartDay", "Tuesday" }, new[] { "InfoBar", "true" }, new[] { "TickerBar", "true" }, new[] { "ForceDuration", "true" } })
				Set(Form.PropertyGrid, V[0], V[1]);
			Pick(Playlists, Lobby);
			Set(Form.PropertyGrid, "ShowTickerBar", "PopupBottom");
			Set(Form.PropertyGrid, "TickerBarColor", "Red");
			// The value holds &, quotes and <, and must read back unchanged after the XML is
			// loaded.
			Set(Form.PropertyGrid, "Screen", "Hall & \"Foyer\" <2>");
			Save();

			XmlDocument D = new XmlDocument();
			D.Load(PlaylistFile("Lobby"));
			XmlElement Root = D.DocumentElement;
			Assert.Equal("playlist", Root.Name);
			Assert.Equal("Lobby", Root.GetAttribute("name"));
			Assert.Equal("Hall & \"Foyer\" <2>", Root.GetAttribute("screen"));
			Assert.Equal("popupbottom", Root.GetAttribute("showtickerbar").ToLower());
			Assert.Equal(Color.Red.ToArgb(), Art.ToColor(Root.GetAttribute("tickerbarcolor"), Color.Black).ToArgb());
			// This attribute is never set here, yet it is expected to be written as true.
			Assert.True(Convert.ToBoolean(Root.GetAttribute("infoclocktwentyfourhour")));
			XmlNodeList Signs = D.GetElementsByTagName("sign");
			Assert.Equal(3, Signs.Count);
			XmlElement W = (XmlElement)Signs[0];
			Assert.Equal("Welcome", W.GetAttribute("name"));
			Assert.Equal(Img, W.GetAttribute("media"));
			Assert.Equal(10, Tools.ToInt(W.GetAttribute("duration")));
			// Any "~Transition" suffix is removed before the value is parsed as the enum.
			Assert.Equal(TransitionTypes.Fade, Enum.Parse(typeof(TransitionTypes), W.GetAttribute("transition").Replace("~Transition", "")));
			Assert.Equal(new TimeSpan(8, 30, 0), Tools.StringToTime(W.GetAttribute("starttime")));
			Assert.Equal(new DateTime(2031, 5, 6), Tools.StringToDate(W.GetAttribute("enddate")));
			Assert.Equal("Tuesday", W.GetAttribute("startday"));
			Assert.Equal("true", W.GetAttribute("tickerbar").ToLower());
			// GetAttribute gives "" when the attribute is absent, so InfoBar set to true is
			// expected to leave no infobar value, unlike tickerbar.
			Assert.Equal("", W.GetAttribute("infobar"));
			Assert.Equal("true", W.GetAttribute("forceduration"));
		}

		/// <summary>
		/// Yes saves Playlist1.xml and closes the form, No closes it without saving, and Cancel
		/// keeps it open with nothing saved.
		/// </summary>
		[Theory]
		[InlineData(DialogResult.Yes, true, true)]
		[InlineData(DialogResult.No, false, true)]
		[InlineData(DialogResult.Cancel, false, false)]
		public void ClosingWithUnsavedChangesAsks(DialogResult Answer, bool Saved, bool Closed)
		{
			Click(Playlists, "Add Playlist");
			Form.Answer = Answer;
			Form.Close();
			// Lets the close run to its end before the checks.
			Application.DoEvents();
			Assert.Equal(1, Form.Asked);
			Assert.Equal(Saved, File.Exists(PlaylistFile("Playlist1")));
			Assert.Equal(Closed, Form.IsDisposed);
		}

		[Fact]
		public void ClosingWhenSavedDoesNotAsk()
		{
			Form.Close();
			Application.DoEvents();
			Assert.Equal(0, Form.Asked);
			Assert.True(Form.IsDisposed);
		}

		[Fact]
		public void AddMediaFilesByPasteAndCopyThem()
		{
			// The source sits in Dir itself, outside Media, so the paste has to copy it in.
			string Outside = Dir + "photo" + Id + ".png";
			MakeImage(Outside);
			StringCollection Files = new StringCollection();
			Files.Add(Outside);
			// The clipboard calls need the test thread to run as STA.
			Clipboard.SetFileDropList(Files);
			Click(Media, "Paste");
			Assert.True(File.Exists(MediaFile("photo" + Id + ".png")));
			Assert.Same(MediaNode("photo" + Id + ".png"), Media.SelectedNode);
			// Pasting an image selects its node and shows the image viewer.
			Assert.True(Form.ImageViewerHolder.Visible);

			Pick(Media, MediaNode(Img));
			Click(Media, "Copy");
			Assert.Equal(new[] { MediaFile(Img) }, Clipboard.GetFileDropList().Cast<string>());
			// Pasted back onto itself and overwritten: nothing to copy, the file stays whole.
			long Length = new FileInfo(MediaFile(Img)).Length;
			// A WinForms timer ticks on this thread while the paste's modal prompt runs. Every 200
			// ms it answers Yes to each open form carrying the prompt's title.
			Timer Yes = new Timer();
			Yes.Interval = 200;
			// ToList takes a copy first, because setting DialogResult closes a modal form and
			// changes OpenForms.
			Yes.Tick += delegate { foreach (Form F in Application.OpenForms.Cast<Form>().Where(F => F.Text == "Teltevex Signage").ToList()) F.DialogResult = DialogResult.Yes; };
			Yes.Start();
			Click(Media, "Paste");
			Yes.Dispose();
			// The file keeps its length and the tree gains no duplicate node.
			Assert.Equal(Length, new FileInfo(MediaFile(Img)).Length);
			Assert.Equal(3, Media.Nodes.Count);
		}

		[Fact]
		public void RenameMediaAndTheSignsFollowButAClashIsCancelled()
		{
			// The new name clashes with the clock file, so the rename is expected to be refused.
			// The image, its node and the saved state all stay as they were.
			Rename(Media, MediaNode(Img), Clock);
			Assert.NotNull(MediaNode(Img));
			Assert.True(File.Exists(MediaFile(Img)) && Playlists.Saved);
			string NewName = "brand" + Id + ".png";
			Rename(Media, MediaNode(Img), NewName);
			Assert.True(File.Exists(MediaFile(NewName)));
			Assert.False(File.Exists(MediaFile(Img)));
			Assert.Equal(NewName, Media.SelectedNode.Text);
			// The sign follows the renamed media, which leaves the playlists unsaved.
			Assert.Equal(NewName, ((SignNode)Sign("Welcome")).Media);
			Assert.False(Playlists.Saved);
		}

		[Fact]
		public void DeleteMediaRemovesItsSignsAndClosesItsViewer()
		{
			// Welcome is picked first so that the property grid shows a sign of the media about to
			// go.
			Pick(Playlists, Sign("Welcome"));
			Pick(Media, MediaNode(Img));
			Assert.True(Form.ImageViewerHolder.Visible);
			Click(Media, "Delete");
			Assert.False(File.Exists(MediaFile(Img)));
			Assert.Null(MediaNode(Img));
			// Every sign that uses the deleted media is removed.
			Assert.Equal("Time,Extra", Names(Lobby.Nodes));
			Assert.Null(Form.PropertyGrid.SelectedObject);
			Assert.False(Form.ImageViewerHolder.Visible);
			Assert.False(Playlists.Saved);

			Pick(Media, MediaNode(Clock));
			Assert.True(Form.MediaEditor.Visible);
			Click(Media, "Delete");
			Assert.False(Form.MediaEditor.Visible);
			Assert.Null(Form.MediaName);
			// Extra stays, because its media file was never in the folder.
			Assert.Equal("Extra", Names(Lobby.Nodes));
		}

		/// <summary>
		/// The picture sits in the middle while it fits the view; zoomed past it, it starts at the
		/// top and scrolls to its bottom edge.
		/// </summary>
		[Fact]
		public void ViewImageWithZoom()
		{
			using (Bitmap B = new Bitmap(400, 300)) B.Save(MediaFile(Img), ImageFormat.Png);
			int Shown = 0, Resized = 0;
			// Counts visibility changes to prove that switching to the second tab shows the media
			// tree.
			Media.VisibleChanged += delegate { Shown++; };
			Form.Tabs.SelectedIndex = 1;
			Application.DoEvents();
			Assert.NotEqual(0, Shown);
			Pick(Media, MediaNode(Img));
			ImageViewer Viewer = Find<ImageViewer>(Form.ImageViewerHolder);
			ScrollControl Scroll = Find<ScrollControl>(Form.ImageViewerHolder);
			Assert.Equal(new Size(400, 300), Viewer.Size);
			IconButton[] Buttons = Form.ImageViewerHolder.Controls.OfType<IconButton>().ToArray();
			MethodInfo OnClick = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
			// Clicks the button showing that icon the given number of times through the protected
			// OnClick, then lets the layout update.
			Action<Tico, int> Zoom = delegate(Tico Button, int Times)
			{
				for (int i = 0; i < Times; i++) OnClick.Invoke(Buttons.Single(B => B.IconName == Button), new object[] { EventArgs.Empty });
				Application.DoEvents();
			};
			Zoom(Tico.ZoomIn, 1);
			// Each step is 20 points: 100 to 120 gives 480x360.
			Assert.Equal(120, Viewer.Zoom);
			Assert.Equal(new Size(480, 360), Viewer.Size);
			// Four more steps reach 200, i.e. 800x600, which is larger than the view, so it starts
			// at the top left.
			Zoom(Tico.ZoomIn, 4);
			Assert.Equal(new Size(800, 600), Viewer.Size);
			Assert.Equal(Point.Empty, Viewer.Location);
			// The huge negative delta scrolls down as far as it can go. The picture's bottom edge
			// should then meet the height of the vertical scrollbar.
			typeof(Control).GetMethod("OnMouseWheel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Scroll, new object[] { new MouseEventArgs(MouseButtons.None, 0, 0, 0, -10000) });
			Assert.Equal(Scroll.Controls.OfType<VScrollBar>().Single().Height, Viewer.Bottom);
			// Six steps down from 200 reach 80, i.e. 320x240, which fits the view and is centred.
			Zoom(Tico.ZoomOut, 6);
			Assert.Equal(new Size(320, 240), Viewer.Size);
			Assert.Equal(new Point((Scroll.Width - 320) / 2, (Scroll.Height - 240) / 2), Viewer.Location);
			Form.ImageViewerHolder.Resize += delegate { Resized++; };
			Form.Width += 40;
			Application.DoEvents();
			Assert.NotEqual(0, Resized);
			// Loading null empties the viewer to Size.Empty.
			Form.ImageViewerHolder.Load(null);
			Assert.Equal(Size.Empty, Viewer.Size);
		}

		/// <summary>
		/// Zoom is clamped to the range 20 to 400: 0 and -40 become 20, and 5000 becomes 400.
		/// </summary>
		[Theory]
		[InlineData(100, 100)]
		[InlineData(0, 20)]
		[InlineData(-40, 20)]
		[InlineData(5000, 400)]
		public void ImageZoomIsKeptInRange(int Zoom, int Expected)
		{
			ImageViewer Viewer = new ImageViewer();
			Viewer.Zoom = Zoom;
			Assert.Equal(Expected, Viewer.Zoom);
		}

		/// <summary>
		/// Each new item's template holds the elements the player's media class of that root reads.
		/// </summary>
		[Theory]
		[InlineData("Create Custom Media", "CustomMedia", "Custom Media1.xml", "Type,Text,Font,FontSize,Position,ForeColor,BackColor,Image,Effect")]
		[InlineData("Add Media Stream", "MediaStream", "Media Stream1.xml", "Url")]
		[InlineData("Create Weather Report", "WeatherMedia", "Weather Report1.xml", "RSSFeed1")]
		[InlineData("Create News Feed", "NewsMedia", "News Feed1.xml", "RSSFeed,BackColor,MaxStories")]
		[InlineData("Create Web Page", "WebMedia", "Web Page1.xml", "Link")]
		[InlineData("Create Time/Date", "TimeDateMedia", "Time Date1.xml", "Style,ShowDate,TwentyFourHour,BackColor,Image")]
		public void CreateAndEditMedia(string Menu, string Root, string File1, string Elements)
		{
			// Each case gives the menu text, the expected root, the first file's name and the
			// child elements in order.
			Click(Media, Menu);
			Assert.True(Form.MediaEditor.Visible);
			XmlDocument D = new XmlDocument();
			D.LoadXml(Form.MediaXml.Text);
			Assert.Equal(Root, D.DocumentElement.Name);
			Assert.Equal(Elements, string.Join(",", D.DocumentElement.ChildNodes.Cast<XmlNode>().Select(N => N.Name)));

			// The first save writes the editor's text verbatim to a file named after the kind of
			// item with a 1.
			Form.MediaSave.PerformClick();
			Assert.Equal(Form.MediaXml.Text, File.ReadAllText(MediaFile(File1)));
			Assert.Same(MediaNode(File1), Media.SelectedNode);

			Form.MediaXml.Text = Form.MediaXml.Text.Replace("</" + Root, "<!-- edited --></" + Root);
			Form.MediaSave.PerformClick();
			Assert.Contains("edited", File.ReadAllText(MediaFile(File1)));
			// Three files means the second save overwrote the same file instead of adding a new
			// one.
			Assert.Equal(3, Directory.GetFiles(Dir + "Media").Length);

			// Clearing the text and then picking the node reloads it from the file.
			Form.MediaXml.Text = "";
			Pick(Media, MediaNode(File1));
			Assert.Equal(File1, Form.MediaName);
			Assert.Contains("edited", Form.MediaXml.Text);
		}

		[Theory]
		[InlineData("London", "London Weather1.xml", "WeatherMedia", "RSSFeed1")]
		[InlineData("Europe", "Europe Weather1.xml", "WeatherMedia", "RSSFeed5")]
		[InlineData("BBC News", "BBC News News1.xml", "NewsMedia", "RSSFeed")]
		[InlineData("Sky News", "Sky News Stream1.xml", "MediaStream", "Url")]
		public void PresetsWriteAndOpenTheirFile(string Preset, string File1, string Root, string Feed)
		{
			// A preset writes its file at once, with no Save, and opens it in the media editor.
			Click(Media, Preset);
			XmlDocument D = new XmlDocument();
			D.Load(MediaFile(File1));
			Assert.Equal(Root, D.DocumentElement.Name);
			// The feed element must hold an address containing "://".
			Assert.Contains("://", D.DocumentElement[Feed].InnerText);
			Assert.Same(MediaNode(File1), Media.SelectedNode);
			Assert.Equal(File1, Form.MediaName);
			Assert.Equal(File.ReadAllText(MediaFile(File1)), Form.MediaXml.Text);
		}
	}
}
