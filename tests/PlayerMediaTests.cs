/*
 * Tests every sign type through the player's own viewer and holder controls, and checks both what
 * they draw and when they raise Ended. Media files and playlists are written into a fresh content
 * folder under the temp path. Feeds come from an HttpListener on a free loopback port, which
 * serves bytes the test registers and counts every request. Play hosts a viewer on a borderless
 * form, pumps UI messages until Ended fires, and returns the elapsed seconds for each test to
 * check against a range. The constructor and Dispose save and restore the shared AppSettings,
 * Playlists and SignageClient state, which is why the class sits in the AppSettings collection.
 */
extern alias player;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Timer = System.Threading.Timer;
using player::Teltevex.Signage;
using player::Teltevex.Signage.News;
using player::Teltevex.Signage.Players;
using player::Teltevex.Signage.Signs;
using player::Teltevex.Signage.TimeDate;
using player::Teltevex.Signage.Weather;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.User;
using Xunit;

namespace Teltevex.Tests
{
	/// <summary>
	/// Every sign type through the player's viewers and holders, which play and end so the player
	/// moves on; feeds read, cached and drawn; the bars; transitions. Feeds come from 127.0.0.1.
	/// </summary>
	[Collection("AppSettings")]
	public class PlayerMediaTests : IDisposable
	{
		private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
		private const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;
		/// <summary>
		/// Four 10-pixel stripes give a 40x10 PNG whose colour at a given pixel shows how the image
		/// was scaled or offset.
		/// </summary>
		private static readonly Color[] Stripes = { Color.Red, Color.Lime, Color.Blue, Color.Yellow };

		private readonly string Temp = Path.Combine(Path.GetTempPath(), "PlayerMedia" + Guid.NewGuid().ToString("N"));
		private readonly string Content, MediaFolder, CacheFolder, OldContent;
		private readonly bool WasTemp, OldTransitions;
		/// <summary>
		/// Stays null until the first Serve call starts the listener; Dispose closes it only if it
		/// was started.
		/// </summary>
		private HttpListener Server = null;
		private string Address;
		/// <summary>
		/// Raised by the listener thread for every request, 404s included, and read by tests once
		/// their loads have returned.
		/// </summary>
		private int Hits = 0;
		/// <summary>
		/// Keyed by the URL path without its leading slash; locked because the listener thread
		/// reads it while the test thread adds to it.
		/// </summary>
		private readonly Dictionary<string, byte[]> Served = new Dictionary<string, byte[]>();

		public PlayerMediaTests()
		{
			Content = Path.Combine(Temp, "content") + Path.DirectorySeparatorChar;
			MediaFolder = Directory.CreateDirectory(Content + "Media").FullName + Path.DirectorySeparatorChar;
			CacheFolder = Directory.CreateDirectory(Content + "FeedCache").FullName + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Content + "Playlists");
			OldContent = AppSettings.ContentFolder;
			WasTemp = AppSettings.IsTempContent;
			OldTransitions = AppSettings.Transitions;
			// Unlike the form tests, this sets the folder itself rather than a temp folder;
			// Dispose restores it in whichever of the two ways it was held.
			AppSettings.ContentFolder = Content;
			// Clears SignageClient's cached folder paths so they are worked out again from the new
			// content folder.
			ResetFolders();
			Playlists.Clear();
			// Forces the playlist named P, which is the name LoadPlaylist always writes.
			Playlists.PlaylistForce = "P";
			Reg.Write(@"Signage\LastUpdate", DateTime.Now.DateTimeToString());
		}

		public void Dispose()
		{
			if (Server != null) Server.Close();
			// The watcher field is read, disposed and cleared while holding the same lock object
			// as Playlists' type.
			lock (typeof(Playlists))
			{
				FileSystemWatcher W = (FileSystemWatcher)typeof(Playlists).GetField("FSW", Hidden).GetValue(null);
				if (W != null) W.Dispose();
				typeof(Playlists).GetField("FSW", Hidden).SetValue(null, null);
			}
			Playlists.Clear();
			Playlists.PlaylistForce = null;
			AppSettings.Transitions = OldTransitions;
			if (WasTemp) AppSettings.SetTempContentFolder(OldContent); else AppSettings.ContentFolder = OldContent;
			ResetFolders();
			// An IOException here is ignored, so a file still held open does not fail the test on
			// cleanup.
			try { Directory.Delete(Temp, true); } catch (IOException) { }
		}

		#region Helpers

		private static void ResetFolders()
		{
			foreach (string Name in new[] { "MyPlaylistsFolder", "MyMediaFolder", "MyFeedCacheFolder" }) typeof(SignageClient).GetField(Name, Hidden).SetValue(null, null);
		}

		// Handles the UI messages (the viewers' Invoke calls) until Done or 8 s have passed.
		private static bool Pump(Func<bool> Done)
		{
			// Checks Done before each pass and sleeps 20 ms between passes; the last call to Done
			// after the deadline gives the result, so a condition met just in time still counts.
			for (DateTime End = DateTime.Now.AddSeconds(8); !Done() && DateTime.Now < End; Thread.Sleep(20)) Application.DoEvents();
			return Done();
		}

		private static Form Host(Control Viewer, int Width, int Height)
		{
			// ClientSize, not Size, so the viewer gets the full Width by Height area without a
			// border.
			Form F = new Form { FormBorderStyle = FormBorderStyle.None, ClientSize = new Size(Width, Height) };
			Viewer.Bounds = new Rectangle(0, 0, Width, Height);
			// Hidden before it is added, so it only appears when Play calls SetVisible after
			// Start, as the player does.
			Viewer.Visible = false;
			F.Controls.Add(Viewer);
			F.Show();
			Application.DoEvents();
			return F;
		}

		/// <summary>
		/// Shows the viewer once Start has loaded it, as the player does; gives the seconds until
		/// it raised Ended, or -1. Its timers stop before the form goes: they would Invoke on it.
		/// </summary>
		private static double Play(SignViewer Viewer, Action<EventHandler> OnEnded, Action Start, Action WhileShown = null)
		{
			using (Form F = Host(Viewer, 400, 300))
			{
				bool Ended = false;
				// OnEnded adds the handler to the control's own Ended event, since each viewer
				// type declares its own.
				OnEnded(delegate { Ended = true; });
				// The clock starts before Start, so load and download time count toward the
				// seconds returned.
				DateTime Begin = DateTime.Now;
				Start();
				Viewer.SetVisible(true);
				// WhileShown runs on every pass before Ended is checked, so tests can capture a
				// frame while the viewer plays.
				bool Done = Pump(delegate { if (WhileShown != null) WhileShown(); return Ended; });
				// Only System.Threading.Timer fields found through the viewer's runtime type are
				// disposed, because this file aliases Timer to that class; they must stop before
				// the form is disposed.
				foreach (FieldInfo T in Viewer.GetType().GetFields(Field)) if (T.GetValue(Viewer) is Timer) ((Timer)T.GetValue(Viewer)).Dispose();
				return Done ? (DateTime.Now - Begin).TotalSeconds : -1;
			}
		}

