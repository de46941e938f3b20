/*
 * Shows the files of the media folder as a flat tree and turns user actions on it into file
 * operations and editor events. Refresh rebuilds the nodes from the folder. Adding, pasting,
 * presets, renaming and deleting change the folder first and the tree after, and raise events so
 * that other parts of the editor can follow. Selecting a node loads its file: XML files are parsed
 * and routed by their root element to one of the create events, and images go to OnImageView.
 * Every path is the folder path joined with the node text, so a node's text must stay equal to its
 * file name.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Text;
using Teltevex.Client;
using Teltevex.Client.GUI.Menus;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.ThreadSafe;

namespace Teltevex.SignageEditor {
	/// <summary>
	/// Nodes are flat, one per file, and their Text is the bare file name. The context menu is
	/// built once in the constructor, and every item is routed by its caption.
	/// </summary>
	internal class MediaTree : Tree {
		#region Events
		/// <summary>
		/// Static, so every MediaTree instance shares the same subscribers. It is raised after a
		/// file has been moved, with the old and new file names.
		/// </summary>
		public static event VStringString RenameMedia = null;
		/// <summary>
		/// Also static. It is raised with the file name after the file is deleted and before its
		/// node is removed.
		/// </summary>
		public static event VString DeleteMedia = null;
		/// <summary>
		/// Each create event passes the sender, a file name and a parsed document. Both are null
		/// when the menu asks for a new blank item, and both are set when an existing or preset
		/// file is opened.
		/// </summary>
		public event MediaCreateHandler OnCreateCustomMedia = null;
		public event MediaCreateHandler OnCreateMediaStream = null;
		public event MediaCreateHandler OnCreateWeatherReport = null;
		public event MediaCreateHandler OnCreateNewsFeed = null;
		public event MediaCreateHandler OnCreateWebPage = null;
		public event MediaCreateHandler OnCreateTimeDate = null;
		/// <summary>
		/// Raised only from Delete, with a null name and document, when an XML file is about to be
		/// deleted.
		/// </summary>
		public event MediaCreateHandler OnCreateNothing = null;
		/// <summary>
		/// Takes the full path of a selected image, or null when an image is deleted.
		/// </summary>
		public event VString OnImageView = null;
		#endregion

		/// <summary>
		/// Kept as fields so that ContextMenu_Popup can hide the items that need a selected node.
		/// </summary>
		private MenuItemPlus ViewMenu;
		private MenuItemPlus RenameMenu;
		private MenuItemPlus DeleteMenu;
		private MenuItemPlus CopyMenu;
		private MenuItemPlus PasteMenu;
		/// <summary>
		/// MenuBreak2 is hidden together with Rename and Delete when nothing is selected, while
		/// MenuBreak1 stays visible.
		/// </summary>
		private MenuItemBreak MenuBreak1 = new MenuItemBreak();
		private MenuItemBreak MenuBreak2 = new MenuItemBreak();

		public MediaTree() {
			// The order sets the icon indices that GetIconIndex returns: 0 for image, 1 for media
			// and 2 for anything else.
			this.AddIcons(Tico.Image, Tico.Media, Tico.InkPen);

			this.ContextMenu = new ContextMenu();
			this.ContextMenu.Popup += new EventHandler(ContextMenu_Popup);

			// Every handler picks its action by the item's Text, so a caption changed here must
			// also be changed in the matching switch case.
			ViewMenu = new MenuItemPlus("View", Tico.Previous, new EventHandler(OnMenuPress), true);
			this.ContextMenu.MenuItems.Add(ViewMenu);
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Add Media", Tico.Media, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Add Media Stream", Tico.Media, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Create Custom Media", Tico.InkPen, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Create Weather Report", Tico.WeatherReport, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Create News Feed", Tico.News, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Create Web Page", Tico.WebPage, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Create Time/Date", Tico.TimeDate, new EventHandler(OnMenuPress)));
			this.ContextMenu.MenuItems.Add(new MenuItemBreak());

			// Submenus built with a null handler only open their children.
			MenuItemPlus WeatherMenu = new MenuItemPlus("Preset Weather Reports", Tico.MediaFeed, null);
			this.ContextMenu.MenuItems.Add(WeatherMenu);
			WeatherMenu.MenuItems.Add(new MenuItemPlus("World", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Europe", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("North America", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Anchorage", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Cairo", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Cape Town", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Chicago", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Denver", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("London", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Madrid", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Montreal", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Moscow", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Nashville", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("New Delhi", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("New Orleans", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("New York", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Paris", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Prague", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Rio de Janeiro", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Rome", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("San Diego", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("San Francisco", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));
			WeatherMenu.MenuItems.Add(new MenuItemPlus("Winnipeg", Tico.MediaFeed, new EventHandler(OnWeatherMenuPress)));

			MenuItemPlus NewsMenu = new MenuItemPlus("Preset News Feeds", Tico.MediaFeed, null);
			this.ContextMenu.MenuItems.Add(NewsMenu);
			NewsMenu.MenuItems.Add(new MenuItemPlus("BBC News", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("BBC Sport", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("BBC Sci-Tech", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("BBC Entertainment", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("BBC Health", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Yahoo Top Stories", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Yahoo Sports", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Yahoo Technology", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Yahoo Entertainment", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Yahoo Health", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Google Top News", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Google Sci/Tech", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Google Health", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Google Sports", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Google Entertainment", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Rolling Stone Movie Reviews", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));
			NewsMenu.MenuItems.Add(new MenuItemPlus("Rolling Stone DVD Reviews", Tico.MediaFeed, new EventHandler(OnNewsMenuPress)));

			MenuItemPlus StreamsMenu = new MenuItemPlus("Preset Media Stream", Tico.Media, null);
			this.ContextMenu.MenuItems.Add(StreamsMenu);
			StreamsMenu.MenuItems.Add(new MenuItemPlus("BBC World", Tico.Media, new EventHandler(OnStreamMenuPress)));
			StreamsMenu.MenuItems.Add(new MenuItemPlus("Sky News", Tico.Media, new EventHandler(OnStreamMenuPress)));
			StreamsMenu.MenuItems.Add(new MenuItemPlus("Al Jazeera", Tico.Media, new EventHandler(OnStreamMenuPress)));
			StreamsMenu.MenuItems.Add(new MenuItemPlus("CCTV China", Tico.Media, new EventHandler(OnStreamMenuPress)));
			StreamsMenu.MenuItems.Add(new MenuItemPlus("C Span", Tico.Media, new EventHandler(OnStreamMenuPress)));
			StreamsMenu.MenuItems.Add(new MenuItemPlus("Bloomberg TV US", Tico.Media, new EventHandler(OnStreamMenuPress)));

			// The shortcut keys reach OnMenuPress with the item as sender, so they use the same
			// caption routing as clicks.
			this.ContextMenu.MenuItems.Add(MenuBreak1);
			CopyMenu = new MenuItemPlus("Copy", Tico.Copy, new EventHandler(OnMenuPress), Shortcut.CtrlC, "Ctrl+C");
			this.ContextMenu.MenuItems.Add(CopyMenu);
			PasteMenu = new MenuItemPlus("Paste", Tico.Paste, new EventHandler(OnMenuPress), Shortcut.CtrlV, "Ctrl+V");
			this.ContextMenu.MenuItems.Add(PasteMenu);
			this.ContextMenu.MenuItems.Add(MenuBreak2);
			RenameMenu = new MenuItemPlus("Rename", Tico.Rename, new EventHandler(OnMenuPress), Shortcut.F2, "F2");
			this.ContextMenu.MenuItems.Add(RenameMenu);
			DeleteMenu = new MenuItemPlus("Delete", Tico.Delete, new EventHandler(OnMenuPress), Shortcut.CtrlDel, "Ctrl+Del");
			this.ContextMenu.MenuItems.Add(DeleteMenu);
		}
		/// <summary>
		/// Maps a preset stream caption to its address and hands both to PresetStream. A caption
		/// with no case does nothing.
		/// </summary>
		private void OnStreamMenuPress(object Sender, EventArgs e) {
			// Lets pending messages, such as the menu closing, be handled before the file work
			// starts.
			Application.DoEvents();
			MenuItem Item = (MenuItem)Sender;
			switch(Item.Text) {
				case "BBC World": {
						this.PresetStream(Item.Text, "http://news.bbc.co.uk/newsa/n5ctrl/summaries/world/bb/video/world_bb.asx?ad=1&ct=50"); }
					break;
				case "Sky News": {
						this.PresetStream(Item.Text, "mms://live1.wm.skynews.servecast.net/skynews_wmlz_live300k"); }
					break;
				case "Al Jazeera": {
						this.PresetStream(Item.Text, "http://live1.interoutemediaservices.com/?id=466e564a-1dd1-4296-8f7b-80beaa31eb33"); }
					break;
				case "CCTV China": {
						this.PresetStream(Item.Text, "mms://72.166.136.132/cctv9-300"); }
					break;
				case "C Span": {
						this.PresetStream(Item.Text, "http://play.rbn.com/play.asx?url=cspan/cspan/wmlive/cspan1v.asf"); }
					break;
				case "Bloomberg TV US": {
						this.PresetStream(Item.Text, "http://www.bloomberg.com/streams/video/LiveBTV200.asxx?RND=358560070&vCat=&A="); }
					break;
			}
		}
		/// <summary>
		/// When the tree is shown again, this replays the current selection so that the viewer
		/// shows that file again. It passes ByMouse because OnAfterSelect ignores Unknown actions.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e) {
			if(this.Visible == true) {
				if(this.SelectedNode != null) {
					this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode, TreeViewAction.ByMouse));
				}
			}
			base.OnVisibleChanged(e);
		}
		/// <summary>
		/// Rebuilds the nodes from scratch, so the selection is lost and nodes appear in the order
		/// Directory.GetFiles returns them. Directory.GetFiles throws if the media folder does not
		/// exist.
		/// </summary>
		public override void Refresh() {
			this.Nodes.Clear();
			string[] Files = Directory.GetFiles(MediaFolder.Directory);
			for(int i = 0; i < Files.Length; i++) {
				// Only the bare file name goes into the node. Other methods rebuild the path by
				// joining it to MediaFolder.Directory.
				ITreeNode N = new ITreeNode(this.GetIconIndex(Path.GetExtension(Files[i])), Path.GetFileName(Files[i]), "Media", false);
				this.Nodes.Add(N);
			}
			base.Refresh();
		}
		/// <summary>
		/// Items that act on a node are hidden when nothing is selected. Paste and the add and
		/// preset items stay, since they do not need a selection.
		/// </summary>
		private void ContextMenu_Popup(object sender, System.EventArgs e) {
			if(this.SelectedNode == null) {
				RenameMenu.Visible = false;
				DeleteMenu.Visible = false;
				MenuBreak2.Visible = false;
				CopyMenu.Visible = false;
				ViewMenu.Visible = false;
			}else {
				RenameMenu.Visible = true;
				DeleteMenu.Visible = true;
				MenuBreak2.Visible = true;
				CopyMenu.Visible = true;
				ViewMenu.Visible = true;
			}
		}
		/// <summary>
		/// The plain Delete key deletes the selection, and Ctrl+Del does the same through the menu
		/// shortcut. While a name is being edited the Delete key belongs to the edit box. The key
		/// is still passed on to the base class.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			if(keyData == Keys.Delete && !this.LabelEdit) {
				this.Delete();
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		/// <summary>
		/// Clears the viewer of the selected file before removing it: an XML file raises
		/// OnCreateNothing and an image raises OnImageView(null). Then the file is deleted and
		/// DeleteMedia is raised. The node is removed last, because the event still reads
		/// SelectedNode.Text.
		/// </summary>
		private void Delete() {
			//	Delete
			if(this.SelectedNode != null) {
				// The path is built by plain concatenation, so MediaFolder.Directory is expected
				// to end with a path separator.
				string F = MediaFolder.Directory + this.SelectedNode.Text;
				if(File.Exists(F)) {
					string ext = Path.GetExtension(F).ToLower();
					switch(ext) {
						case ".xml": {
								if(this.OnCreateNothing != null) { this.OnCreateNothing(this, null, null); }
							}
							break;
						case ".png":
						case ".jpg":
						case ".jpeg":
						case ".gif":
						case ".bmp": {
								if(this.OnImageView != null) { this.OnImageView(null); }
							}
							break;
					}

				}
				// If the file is already missing, only the DeleteMedia event and the node removal
				// take place.
				if(File.Exists(F)) {
					File.Delete(F);
				}
				if(MediaTree.DeleteMedia != null) {
					MediaTree.DeleteMedia(this.SelectedNode.Text);
				}
				this.Nodes.Remove(this.SelectedNode);
			}
		}
		/// <summary>
		/// Writes a MediaStream file holding one Url element, adds or finds its node, and opens it
		/// through OnCreateMediaStream. The address is XML-encoded so that characters such as &amp;
		/// in query strings keep the file well formed. The same text is then parsed again, so the
		/// handler gets a document equal to what was saved.
		/// </summary>
		private void PresetStream(string Name, string Url) {
			// GetNewName receives the base text and the extension separately. The base is the
			// preset caption followed by " Stream".
			string Filename = MediaFolder.GetNewName(Name + " Stream", ".xml");

			StringBuilder XML = new StringBuilder();
			XML.Append("<MediaStream>\r\n");
			XML.Append("\t<Url>" + Tools.XmlEncode(Url) + "</Url>\r\n");
			XML.Append("</MediaStream>\r\n");
			// The file is saved before the node is added, so it exists when handlers read it.
			Tools.Save(MediaFolder.Directory + Filename, XML.ToString());

			// AddXml reuses a node with the same name and sets SelectedNode in code. That
			// selection arrives with action Unknown and does not load the file, so the event below
			// is raised directly.
			this.AddXml(Filename);

			XmlDocument XMLDoc = new XmlDocument();
			XMLDoc.LoadXml(XML.ToString());

			if(this.OnCreateMediaStream != null) { this.OnCreateMediaStream(this, Filename, XMLDoc); }
		}
		/// <summary>
		/// Uses the same caption routing as OnStreamMenuPress, with feed addresses passed to
		/// PresetNews.
		/// </summary>
		private void OnNewsMenuPress(object Sender, EventArgs e) {
			Application.DoEvents();
			MenuItem Item = (MenuItem)Sender;
			switch(Item.Text) {
				case "BBC News": { this.PresetNews(Item.Text, "http://newsrss.bbc.co.uk/rss/newsplayer_uk_edition/front_page/rss.xml"); }
					break;
				case "BBC Sport": { this.PresetNews(Item.Text, "http://newsrss.bbc.co.uk/rss/sportonline_uk_edition/front_page/rss.xml"); }
					break;
				case "BBC Sci-Tech": { this.PresetNews(Item.Text, "http://newsrss.bbc.co.uk/rss/newsplayer_uk_edition/sci-tech/rss.xml"); }
					break;
				case "BBC Entertainment": { this.PresetNews(Item.Text, "http://newsrss.bbc.co.uk/rss/newsplayer_uk_edition/entertainment/rss.xml"); }
					break;
				case "BBC Health": { this.PresetNews(Item.Text, "http://newsrss.bbc.co.uk/rss/newsplayer_uk_edition/health/rss.xml"); }
					break;
				case "Yahoo Top Stories": { this.PresetNews(Item.Text, "http://rss.news.yahoo.com/rss/topstories"); }
					break;
				case "Yahoo Sports": { this.PresetNews(Item.Text, "http://rss.news.yahoo.com/rss/sports"); }
					break;
				case "Yahoo Technology": { this.PresetNews(Item.Text, "http://rss.news.yahoo.com/rss/tech"); }
					break;
				case "Yahoo Entertainment": { this.PresetNews(Item.Text, "http://rss.news.yahoo.com/rss/entertainment"); }
					break;
				case "Yahoo Health": { this.PresetNews(Item.Text, "http://rss.news.yahoo.com/rss/health"); }
					break;
				case "Google Top News": { this.PresetNews(Item.Text, "http://news.google.com/news?ned=us&topic=h&output=rss"); }
					break;
				case "Google Sci/Tech": { this.PresetNews(Item.Text, "http://news.google.com/news?ned=us&topic=t&output=rss"); }
					break;
				case "Google Health": { this.PresetNews(Item.Text, "http://news.google.com/news?ned=us&topic=m&output=rss"); }
					break;
				case "Google Sports": { this.PresetNews(Item.Text, "http://news.google.com/news?ned=us&topic=s&output=rss"); }
					break;
				case "Google Entertainment": { this.PresetNews(Item.Text, "http://news.google.com/news?ned=us&topic=e&output=rss"); }
					break;
				case "Rolling Stone Movie Reviews": { this.PresetNews(Item.Text, "http://www.rollingstone.com/rssxml/movie_reviews.xml"); }
					break;
				case "Rolling Stone DVD Reviews": { this.PresetNews(Item.Text, "http://www.rollingstone.com/rssxml/dvd_reviews.xml"); }
					break;
			}
		}
		/// <summary>
		/// Writes a NewsMedia file with one RSSFeed element and opens it through OnCreateNewsFeed.
		/// It follows the same save, add, parse and raise order as PresetStream.
		/// </summary>
		private void PresetNews(string Name, string Feed) {
			string Filename = MediaFolder.GetNewName(Name + " News", ".xml");

			StringBuilder XML = new StringBuilder();
			XML.Append("<NewsMedia>\r\n");
			XML.Append("\t<RSSFeed>" + Tools.XmlEncode(Feed) + "</RSSFeed>\r\n");
			XML.Append("</NewsMedia>\r\n");
			Tools.Save(MediaFolder.Directory + Filename, XML.ToString());

			this.AddXml(Filename);

			XmlDocument XMLDoc = new XmlDocument();
			XMLDoc.LoadXml(XML.ToString());

			if(this.OnCreateNewsFeed != null) { this.OnCreateNewsFeed(this, Filename, XMLDoc); }
		}
		/// <summary>
		/// Region captions pass five feed addresses and city captions pass one. PresetWeather
		/// numbers them in the order given.
		/// </summary>
		private void OnWeatherMenuPress(object Sender, EventArgs e) {
			Application.DoEvents();
			MenuItem Item = (MenuItem)Sender;
			switch(Item.Text) {
				case "World": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/2643743/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/524901/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/1850147/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/5128581/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/3451190/3dayforecast.rss"); }
					break;
				case "Europe": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/2643743/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/2988507/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/3117735/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/3067696/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/3169070/3dayforecast.rss"); }
					break;
				case "North America": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/5128581/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/5391959/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/4335045/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/4887398/3dayforecast.rss", "http://open.live.bbc.co.uk/weather/feeds/en/5391811/3dayforecast.rss"); }
					break;
				case "London": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/2643743/3dayforecast.rss"); }
					break;
				case "Tokyo": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/1850147/3dayforecast.rss"); }
					break;
				case "Moscow": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/524901/3dayforecast.rss"); }
					break;
				case "Cairo": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/360630/3dayforecast.rss"); }
					break;
				case "Paris": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/2988507/3dayforecast.rss"); }
					break;
				case "Rome": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/3169070/3dayforecast.rss"); }
					break;
				case "Madrid": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/3117735/3dayforecast.rss"); }
					break;
				case "Prague": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/3067696/3dayforecast.rss"); }
					break;
				case "New Delhi": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/1261481/3dayforecast.rss"); }
					break;
				case "Cape Town": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/3369157/3dayforecast.rss"); }
					break;
				case "New York": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/5128581/3dayforecast.rss"); }
					break;
				case "San Francisco": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/5391959/3dayforecast.rss"); }
					break;
				case "New Orleans": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/4335045/3dayforecast.rss"); }
					break;
				case "Chicago": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/4887398/3dayforecast.rss"); }
					break;
				case "San Diego": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/5391811/3dayforecast.rss"); }
					break;
				case "Denver": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/5419384/3dayforecast.rss"); }
					break;
				case "Winnipeg": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/6183235/3dayforecast.rss"); }
					break;
				case "Anchorage": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/5879400/3dayforecast.rss"); }
					break;
				case "Montreal": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/6077243/3dayforecast.rss"); }
					break;
				case "Rio de Janeiro": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/3451190/3dayforecast.rss"); }
					break;
				case "Nashville": { this.PresetWeather(Item.Text, "http://open.live.bbc.co.uk/weather/feeds/en/4644585/3dayforecast.rss"); }
					break;
			}
		}
		/// <summary>
		/// Puts each feed in its own element, numbered from 1. The one-feed London item writes
		/// RSSFeed1, and the World item writes RSSFeed1 through RSSFeed5. With no feeds, the file
		/// holds an empty WeatherMedia element.
		/// </summary>
		private void PresetWeather(string Name, params string[] Feeds) {
			string Filename = MediaFolder.GetNewName(Name + " Weather", ".xml");

			StringBuilder XML = new StringBuilder();
			XML.Append("<WeatherMedia>\r\n");
			for(int i = 0; i < Feeds.Length; i++) {
				XML.Append("\t<RSSFeed" + (i + 1) + ">" + Tools.XmlEncode(Feeds[i]) + "</RSSFeed" + (i + 1) + ">\r\n");
			}
			XML.Append("</WeatherMedia>\r\n");
			Tools.Save(MediaFolder.Directory + Filename, XML.ToString());

			this.AddXml(Filename);

			XmlDocument XMLDoc = new XmlDocument();
			XMLDoc.LoadXml(XML.ToString());

			if(this.OnCreateWeatherReport != null) { this.OnCreateWeatherReport(this, Filename, XMLDoc); }
		}
		/// <summary>
		/// Routes the main menu items by caption. The Create items and Add Media Stream raise their
		/// events with a null name and document, which asks for a new blank item. View replays the
		/// selection as ByMouse so that OnAfterSelect does not ignore it.
		/// </summary>
		private void OnMenuPress(object Sender, EventArgs e) {
			Application.DoEvents();
			MenuItem Item = (MenuItem)Sender;
			switch(Item.Text) {
				case "View": {
						if(this.SelectedNode != null) {
							this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode, TreeViewAction.ByMouse));
						}
					}
					break;
				case "Add Media": {
						this.AddMedia();
					}
					break;
				case "Add Media Stream": {
						//	Fire off event
						if(this.OnCreateMediaStream != null) { this.OnCreateMediaStream(this, null, null); }
					}
					break;
				case "Rename": {
						//	Rename
						this.RenameNode();
					}
					break;
				case "Delete": {
						//	Delete
						this.Delete();
					}
					break;
				case "Create Custom Media": {
						//	Fire off event
						if(this.OnCreateCustomMedia != null) { this.OnCreateCustomMedia(this, null, null); }
					}
					break;
				case "Create Weather Report": {
						//	Fire off event
						if(this.OnCreateWeatherReport != null) { this.OnCreateWeatherReport(this, null, null); }
					}
					break;
				case "Create News Feed": {
						//	Fire off event
						if(this.OnCreateNewsFeed != null) { this.OnCreateNewsFeed(this, null, null); }
					}
					break;
				case "Create Web Page": {
						//	Fire off event
						if(this.OnCreateWebPage != null) { this.OnCreateWebPage(this, null, null); }
					}
					break;
				case "Create Time/Date": {
						//	Fire off event
						if(this.OnCreateTimeDate != null) { this.OnCreateTimeDate(this, null, null); }
					}
					break;
				// Puts the full path of the selected file on the clipboard as a one-item file drop
				// list, so it can be pasted here or into other programs that take file drop lists.
				case "Copy": {
						if(this.SelectedNode != null) {
							string Filename = MediaFolder.Directory + this.SelectedNode.Text;
							StringCollection Files = new StringCollection();
							Files.Add(Filename);
							DataObject Data = new DataObject();
							Data.SetFileDropList(Files);
							Clipboard.SetDataObject(Data);
						}
					}
					break;
				case "Paste": {
						// Takes file paths from the clipboard, whether they were copied here or
						// elsewhere. A clipboard without files gives no items, and nothing
						// happens. Each file goes through AddMedia, so each name clash asks its
						// own question.
						StringCollection FileList = Clipboard.GetFileDropList();
						for(int i = 0; i < FileList.Count; i++) {
							this.AddMedia(FileList[i]);
						}
					}
					break;
			}
		}
		/// <summary>
		/// Copies one outside file into the media folder under its own name and shows it. When that
		/// name is taken, the user chooses: Cancel stops, No picks the first free numbered name,
		/// and Yes overwrites the existing file.
		/// </summary>
		private void AddMedia(string Filename) {
			string OriginalName = Path.GetFileName(Filename);
			string Asset = MediaFolder.Directory + OriginalName;
			string ext = Path.GetExtension(Filename);
			bool bCancel = false;
			bool bDoNothing = false;

			if(File.Exists(Asset)) {
				DialogResult Result = MessageBox.Show(Filename + "\r\n\r\nThis media already exists would you like to overwrite it?", "Teltevex Signage", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				switch(Result) {
					case DialogResult.Cancel:
						bCancel = true;
						break;
					case DialogResult.No:
						// Numbering starts at 2. For photo.jpg the first try is "photo (2).jpg",
						// then "photo (3).jpg", and so on until no file has that name. The base is
						// cut by the extension's length, so a name with no extension keeps all of
						// it and becomes "name (2)".
						int i = 1;
						do {
							i++;
							Asset = MediaFolder.Directory + OriginalName.Substring(0, OriginalName.Length - ext.Length) + " (" + i + ")" + ext;
						}while(File.Exists(Asset) == true);
						break;
					// Yes lands here. The copy below overwrites the file, and no node is added for
					// the name.
					default:
						bDoNothing = true;
						break;
				}
			}

			if(!bCancel) {
				// Overwrite is allowed here because the Yes answer copies over the existing file.
				// The other paths have already chosen a free name. A file pasted onto itself is
				// already in place, so there is nothing to copy.
				if(Path.GetFullPath(Filename) != Path.GetFullPath(Asset)) {
					File.Copy(Filename, Asset, true);
				}
				if(!bDoNothing) {
					// The node takes the name actually written, which may be the numbered one. The
					// selection is replayed as ByMouse so that the file opens at once.
					ITreeNode N = new ITreeNode(this.GetIconIndex(ext), Path.GetFileName(Asset), "Media", false);
					this.Nodes.Add(N);
					this.SelectedNode = N;
					this.OnAfterSelect(new TreeViewEventArgs(N, TreeViewAction.ByMouse));
				}
			}
		}
		/// <summary>
		/// Makes sure the media folder exists before anything is copied into it. The user can then
		/// pick several files at once, and each goes through AddMedia(string). Closing the dialog
		/// without OK adds nothing.
		/// </summary>
		private void AddMedia() {
			if(!Directory.Exists(MediaFolder.Directory)) {
				Directory.CreateDirectory(MediaFolder.Directory);
			}
			OpenFileDialog Dialog = new OpenFileDialog();
			Dialog.CheckFileExists = true;
			// The filter only narrows what the dialog lists. AddMedia takes any file, and
			// GetIconIndex gives unknown types the third icon.
			Dialog.Filter = "Image Files(*.png;*.jpg; *.jpeg; *.gif; *.bmp)|*.png;*.jpg; *.jpeg; *.gif; *.bmp|" +
				"Movie Files(*.avi; *.mov; *.qt; *.mp4; *.mpeg4; *.mpg4; *.mpeg; *.mpg; *.wmv; *.asf; *.wma; *.wm; *.swf; *.flv; *.asx; *.wax; *.wvx; *.wpl; )|*.avi; *.mov; *.qt; *.mp4; *.mpeg4; *.mpg4; *.mpeg; *.mpg; *.wmv; *.asf; *.wma; *.wm; *.swf; *.flv; *.asx; *.wax; *.wvx; *.wpl;|" +
				"Flash Files(*.swf;)|*.swf|" +
				"XML Files(*.xml;)|*.xml;|" +
				"All files (*.*)|*.*";
			Dialog.Multiselect = true;
			if(Dialog.ShowDialog() == DialogResult.OK) {
				for(int i = 0; i < Dialog.FileNames.Length; i++) {
					this.AddMedia(Dialog.FileNames[i]);
				}
			}
		}
		/// <summary>
		/// Loads the chosen file into its viewer. Selections with action Unknown, as made by
		/// setting SelectedNode in code, go straight to the base. Each caller in this class that
		/// wants the file opened passes ByMouse.
		/// </summary>
		protected override void OnAfterSelect(TreeViewEventArgs e) {
			if(e == null) { return; }

			if(e.Action != TreeViewAction.Unknown) {
				string Asset = MediaFolder.Directory + e.Node.Text;
				System.Console.WriteLine(Asset);
				// A node whose file is missing skips loading but still reaches the base call.
				if(File.Exists(Asset)) {
					string ext = Path.GetExtension(Asset).ToLower();
					switch(ext) {
						case ".xml": {
								XmlDocument XMLDoc;
								// Any load, parse or handler error inside this block is swallowed,
								// so a broken XML file opens nothing and the base call still runs.
								try {
									XMLDoc = new XmlDocument();
									XMLDoc.LoadXml(Tools.Load(Asset));
									// The lower-cased root element name picks the event. A file
									// written by PresetWeather starts with WeatherMedia, so it
									// raises OnCreateWeatherReport with the node's name and the
									// parsed document. Unknown roots raise nothing.
									switch(XMLDoc.DocumentElement.Name.ToLower()) {
										case "custommedia": {
												if(this.OnCreateCustomMedia != null) { this.OnCreateCustomMedia(this, e.Node.Text, XMLDoc); }
											}
											break;
										case "mediastream": {
												if(this.OnCreateMediaStream != null) { this.OnCreateMediaStream(this, e.Node.Text, XMLDoc); }
											}
											break;
										case "weathermedia": {
												if(this.OnCreateWeatherReport != null) { this.OnCreateWeatherReport(this, e.Node.Text, XMLDoc); }
											}
											break;
										case "newsmedia": {
												if(this.OnCreateNewsFeed != null) { this.OnCreateNewsFeed(this, e.Node.Text, XMLDoc); }
											}
											break;
										case "webmedia": {
												if(this.OnCreateWebPage != null) { this.OnCreateWebPage(this, e.Node.Text, XMLDoc); }
											}
											break;
										case "timedatemedia": {
												if(this.OnCreateTimeDate != null) { this.OnCreateTimeDate(this, e.Node.Text, XMLDoc); }
											}
											break;
									}
								}catch{}
							}
							break;
						case ".png":
						case ".jpg":
						case ".jpeg":
						case ".gif":
						case ".bmp": {
								// Images are passed by full path, while XML items are passed by
								// node name.
								if(this.OnImageView != null) { this.OnImageView(Asset); }
							}
							break;
					}
				}
			}

			base.OnAfterSelect(e);
		}
		/// <summary>
		/// Returns the first node whose text equals Name, comparing case-sensitively, and an
		/// existing match is returned without being selected. Only when nothing matches is a node
		/// added and selected, and because that selection is set in code, it does not open the
		/// file.
		/// </summary>
		public ITreeNode AddXml(string Name) {
			for(int i = 0; i < this.Nodes.Count; i++) {
				if(this.Nodes[i].Text == Name) {
					return (ITreeNode)this.Nodes[i];
				}
			}

			ITreeNode N = new ITreeNode(this.GetIconIndex(Path.GetExtension(Name)), Name, "Media", false);
			this.Nodes.Add(N);
			this.SelectedNode = N;
			return N;
		}
		/// <summary>
		/// Moves the file to the new label inside the media folder, then raises the static
		/// RenameMedia with the old and new names. N.Text still holds the old name here. File.Move
		/// throws if the target exists, and in that case the event is not raised.
		/// </summary>
		public override void OnRename(TreeNode N, string NewLabel) {
			File.Move(MediaFolder.Directory + N.Text, MediaFolder.Directory + NewLabel);
			if(MediaTree.RenameMedia != null) {
				MediaTree.RenameMedia(N.Text, NewLabel);
			}
		}
		/// <summary>
		/// Case is ignored, so ".JPG" gives 0, the image icon. Video and stream types give 1, and
		/// anything else, including an empty extension, gives 2.
		/// </summary>
		private int GetIconIndex(string Ext) {
			switch(Ext.ToLower()) {
				case ".avi":
				case ".mov":
				case ".qt":
				case ".mp4":
				case ".mpeg4":
				case ".mpg4":
				case ".mpeg":
				case ".mpg":
				case ".wmv":
				case ".asf":
				case ".wma":
				case ".wm":
				case ".swf":
				case ".flv":
				case ".asx":
				case ".wax":
				case ".wvx":
				case ".wpl": {	//	Video
						return 1;
					}
				case ".png":
				case ".jpg":
				case ".jpeg":
				case ".gif":
				case ".bmp": { //	Image
						return 0;
					}
			}
			//	Other/Unknown
			return 2;
		}
		/// <summary>
		/// Reopens the selected file on double-click by replaying the selection as ByMouse. The
		/// base OnDoubleClick is not called here.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e) {
			if(this.SelectedNode != null) {
				this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode, TreeViewAction.ByMouse));
			}
		}
	}
}