		/// <summary>
		/// Draws the control over an old frame (magenta), as Mono's kept back buffer holds one.
		/// </summary>
		private static Bitmap Render(Control C)
		{
			Bitmap B = new Bitmap(C.Width, C.Height);
			// Unpainted pixels stay magenta, so a control that leaves part of its area undrawn
			// shows up in pixel counts.
			using (Graphics G = Graphics.FromImage(B)) G.Clear(Color.Magenta);
			C.DrawToBitmap(B, new Rectangle(0, 0, C.Width, C.Height));
			return B;
		}

		private static int Count(Bitmap B, Rectangle Area, Func<Color, bool> Test)
		{
			int N = 0;
			// Area must lie inside the bitmap, or GetPixel throws.
			for (int x = Area.Left; x < Area.Right; x++) for (int y = Area.Top; y < Area.Bottom; y++) if (Test(B.GetPixel(x, y))) N++;
			return N;
		}

		private static bool Same(Color A, Color B)
		{
			return A.ToArgb() == B.ToArgb();
		}

		private static object Get(object Owner, string Name)
		{
			// Walks up the base types until a private instance field of that name is found; if no
			// type has it, T becomes null and the next GetField call throws
			// NullReferenceException.
			for (Type T = Owner.GetType(); ; T = T.BaseType)
			{
				FieldInfo F = T.GetField(Name, Field);
				if (F != null) return F.GetValue(Owner);
			}
		}

		private string Media(string Name, object Data)
		{
			// A byte array is written unchanged; anything else is cast to string and written as
			// UTF-8.
			File.WriteAllBytes(MediaFolder + Name, Data as byte[] ?? Encoding.UTF8.GetBytes((string)Data));
			// Returns the bare name so calls can nest, as in NewSign(Media(...)).
			return Name;
		}

		private static Sign NewSign(string Media, string Extra = "")
		{
			XmlDocument D = new XmlDocument();
			// The sign's name is the file name without its extension, and Extra is added as raw
			// attributes, such as duration or transition.
			D.LoadXml("<sign name=\"" + Path.GetFileNameWithoutExtension(Media) + "\" media=\"" + Media + "\" " + Extra + " />");
			return new Sign(D.DocumentElement);
		}

		private void LoadPlaylist(string Attributes, string Signs)
		{
			// Always named P, to match the PlaylistForce set in the constructor; clearing before
			// Load drops the playlist from the previous call.
			File.WriteAllText(Path.Combine(Content, "Playlists", "P.xml"), "<playlist name=\"P\" " + Attributes + ">" + Signs + "</playlist>");
			Playlists.Clear();
			Playlists.Load(null);
		}

		// Serves Body (null: 404) at Name from 127.0.0.1 and gives its address.
		private string Serve(string Name, byte[] Body)
		{
			if (Server == null)
			{
				// Binding to port 0 makes the system pick a free port; the port is read and
				// released, then the HttpListener takes it for its prefix.
				TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
				Free.Start();
				Address = "http://127.0.0.1:" + ((IPEndPoint)Free.LocalEndpoint).Port + "/";
				Free.Stop();
				Server = new HttpListener();
				Server.Prefixes.Add(Address);
				Server.Start();
				new Thread(delegate()
				{
					try
					{
						// GetContext blocks for each request, and each response is closed after it
						// is written; once Dispose closes the listener, GetContext throws and the
						// catch ends the thread.
						for (HttpListenerContext C; (C = Server.GetContext()) != null; C.Response.Close())
						{
							Interlocked.Increment(ref Hits);
							byte[] Found;
							// Substring(1) strips the leading slash, so "/bbc.xml" finds the body
							// registered as "bbc.xml".
							lock (Served) Served.TryGetValue(C.Request.Url.AbsolutePath.Substring(1), out Found);
							// A name registered with a null body, or one never registered, gets a
							// 404 and still counts as a hit.
							if (Found == null) C.Response.StatusCode = 404; else C.Response.OutputStream.Write(Found, 0, Found.Length);
						}
					}
					catch (Exception) { }
				}) { IsBackground = true }.Start();
			}
			lock (Served) Served[Name] = Body;
			return Address + Name;
		}

		private static byte[] Png(int StripeWidth, params Color[] Colors)
		{
			using (Bitmap B = new Bitmap(StripeWidth * Colors.Length, 10))
			using (MemoryStream M = new MemoryStream())
			{
				// x / StripeWidth picks the stripe, so with width 10, pixels 0–9 are the first
				// colour and pixels 10–19 the second.
				for (int x = 0; x < B.Width; x++) for (int y = 0; y < B.Height; y++) B.SetPixel(x, y, Colors[x / StripeWidth]);
				B.Save(M, ImageFormat.Png);
				return M.ToArray();
			}
		}

		// Text as ASCII, numbers little-endian (negated: big-endian), bytes as they are.
		private static byte[] Join(params object[] Parts)
		{
			MemoryStream M = new MemoryStream();
			foreach (object Part in Parts)
			{
				// Any part that is not a byte array or a string is cast to int, so other types
				// throw InvalidCastException.
				byte[] Bytes = Part as byte[] ?? (Part is string ? Encoding.ASCII.GetBytes((string)Part) : BitConverter.GetBytes(Math.Abs((int)Part)));
				// A negative int is written from its absolute value in reversed byte order; Mov
				// uses this for the big-endian fields a movie needs.
				if (Part is int && (int)Part < 0) Array.Reverse(Bytes);
				M.Write(Bytes, 0, Bytes.Length);
			}
			return M.ToArray();
		}

		// An AVI of Frames of 50 ms; a movie with only ftyp and moov/mvhd; a SWF at 20 frames a
		// second, with Command as an fscommand in frame 2.
		private static byte[] Avi(int Frames)
		{
			// Fourteen ints make a 56-byte header; the first is 50000 microseconds, the 50 ms a
			// frame, so Avi(20) lasts 20 × 50 ms = 1 s.
			byte[] Header = Join(50000, 0, 0, 0, Frames, 0, 1, 0, 320, 240, 0, 0, 0, 0);
			byte[] List = Join("hdrl", "avih", Header.Length, Header);
			// The RIFF size covers "AVI ", "LIST", the list's size field and the list: 4 + 4 + 4 +
			// List.Length; with a 68-byte list that is 80.
			return Join("RIFF", List.Length + 12, "AVI ", "LIST", List.Length, List);
		}

		private static byte[] Mov(int TimeScale, int Duration)
		{
			// Five ints plus 80 zero bytes make a 100-byte mvhd body, with time scale and duration
			// big-endian; Mov(600, 480) lasts 480 / 600 = 0.8 s.
			byte[] Mvhd = Join(0, 0, 0, -TimeScale, -Duration, new byte[80]);
			// The ftyp box is 20 bytes: a 4-byte size, the 8 bytes "ftypqt  ", a 4-byte zero and
			// "qt  ". The moov size is mvhd + 16 because it adds moov's own size and name to
			// mvhd's 8-byte header.
			return Join(-20, "ftypqt  ", 0, "qt  ", -(Mvhd.Length + 16), "moov", -(Mvhd.Length + 8), "mvhd", Mvhd);
		}

		private static byte[] Swf(bool Compressed, int Frames, string Command)
		{
			MemoryStream Tags = new MemoryStream();
			for (int i = 0; i < Frames; i++)
			{
				// The command goes only into the third frame (i == 2), so movies with fewer than
				// three frames never carry it.
				if (i == 2 && Command != null)
				{
					byte[] Url = Join("FSCommand:" + Command, new byte[2]);
					byte[] Action = Join(new byte[] { 0x83, (byte)Url.Length, 0 }, Url, new byte[1]);
					Tags.Write(Join(new byte[] { (byte)Action.Length, 12 >> 2 }, Action), 0, Action.Length + 2);
				}
				Tags.Write(new byte[] { 0x40, 0 }, 0, 2);
			}
			// Holds frame rate 20 and a two-byte little-endian frame count, so at most 65535
			// frames; Swf(…, 20, …) lasts one second.
			byte[] Body = Join(new byte[] { 0, 0, 20, (byte)Frames, (byte)(Frames >> 8) }, Tags.ToArray(), new byte[2]);
			// The length after the signature counts the 8 header bytes plus the uncompressed body.
			if (!Compressed) return Join("FWS\x06", 8 + Body.Length, Body);
			MemoryStream Packed = new MemoryStream();
			using (DeflateStream Deflater = new DeflateStream(Packed, CompressionMode.Compress, true)) Deflater.Write(Body, 0, Body.Length);
			// DeflateStream writes raw deflate, so the two bytes put in front supply the zlib
			// header; the length field still gives the uncompressed size.
			return Join("CWS\x06", 8 + Body.Length, new byte[] { 0x78, 0x9c }, Packed.ToArray());
		}

		#endregion

		#region Signs and viewers

		[Theory]
		[InlineData("p.JPG", "", SignTypes.Image)]
		[InlineData("v.wmv", "", SignTypes.WMVideo)]
		[InlineData("m.MOV", "", SignTypes.QTVideo)]
		[InlineData("f.swf", "", SignTypes.Flash)]
		[InlineData("c.xml", "<custommedia><type>TextEffect</type></custommedia>", SignTypes.TextEffect)]
		[InlineData("b.xml", "<webmedia/>", SignTypes.Web)]
		[InlineData("s.xml", "<mediastream/>", SignTypes.MediaStream)]
		[InlineData("u.xml", "<unknown/>", SignTypes.None)]
		public void SignTypeComesFromTheMedia(string File1, string Xml, SignTypes Expected)
		{
			// Files with an extension-based type are never written; only .xml media is read, and
			// its root element decides the type.
			if (Xml != "") Media(File1, Xml);
			// The .JPG and .MOV cases show that extensions match regardless of case.
			Assert.Equal(Expected, NewSign(File1).SignType);
		}

		[Theory]
		[InlineData("true", 0)]
		[InlineData("false", 1)]
		public void ImageSignsAreStretchedOrCoverTheArea(string Stretch, int Stripe)
		{
			// Png(10, Stripes) is 40x10; stretched into 100x100, pixel x 10 maps to source x 4,
			// the red stripe 0.
			Sign S = NewSign(Media("stripes.png", Png(10, Stripes)), "stretchimage=\"" + Stretch + "\"");
			using (Picture P = new Picture(false) { Size = new Size(100, 100) })
			{
				// Assigned on their own, as the player does, since Picture does not read the sign.
				P.CurrentImage = S.GetImage();
				P.StretchImage = S.StretchImage;
				// Covering, the 40x10 image is drawn 400 wide from x -150.
				Assert.True(Same(Stripes[Stripe], Render(P).GetPixel(10, 50)));
			}
		}

		[Fact]
		public void TextEffectSignShowsItsLinesAndEnds()
		{
			// &#13; splits the text into two lines; the parts after ~ in effect and position are
			// part of the values the viewer accepts.
			Sign S = NewSign(Media("fx.xml", "<custommedia><type>TextEffect</type><text>Hello&#13;World</text><effect>Fade~Effect</effect><forecolor>Yellow</forecolor><backcolor>Navy</backcolor><position>Top~Position</position></custommedia>"), "duration=\"1\"");
			Effect E = new Effect();
			bool Shown = false, OffUi = false;
			// Its ticks change the line and font that its paints use, and raise Ended: on the UI thread.
			E.Ended += delegate { OffUi |= E.InvokeRequired; };
			// The effect starts once shown; a duration under 2 s is raised to 2.
			Assert.InRange(Play(E, H => E.Ended += H, delegate { E.AddTextEffect((CustomMedia)S.GetMedia(), S.Duration); E.SetVisible(true); E.StartEffect(); }, delegate
			{
				Bitmap B = Render(E);
				// Navy at the corner shows the background; any yellow in the top 100 rows shows a
				// line drawn at the Top position.
				Shown |= Same(B.GetPixel(1, 1), Color.Navy) && Count(B, new Rectangle(0, 0, 400, 100), C => Same(C, Color.Yellow)) > 0;
			}), 1.8, 5);
			Assert.True(Shown);
			// InvokeRequired inside Ended would mean it was raised from a timer thread instead of
			// the UI thread.
			Assert.False(OffUi);
		}

		[Fact]
		public void TimeDateSignDrawsItsClockAndEnds()
		{
			Sign S = NewSign(Media("td.xml", "<timedatemedia><style>Analog~Style</style><backcolor>Green</backcolor><showdate>false</showdate></timedatemedia>"), "duration=\"1\"");
			TimeDateViewer V = new TimeDateViewer();
			Bitmap B = null;
			// Only the first frame drawn is kept; with a duration of 1, the lower bound of 1.8 s
			// checks the viewer held its sign about 2 s.
			Assert.InRange(Play(V, H => V.Ended += H, () => V.Load((TimeDateMedia)S.GetMedia(), S.Duration), () => B = B ?? Render(V)), 1.8, 5);
			// The corner shows the media's Green background; the 100x100 centre of the 400x300
			// area must have over 1000 other pixels, which is where the face and hands are drawn.
			Assert.True(Same(Color.Green, B.GetPixel(2, 2)));
			Assert.True(Count(B, new Rectangle(150, 100, 100, 100), C => !Same(C, Color.Green)) > 1000);
		}

		[Theory]
		[InlineData("analog", true)]
		[InlineData("Digital", true)]
		[InlineData("simple", true)]
		[InlineData("Flip~Style", false)]
		public void ClockStylesDrawOnlyKnownStyles(string Style, bool Draws)
		{
			using (Bitmap B = new Bitmap(200, 100))
			using (Graphics G = Graphics.FromImage(B))
			{
				// The bitmap starts fully transparent, so any pixel with alpha above zero shows
				// the style drew something; names match regardless of case, and an unknown style
				// draws nothing.
				TimeDateViewer.DrawTimeDate(G, new Rectangle(0, 0, 200, 100), Style, true, false);
				Assert.Equal(Draws, Count(B, new Rectangle(0, 0, 200, 100), C => C.A > 0) > 0);
			}
		}

		[Fact]
		public void ClockSignDrawsTheWallClock()
		{
			Assert.Equal(SignTypes.Clock, NewSign(Media("ck.xml", "<custommedia><type>Clock</type></custommedia>")).SignType);
			using (Clock C = new Clock { Size = new Size(400, 400) })
			{
				Bitmap B = Render(C);
				// In the centre area, over 1000 strongly red pixels and over 1000 near-white
				// pixels must both appear for the wall clock to count as drawn.
				Assert.True(Count(B, new Rectangle(100, 50, 200, 300), P => P.R > 150 && P.G < 60 && P.B < 60) > 1000);
				Assert.True(Count(B, new Rectangle(100, 50, 200, 300), P => P.R > 180 && P.G > 180 && P.B > 180) > 1000);
			}
		}

		#endregion

		#region Weather

		/// <summary>
		/// Four items: a repeated Monday that the viewer must drop, a day with only a max and one
		/// with only a negative min, to cover partial and signed temperatures.
		/// </summary>
		private const string BbcFeed = "<rss><channel><title>BBC - Weather Centre - Forecast for London, United Kingdom</title>"
			+ "<item><title>Monday: Sunny, Max Temp: 20°C (68°F), Min Temp: 10°C (50°F)</title><description>Max Temp: 20°C (68°F), Min Temp: 10°C (50°F), Wind Direction: SW, Wind Speed: 8mph, Sunrise: 06:30 BST, Sunset: 19:32 BST</description></item>"
			+ "<item><title>Tuesday: Heavy Rain, Max Temp: 14°C (57°F)</title><description>Max Temp: 14°C (57°F)</description></item>"
			+ "<item><title>Monday: Again, Max Temp: 1°C (34°F)</title><description/></item>"
			+ "<item><title>Wednesday: Snow, Min Temp: -3°C (27°F)</title><description>Min Temp: -3°C (27°F)</description></item></channel></rss>";

		private static string Titles(Control V, string List)
		{
			List<string> Titles = new List<string>();
			// Reads the private ArrayList by name and each entry's public Title field, and puts
			// the viewer's own Title in front, giving "Title: a,b,c".
			foreach (object Item in (ArrayList)Get(V, List)) Titles.Add((string)Item.GetType().GetField("Title").GetValue(Item));
			return Get(V, "Title") + ": " + string.Join(",", Titles);
		}

		[Fact]
		public void WeatherFeedIsDownloadedCachedDrawnAndEnds()
		{
			string Url = Serve("bbc.xml", Encoding.UTF8.GetBytes(BbcFeed));
			// Spaces around the address and a second, empty rssfeed check that GetFeed returns the
			// first address trimmed.
			Sign S = NewSign(Media("Town1.xml", "<weathermedia><rssfeed> " + Url + " </rssfeed><rssfeed/></weathermedia>"), "duration=\"1\"");
			WeatherMedia M = (WeatherMedia)S.GetMedia();
			string Feed = M.GetFeed(), Days = null;
			WeatherViewer V = new WeatherViewer(false);
			Bitmap B = null;
			// As the player names it: the media's name and index (Town10); the name's digits are added.
			Assert.InRange(Play(V, H => V.Ended += H, () => V.LoadFeed(M.Name + M.Index, Feed, S.Duration), delegate
			{
				// Like the frame, the day list is captured once while the viewer is shown, since
				// Play tears the viewer down afterwards.
				Days = Days ?? Titles(V, "Days");
				B = B ?? Render(V);
			}), 0.9, 3);
			Assert.Equal(Url, Feed);
			Assert.True(File.Exists(CacheFolder + "WeatherFeed_Town1010.xml"));
			// The BBC title is cut to the place after "Forecast for", and the second Monday is
			// left out.
			Assert.Equal("London, United Kingdom: Monday,Tuesday,Wednesday", Days);
			// More than 20 pixels of that orange in the top strip show the heading was drawn; the
			// corner stays black as the background.
			Assert.True(Count(B, new Rectangle(0, 0, 300, 20), C => Same(C, Color.FromArgb(255, 197, 0))) > 20);
			Assert.True(Same(Color.Black, B.GetPixel(399, 299)));
			// North-east lies between north (270) and east (0); a day without wind has its picture
			// centred in a slot wider than the picture's.
			Assert.Equal(315, typeof(WeatherViewer).GetMethod("GetWindAngle", Field).Invoke(V, new object[] { "NE" }));
			using (Bitmap Slot = new Bitmap(300, 100))
			using (Graphics G = Graphics.FromImage(Slot))
			{
				// The heavy-rain picture is replaced by a 10x10 red PNG so its position can be
				// read back from the slot.
				typeof(WeatherViewer).GetField("HeavyRain", Field).SetValue(V, new Bitmap(new MemoryStream(Png(10, Color.Red))));
				// Days[1] is Tuesday, whose overview is Heavy Rain; drawn into a 300x100 slot, its
				// centre pixel (150, 50) must be red.
				typeof(WeatherViewer).GetMethod("RenderSymbol", Field).Invoke(V, new object[] { G, new Rectangle(0, 0, 300, 100), ((ArrayList)Get(V, "Days"))[1] });
				Assert.True(Same(Color.Red, Slot.GetPixel(150, 50)));
			}
		}

		[Theory]
		[InlineData(null, false, 0, "BBC London, United Kingdom")]
		[InlineData(null, true, 1, "BBC London, United Kingdom")]
		[InlineData("http://rss.weatherbug.com/w", false, 0, "WeatherBug Ames, IA")]
		[InlineData("http://a12345.api.wxbug.net/w", false, 0, "WXBug BBC - Weather Centre - Forecast for London, United Kingdom")]
		[InlineData("http://api.wxbug.net/w", false, 0, "BBC London, United Kingdom")]
		[InlineData("no address", false, 0, "BBC London, United Kingdom")]
		public void CachedWeatherIsUsedWhenFreshOrWhenTheDownloadFailsInTheHostsLayout(string Url, bool Stale, int Requests, string Layout)
		{
			// The added Current Conditions item is where the WeatherBug layout takes its "Ames,
			// IA" title from.
			string Cache = CacheFolder + "WeatherFeed_Cached.xml", Feed = BbcFeed.Replace("</channel>", "<item><title>Current Conditions from Ames, IA</title></item></channel>");
			File.WriteAllText(Cache, Feed);
			// Three hours old makes the cache stale, so the viewer downloads from the local
			// server, gets a 404, and falls back to the cached file; a fresh cache gives zero
			// requests.
			if (Stale) File.SetLastWriteTime(Cache, DateTime.Now.AddHours(-3));
			IWebProxy OldProxy = WebRequest.DefaultWebProxy;
			// Should a fresh cache be fetched after all, the request goes nowhere.
			if (Url != null) WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
			try
			{
				using (WeatherViewer V = new WeatherViewer(false))
				{
					// A 30-second duration and a null Url case serve a 404 from the local server;
					// the Url cases show the host alone picking the layout: weatherbug.com gives
					// WeatherBug, a prefixed api.wxbug.net host gives WXBug, and a bare
					// api.wxbug.net or text that is not an address falls back to BBC.
					V.LoadFeed("Cached", Url ?? Serve("missing.xml", null), 30);
					Assert.Equal(Layout, Get(V, "MyWeatherType") + " " + Get(V, "Title"));
				}
			}
			finally
			{
				WebRequest.DefaultWebProxy = OldProxy;
			}
			// Only requests that reach the local listener are counted; those sent through the dead
			// proxy are not.
			Assert.Equal(Requests, Hits);
			// Neither a failed download nor a fresh use rewrites the cache file.
			Assert.Equal(Feed, File.ReadAllText(Cache));
		}

		[Theory]
		[InlineData(WeatherTypes.BBC, "Monday: Sunny, Max Temp: 20°C (68°F), Min Temp: 10°C (50°F)",
			"Max Temp: 20°C (68°F), Min Temp: 10°C (50°F), Wind Direction: SW, Wind Speed: 8mph, Humidity: 50%, Sunrise: 06:30 BST, Sunset: 19:32 BST",
			"Monday|Sunny|20°C 20 68°F|10°C 10 50°F|SW 8mph|50%|19:32:00 True|False")]
		[InlineData(WeatherTypes.WeatherBug, "Current Conditions from Ames, IA",
			"<img src=\"c.gif\"><b>Partly Cloudy</b><br><b>Temperature:</b>&nbsp;65&deg;F&nbsp;18&deg;C<br><b>Humidity:</b>&nbsp;35&nbsp;%<br><b>Wind Speed:</b>&nbsp;8&nbsp;mph&nbsp;SW<br>",
			"Current Conditions|Partly Cloudy|18 °C 18 65°F 18°C| 10 |SW 8mph|35 %||{night}")]
		[InlineData(WeatherTypes.WeatherBug, "Current Conditions from Ames, IA",
			"<b>Fair</b><br><b>Temperature:</b>&nbsp;65&deg;F&nbsp;18&deg;C<br><b>Wind Speed:</b>&nbsp;SW&nbsp;8mph<br><b>Humidity:</b>&nbsp;35.42&nbsp;%<br>",
			"Current Conditions|Fair|18 °C 18 65°F 18°C| 10 |SW 8mph|35.42 %||{night}")]
		[InlineData(WeatherTypes.WeatherBug, "Forecast for Tuesday Night",
			"<font>Mostly Cloudy and Mild. Lows around lower 60s. South west winds 5 to 10 mph.</font>",
			"Tuesday Night|Mostly Cloudy and Mild| 20 |17 °C 17 62 °F|SW 10mph|||True")]
		[InlineData(WeatherTypes.WXBug, "Live Conditions from Ames",
			"<b>Sunny</b><br /><b>Temperature:</b> 65&nbsp;<br /><b>Humidity:</b> 40%&nbsp;<br /><b>Wind Speed:</b> 8 mph SW&nbsp;",
			"Ames|Sunny|18 °C 18 65| 10 |SW 8mph|40%||False")]
		[InlineData(WeatherTypes.WXBug, "Wednesday's Forecast",
			"<b>Mostly Cloudy. Highs in the upper 70s. Lows in the mid 50s. West winds 5 to 10 mph.</b>",
			"Wednesday|Mostly Cloudy|26 °C 26 78 °F|13 °C 13 55 °F|W 10mph|||False")]
		public void WeatherItemsAreReadByTheirLayout(WeatherTypes Type, string Title, string Description, string Expected)
		{
			XmlDocument D = new XmlDocument();
			XmlElement Item = D.CreateElement("item");
			Item.AppendChild(D.CreateElement("title")).InnerText = Title;
			Item.AppendChild(D.CreateElement("description")).InnerText = Description;
			WeatherDay W = new WeatherDay(Item, Type);
			// Current conditions are night from 20:00 to 08:59.
			string Night = (DateTime.Now.Hour >= 20 || DateTime.Now.Hour <= 8).ToString();
			// Read as: title|overview|max in three forms|min in three forms|wind|humidity|sunset
			// and found flag|night. Forecast words turn into numbers: "upper 70s" gives 78 °F,
			// which is 26 °C; "mid 50s" gives 55 °F (13 °C); "lower 60s" gives 62 °F (17 °C); "5
			// to 10 mph" gives 10mph.
			Assert.Equal(Expected.Replace("{night}", Night), W.Title + "|" + W.Overview + "|" + W.MaxTemp + " " + W.MaxTempC + " " + W.MaxTempF
				+ "|" + W.MinTemp + " " + W.MinTempC + " " + W.MinTempF + "|" + W.WindDirection + " " + W.WindSpeed + "|" + W.Humidity
				+ "|" + (W.SunFound ? W.Sunset + " " + W.SunFound : "") + "|" + W.IsNight);
		}

		#endregion

		#region News

		private static string NewsFeed(string Image)
		{
			// Items are in ascending date order and four in number, so a limit of three drops the
			// last; Bridge's description carries an escaped img tag pointing at Image.
			return "<rss><channel><title>Local News</title>"
				+ "<item><title>Oldest</title><pubDate>Mon, 01 Jan 2024 10:00:00 GMT</pubDate><description>Old text.</description></item>"
				+ "<item><title>Bridge</title><pubDate>Tue, 02 Jan 2024 10:00:00 GMT</pubDate><description>&lt;img src=\"" + Image + "\" /&gt;Reopened.</description></item>"
				+ "<item><title>Library</title><pubDate>Wed, 03 Jan 2024 10:00:00 GMT</pubDate><description>Open late.</description></item>"
				+ "<item><title>Beyond the limit</title><pubDate>Thu, 04 Jan 2024 10:00:00 GMT</pubDate></item></channel></rss>";
		}

		[Fact]
		public void NewsFeedIsDownloadedCachedSortedWithImagesAndEnds()
		{
			// The story picture is a 20x10 blue PNG served next to the feed, so blue pixels in the
			// frame show it was fetched and drawn.
			string Url = Serve("news.rss", Encoding.UTF8.GetBytes(NewsFeed(Serve("story.png", Png(20, Color.Blue)))));
			// The maxstories value of 3 limits the stories; Maroon is the background handed to
			// LoadFeed.
			Sign S = NewSign(Media("Local.xml", "<newsmedia><rssfeed>" + Url + "</rssfeed><backcolor>Maroon</backcolor><maxstories>3</maxstories></newsmedia>"), "duration=\"1\"");
			NewsMedia M = (NewsMedia)S.GetMedia();
			NewsViewer V = new NewsViewer(false);
			string Stories = null;
			Bitmap B = null;
			Assert.InRange(Play(V, H => V.Ended += H, () => V.LoadFeed(M.Name, M.GetFeed(), M.BackColor, M.MaxStories, S.Duration), delegate
			{
				Stories = Stories ?? Titles(V, "Stories");
				B = B ?? Render(V);
			}), 0.9, 3);
			// Unlike weather, the news cache is named from the media name alone.
			Assert.True(File.Exists(CacheFolder + "NewsFeed_Local.xml"));
			// The first three items, newest first; the bridge's picture is in its card.
			Assert.Equal("Local News: Library,Bridge,Oldest", Stories);
			// Over 100 blue pixels show Bridge's 20x10 picture drawn at its size or larger.
			Assert.True(Count(B, new Rectangle(0, 0, 400, 300), C => Same(C, Color.Blue)) > 100);
			Assert.True(Same(Color.Black, B.GetPixel(399, 299)));
			// Lines cut by break tokens stop at the height allowed, as wrapped lines do.
			using (Bitmap T = new Bitmap(200, 300))
			using (Graphics G = Graphics.FromImage(T))
			{
				bool Fitted = true;
				string Lines = "a \n b \n c \n d \n e \n f \n g \n h \n i";
				// The height handed in is 60, and the measured height must stay within it even
				// though nine lines would need more; Fitted is cleared to show the text was cut.
				Assert.InRange(TextArt.MeasureAroundBox(Lines, Style.GetFont(20), G, Size.Empty, 200, true, 60, ref Fitted).Height, 1, 60);
				Assert.False(Fitted);
				TextArt.DrawAroundBox(Lines, Style.GetFont(20), Brushes.White, G, Point.Empty, Size.Empty, 200, true, 60);
				// Nothing may be drawn below y 60, so the cut applies to drawing as well as
				// measuring.
				Assert.Equal(0, Count(T, new Rectangle(0, 60, 200, 240), C => C.A > 0));
			}
		}

		[Fact]
		public void CachedNewsIsUsedWhenTheDownloadFailsAndAFeedThatCannotLoadEnds()
		{
			string Cache = CacheFolder + "NewsFeed_Old.xml";
			// The image address points nowhere, so the stories load from cache without pictures.
			File.WriteAllText(Cache, NewsFeed("file:///nowhere.png"));
			// At 21 minutes old, the cache is not used without first trying to download.
			File.SetLastWriteTime(Cache, DateTime.Now.AddMinutes(-21));
			bool Ended = false;
			using (NewsViewer V = new NewsViewer(false))
			{
				V.Ended += delegate { Ended = true; };
				// The 404 from the server makes the viewer fall back to the cache, and a limit of
				// 2 keeps the two newest of the first two items: Bridge, then Oldest.
				V.LoadFeed("Old", Serve("gone.rss", null), Color.Red, 2, 30);
				Assert.Equal("Local News: Bridge,Oldest", Titles(V, "Stories"));
				Assert.Equal(1, Hits);
				Assert.False(Ended);
				// "Bad" has no cache and the address cannot be fetched, so Ended is raised before
				// LoadFeed returns, letting the player move on.
				V.LoadFeed("Bad", "not an address", Color.Red, 6, 30);
				Assert.True(Ended);
			}
		}

		/// <summary>
		/// The cases show: a newline in a title becomes a space; HTML is stripped and entities
		/// decoded; "&lt;br /&gt;" becomes " \n " while "&lt;br&gt;" becomes a space;
		/// content:encoded replaces description; an unknown entity stays as is; an unreadable or
		/// missing pubDate gives DateTime.MinValue; and the EST date keeps its clock time of 10:00.
		/// </summary>
		[Theory]
		[InlineData("<title>Two\nLines</title><description>&lt;p&gt;Fish &amp;amp; chips&lt;/p&gt;</description>", "Two Lines|Fish & chips|0001-01-01 00:00")]
		[InlineData("<description>one&lt;br /&gt;two&lt;br&gt;three</description><pubDate>Tue, 02 Jan 2024 10:00:00 EST</pubDate>", "|one \n two three|2024-01-02 10:00")]
		[InlineData("<description>first</description><content:encoded>caf&amp;#233; &amp;bull; &amp;x;</content:encoded><pubDate>soon</pubDate>", "|café · &x;|0001-01-01 00:00")]
		[InlineData("<title>Caf&amp;#xe9;</title><description>A&amp;#x2014;B</description>", "Café|A—B|0001-01-01 00:00")]
		[InlineData("<title>Only a title</title>", "Only a title||0001-01-01 00:00")]
		public void NewsItemsAreReadByTheirRules(string Children, string Expected)
		{
			XmlDocument D = new XmlDocument();
			D.LoadXml("<item xmlns:content=\"http://purl.org/rss/1.0/modules/content/\">" + Children + "</item>");
			NewsStory S = new NewsStory(D.DocumentElement);
			Assert.Equal(Expected, S.Title + "|" + S.Description + "|" + S.PubDate.ToString("yyyy-MM-dd HH:mm"));
			// The cards draw the text and picture of every story.
			Assert.NotNull(S.Description);
			// Even an item with no description or picture gives non-null values, so the cards can
			// draw any story.
			Assert.NotNull(S.Image);
		}

		#endregion

		#region Holders

		[Fact]
		public void WebPageHolderEndsAfterItsDuration()
		{
			// Mono's WebBrowser has no engine here (Mono.NullBrowser): it shows nothing, but the
			// holder still ends on time.
			WebHolder W = new WebHolder();
			// The 0.9–4 range checks the one-second duration, not page content.
			Assert.InRange(Play(W, H => W.Ended += H, () => W.LoadFeed(Serve("page.html", Encoding.ASCII.GetBytes("<p>Hello</p>")), 1)), 0.9, 4);
		}

		[Theory]
		[InlineData("video.avi", false, 0.9)]
		[InlineData("mms://127.0.0.1/live", true, 0.9)]
		[InlineData("missing.avi", false, 0)]
		public void WindowsMediaHolderPlaysAndEnds(string Source, bool Stream, double Seconds)
		{
			// Written for every case, so "missing.avi" is the only source that does not exist and
			// must end at once.
			Media("video.avi", Avi(20));
			WMPHolder W = new WMPHolder();
			Thread EndedOn = null;
			W.Ended += delegate { EndedOn = Thread.CurrentThread; };
			// A file ends with its length (1 s); the stream, which has none, by its duration.
			Assert.InRange(Play(W, H => W.Ended += H, () => W.Play(Stream ? Source : MediaFolder + Source, 1, Stream, Stream)), Seconds, Seconds + 3);
			// Ended comes on the UI thread, as the player's handlers need.
			Assert.Same(Thread.CurrentThread, EndedOn);
		}

		[Theory]
		[InlineData("movie.mov", 0.7)]
		[InlineData("missing.mov", 0)]
		public void QuickTimeHolderPlaysAndEnds(string File1, double Seconds)
		{
			// Mov(600, 480) lasts 0.8 s, and the range starts at 0.7; a missing file must end
			// without waiting.
			Media("movie.mov", Mov(600, 480));
			QTHolder Q = new QTHolder();
			Assert.InRange(Play(Q, H => Q.Ended += H, () => Q.Play(MediaFolder + File1)), Seconds, Seconds + 3);
		}

		[Theory]
		[InlineData(false, 20, null, false, 0.6)]
		[InlineData(true, 20, null, false, 0.6)]
		[InlineData(false, 400, "Complete", false, 0)]
		[InlineData(true, 400, null, true, 0.9)]
		[InlineData(false, 0, null, false, 0)]
		public void FlashHolderPlaysAndEnds(bool Compressed, int Frames, string Command, bool Force, double Seconds)
		{
			// Cases: 20 frames at 20 per second last about 1 s, compressed or not; 400 frames with
			// "Complete" end early, so the command's case does not matter; 400 frames forced end
			// after the 1 s duration; 0 frames end at once.
			string File1 = MediaFolder + Media("movie.swf", Swf(Compressed, Frames, Command));
			FlashHolder F = new FlashHolder();
			// Ends near the last frame; early on an fscommand "complete"; forced, after 1 s.
			Assert.InRange(Play(F, H => F.Ended += H, () => F.Play(File1, 1, Force)), Seconds, Seconds + 1.5);
			// Only the "Complete" case goes on to the check of a movie that ended itself.
			if (Command == null) return;
			// Hidden and shown again after it ended itself, a forced movie does not end again.
			using (Form G = Host(F = new FlashHolder(), 400, 300))
			{
				int Ends = 0;
				F.Ended += delegate { Ends++; };
				// A new holder, forced, plays the movie that ends itself at frame 2.
				F.Play(File1, 1, true);
				F.Visible = true;
				Pump(() => Ends > 0);
				F.Visible = false;
				F.Visible = true;
				DateTime Until = DateTime.Now.AddSeconds(1.5);
				// Once hidden and shown again, it is given 1.5 s to end a second time; Ends must
				// stay at 1.
				Pump(() => Ends > 1 || DateTime.Now > Until);
				F.Visible = false;
				Assert.Equal(1, Ends);
			}
		}

		#endregion

		#region Bars and transitions

		// Runs the player on playlist P, hands it to Check, then ends it and takes back what it
		// added to static events.
		private void RunPlayer(string Attributes, string Signs, Action<SignageForm> Check)
		{
			// Every RunPlayer playlist can use a.png as an image and ck.xml as a clock sign.
			Media("a.png", Png(10, Stripes));
			Media("ck.xml", "<custommedia><type>Clock</type></custommedia>");
			LoadPlaylist(Attributes, Signs);
			// Passing true marks the screen as set, so the playlist cannot move the form off the
			// first display.
			SignageForm F = new SignageForm(Display.GetAllDisplays()[0], true);
			try
			{
				F.Show();
				Application.DoEvents();
				Check(F);
			}
			finally
			{
				// The bars are switched off before Dispose, so their timers stop while the form
				// still exists.
				F.ShowInfoBar = InfoBarPostions.None;
				F.ShowTickerBar = TickerBarPostions.None;
				F.Dispose();
				foreach (Type T in new[] { typeof(AppSettings), typeof(SignageClient), typeof(Reports) })
				{
					foreach (EventInfo E in T.GetEvents())
					{
						// Each event is read through its compiler-made backing field of the same
						// name; Hidden finds it because these events are static.
						Delegate Handlers = (Delegate)T.GetField(E.Name, Hidden).GetValue(null);
						foreach (Delegate D in Handlers == null ? new Delegate[0] : Handlers.GetInvocationList())
						{
							// Handlers bound to this form or declared by SignageClient are
							// removed, so later tests do not call into a disposed form or load
							// twice.
							if (D.Target == F || D.Method.DeclaringType == typeof(SignageClient)) E.RemoveEventHandler(null, D);
						}
					}
				}
			}
		}

		private static Rectangle Place(string Terms, SignageForm F)
		{
			// The info bar takes a quarter of the width and the ticker a tenth of the height,
			// rounded down by the int cast.
			int I = (int)(F.Width * 0.25f), T = (int)(F.Height * 0.1f);
			Dictionary<string, int> Value = new Dictionary<string, int> { { "0", 0 }, { "I", I }, { "T", T }, { "W", F.Width }, { "H", F.Height }, { "W-I", F.Width - I }, { "H-T", F.Height - T } };
			string[] P = Terms.Split(',');
			// Terms gives x, y, width, height as tokens; on a 1000x800 form, "W-I,0,I,H-T" is
			// (750, 0, 250, 720).
			return new Rectangle(Value[P[0]], Value[P[1]], Value[P[2]], Value[P[3]]);
		}

		[Theory]
		[InlineData(InfoBarPostions.Left, TickerBarPostions.Top, "0,T,I,H-T", "0,0,W,T", "I,T,W-I,H-T", true)]
		[InlineData(InfoBarPostions.Right, TickerBarPostions.Bottom, "W-I,0,I,H-T", "0,H-T,W,T", "0,0,W-I,H-T", true)]
		[InlineData(InfoBarPostions.PopupLeft, TickerBarPostions.PopupTop, "0,0,I,H", "0,0,W,T", "0,0,W,H", false)]
		[InlineData(InfoBarPostions.PopupRight, TickerBarPostions.PopupBottom, "W-I,0,I,H", "0,H-T,W,T", "0,0,W,H", false)]
		[InlineData(InfoBarPostions.None, TickerBarPostions.None, null, null, "0,0,W,H", false)]
		public void BarsTakeTheirPlacesAndPlayTheirSigns(InfoBarPostions Info, TickerBarPostions Ticker, string InfoPlace, string TickerPlace, string MainPlace, bool Shown)
		{
			RunPlayer("showinfobar=\"" + Info + "\" showtickerbar=\"" + Ticker + "\"",
				"<sign name=\"Main\" media=\"a.png\" duration=\"60\" /><sign name=\"I\" media=\"ck.xml\" infobar=\"true\" duration=\"60\" /><sign name=\"T\" media=\"ck.xml\" tickerbar=\"true\" duration=\"60\" />",
				delegate(SignageForm F)
				{
					Control InfoBar = (Control)Get(F, "MyInfoBar"), TickerBar = (Control)Get(F, "MyTickerBar");
					// Fixed bars shrink the picture by their own size; popup positions and None
					// leave the picture the full form.
					Assert.Equal(Place(MainPlace, F), ((Control)Get(F, "MyPicture")).Bounds);
					Assert.Equal(Shown, InfoBar.Visible);
					Assert.Equal(Shown, TickerBar.Visible);
					if (InfoPlace != null) Assert.Equal(Place(InfoPlace, F), InfoBar.Bounds);
					if (TickerPlace != null) Assert.Equal(Place(TickerPlace, F), TickerBar.Bounds);
					// A fixed bar plays its own signs.
					Assert.Equal(Shown, ((Control)Get(InfoBar, "MyInfoClock")).Visible);
					Assert.Equal(Shown, ((Control)Get(TickerBar, "MyTickerClock")).Visible);
				});
		}

		[Fact]
		public void PlayerShowsTheClockWhenNothingIsDue()
		{
			DateTime Later = DateTime.Now.AddHours(2);
			// The only sign has a one-minute window two hours ahead, so nothing is due when the
			// form starts.
			RunPlayer("", "<sign name=\"Later\" media=\"a.png\" starttime=\"" + Later.ToString("HH:mm") + "\" endtime=\"" + Later.AddMinutes(1).ToString("HH:mm") + "\" />", delegate(SignageForm F)
			{
				Assert.Null(Get(F, "MyCurrentSign"));
				// With no sign due, the clock becomes the current viewer in place of the picture.
				Assert.Same(Get(F, "MyClock"), Get(F, "MyCurrentViewer"));
				Assert.True(((Control)Get(F, "MyClock")).Visible);
				Assert.False(((Control)Get(F, "MyPicture")).Visible);
			});
		}

		[Theory]
		[InlineData("SlideLeft~Transition", true, TransitionTypes.SlideLeft, 20)]
		[InlineData("Fade", true, TransitionTypes.Fade, 20)]
		[InlineData("Fade", false, TransitionTypes.Fade, 0)]
		[InlineData("fade", true, TransitionTypes.None, 0)]
		public void NextSignComesInWithItsTransition(string Attribute, bool Transitions, TransitionTypes Type, int Steps)
		{
			AppSettings.Transitions = Transitions;
			RunPlayer("", "<sign name=\"A\" media=\"a.png\" duration=\"60\" /><sign name=\"B\" media=\"a.png\" duration=\"60\" transition=\"" + Attribute + "\" />", delegate(SignageForm F)
			{
				int Count1 = 0;
				((Transition)Get(Get(F, "MyPicture"), "MyTransition")).OnSelf += delegate { Count1++; };
				typeof(SignageForm).GetMethod("LoadNextSign", Field).Invoke(F, null);
				Sign B = (Sign)Get(F, "MyCurrentSign");
				// The transition name is cut at ~, so "SlideLeft~Transition" reads as SlideLeft,
				// but case must match: "fade" gives None. With transitions off, the type is still
				// read, but no step runs.
				Assert.Equal("B " + Type + " " + Steps, B.Name + " " + B.TransitionType + " " + Count1);
			});
			// A Flash sign never has one.
			Assert.Equal(TransitionTypes.None, NewSign(Media("x.swf", Swf(false, 1, null)), "transition=\"Fade\"").TransitionType);
		}

		[Fact]
		public void BarsDrawTheirColourLogoAndClock()
		{
			Media("Logo.png", Png(20, Color.Lime));
			// The bars read their colours, logo and clock style from the current playlist, which
			// has no signs here.
			LoadPlaylist("infobarcolor=\"#FF0000\" infobarcolorfade=\"#FF0000\" infobarlogo=\"Logo.png\" infoclockstyle=\"simple\" tickerbarcolor=\"#0000FF\" tickerbarcolorfade=\"#0000FF\" tickerbarlogo=\"Logo.png\" tickerclockstyle=\"digital\"", "");
			using (InfoBar I = new InfoBar { Size = new Size(200, 800) })
			using (TickerBar T = new TickerBar { Size = new Size(1000, 100) })
			{
				Bitmap B = Render(I);
				// Red corner from the bar colour, and lime at (100, 60) from the logo near the
				// top.
				Assert.True(Same(Color.Red, B.GetPixel(2, 2)));
				Assert.True(Same(Color.Lime, B.GetPixel(100, 60)));
				// The clock is drawn in the info bar's lower part; its non-red pixels must fall
				// between 500 and 30000.
				Assert.InRange(Count(B, new Rectangle(10, 620, 180, 170), C => !Same(C, Color.Red)), 500, 30000);
				B = Render(T);
				Assert.True(Same(Color.Blue, B.GetPixel(500, 1)));
				Assert.True(Same(Color.Lime, B.GetPixel(50, 50)));
				// The ticker's digital clock sits at its right end, between x 890 and 995.
				Assert.InRange(Count(B, new Rectangle(890, 5, 105, 90), C => !Same(C, Color.Blue)), 500, 9000);
				// With no playlist (the rotation's retry state) the info bar still paints.
				Playlists.Clear();
				// Must not throw with Playlists cleared.
				Render(I);
			}
		}

		[Theory]
		[InlineData(typeof(InfoBar), "MyInfo", false)]
		[InlineData(typeof(TickerBar), "MyTicker", false)]
		[InlineData(typeof(InfoBar), "MyInfo", true)]
		[InlineData(typeof(TickerBar), "MyTicker", true)]
		public void PopupSignsPlayInTurnThenTheBarCompletes(Type Kind, string Prefix, bool Rotating)
		{
			Media("pic.png", Png(10, Stripes));
			Media("ck.xml", "<custommedia><type>Clock</type></custommedia>");
			// The same flag marks the popups and the bar's rotating sign, each lasting one second.
			string Flag = (Kind == typeof(InfoBar) ? "infobar" : "tickerbar") + "=\"true\" duration=\"1\"";
			LoadPlaylist("", Rotating ? "<sign name=\"R\" media=\"pic.png\" " + Flag + " />" : "");
			Control Bar = (Control)Activator.CreateInstance(Kind);
			using (Form F = Host(Bar, 600, 300))
			{
				Bar.Visible = true;
				bool Complete = false, ClockShown = false;
				Kind.GetEvent("OnPopupComplete").AddEventHandler(Bar, (SimpleEventHandler)delegate { Complete = true; });
				// Rotating, both wait until the bar's own sign (1 s) ends.
				if (Rotating) Kind.GetMethod("LoadNext" + Prefix.Substring(2) + "Sign").Invoke(Bar, null);
				DateTime Start = DateTime.Now;
				// The second waits in the queue until the first ends.
				foreach (string File1 in new[] { "pic.png", "ck.xml" }) Kind.GetMethod("LoadPopupSign", new[] { typeof(Sign) }).Invoke(Bar, new object[] { NewSign(File1, Flag) });
				// The ck.xml popup must show the bar's own clock control, caught by ClockShown
				// during the pump.
				Control Clock1 = (Control)Get(Bar, Prefix + "Clock");
				bool Finished = Pump(delegate { ClockShown |= Clock1.Visible; return Complete; });
				// Stopped before the form goes and before the asserts, so a failure does not leave
				// the bar's timers running.
				Kind.GetMethod("Stop").Invoke(Bar, null);
				Assert.True(Finished);
				Assert.True(ClockShown);
				// Idle again, so the next popup plays at once.
				Assert.Null(Get(Bar, "MyCurrent" + Prefix.Substring(2) + "Sign"));
				// Two one-second popups take at least 1.8 s; rotating, the bar's own sign first
				// plays its second, making it 2.8 s.
				Assert.InRange((DateTime.Now - Start).TotalSeconds, Rotating ? 2.8 : 1.8, 5);
			}
		}

		#endregion
	}
}
