/*
 * Builds the editor window as a split: the playlist and media trees sit in tabs on the left, and
 * three editors are stacked on the right, of which ShowEditor keeps exactly one visible. Tree
 * events lead into EditNode, ViewImage and EditMedia, and each of these fills one editor and then
 * shows it. Property edits, media renames and media deletes mark the playlists unsaved, and
 * OnSaveChanged refreshes the asterisk in the title. A new media item starts from a template XML
 * and gets a file name only on its first SaveMedia.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;

namespace Teltevex.SignageEditor
{
	/// <summary>
	/// The editor's main form: the playlist and media trees in tabs, and beside them the property
	/// grid, the image viewer or the media editor (the XML of one media file).
	/// </summary>
	internal class SignageEditor : Form
	{
		internal PlaylistTree PlaylistTree = new PlaylistTree();
		internal MediaTree MediaTree = new MediaTree();
		internal TabControl Tabs = new TabControl();
		internal PropertyGrid PropertyGrid = new PropertyGrid();
		internal ImageViewerHolder ImageViewerHolder = new ImageViewerHolder();
		internal Panel MediaEditor = new Panel();
		internal TextBox MediaXml = new TextBox();
		internal Button MediaSave = new Button();
		/// <summary>File name of the media in the editor, null for a new item not yet saved.</summary>
		internal string MediaName = null;
		/// <summary>
		/// Base name passed to MediaFolder.GetNewName when a new item is first saved; EditMedia
		/// sets it together with MediaName.
		/// </summary>
		private string MediaBaseName = null;

		public SignageEditor()
		{
			Size = new System.Drawing.Size(900, 600);
			Menu = new MainMenu(new MenuItem[] { new MenuItem("&File", new MenuItem[] {
				new MenuItem("&Save", delegate { PlaylistTree.Save(); }, Shortcut.CtrlS),
				new MenuItem("E&xit", delegate { Close(); }) }) });

			SplitContainer Split = new SplitContainer();
			Split.Dock = DockStyle.Fill;
			// With Panel1 fixed, resizing the form widens or narrows only the editor side, so the
			// trees stay 260 pixels wide.
			Split.FixedPanel = FixedPanel.Panel1;
			Controls.Add(Split);
			Split.SplitterDistance = 260;
			Tabs.Dock = DockStyle.Fill;
			Split.Panel1.Controls.Add(Tabs);
			AddTab("Playlists", PlaylistTree);
			AddTab("Media", MediaTree);

			MediaXml.Multiline = true;
			MediaXml.AcceptsTab = true;
			MediaXml.ScrollBars = ScrollBars.Both;
			MediaXml.WordWrap = false;
			MediaXml.Dock = DockStyle.Fill;
			MediaSave.Text = "Save";
			MediaSave.Dock = DockStyle.Bottom;
			MediaSave.Click += delegate { SaveMedia(); };
			MediaEditor.Controls.Add(MediaXml);
			MediaEditor.Controls.Add(MediaSave);
			// All three editors fill the same panel and differ only in Visible, so ShowEditor must
			// run whenever another one should appear.
			foreach (Control C in new Control[] { PropertyGrid, ImageViewerHolder, MediaEditor })
			{
				C.Dock = DockStyle.Fill;
				Split.Panel2.Controls.Add(C);
			}
			ShowEditor(PropertyGrid);

			// The flag says whether the grid already holds this kind of node, so a null from the
			// tree clears a shown sign but leaves a shown playlist alone, and the reverse for
			// playlists.
			PlaylistTree.OnEditSign += delegate(ITreeNode N) { EditNode(N, PropertyGrid.SelectedObject is SignNode); };
			PlaylistTree.OnEditPlaylist += delegate(ITreeNode N) { EditNode(N, PropertyGrid.SelectedObject is PlaylistNode); };
			PlaylistTree.OnSaveChanged += delegate { ShowTitle(); };
			PropertyGrid.PropertyValueChanged += delegate { PlaylistTree.Saved = false; };
			MediaTree.OnImageView += ViewImage;
			MediaTree.OnCreateCustomMedia += delegate(Tree T, string F, XmlDocument D) { EditMedia(F, "Custom Media", "CustomMedia",
				"Type", "TextEffect", "Text", "", "Font", "Arial", "FontSize", "medium", "Position", "center",
				"ForeColor", Art.FromColor(System.Drawing.Color.White), "BackColor", Art.FromColor(System.Drawing.Color.Black), "Image", "", "Effect", "Static"); };
			MediaTree.OnCreateMediaStream += delegate(Tree T, string F, XmlDocument D) { EditMedia(F, "Media Stream", "MediaStream", "Url", ""); };
			MediaTree.OnCreateWeatherReport += delegate(Tree T, string F, XmlDocument D) { EditMedia(F, "Weather Report", "WeatherMedia", "RSSFeed1", ""); };
			MediaTree.OnCreateNewsFeed += delegate(Tree T, string F, XmlDocument D) { EditMedia(F, "News Feed", "NewsMedia",
				"RSSFeed", "", "BackColor", Art.FromColor(System.Drawing.Color.Red), "MaxStories", "6"); };
			MediaTree.OnCreateWebPage += delegate(Tree T, string F, XmlDocument D) { EditMedia(F, "Web Page", "WebMedia", "Link", ""); };
			MediaTree.OnCreateTimeDate += delegate(Tree T, string F, XmlDocument D) { EditMedia(F, "Time Date", "TimeDateMedia",
				"Style", "Flip", "ShowDate", "true", "TwentyFourHour", "true", "BackColor", Art.FromColor(System.Drawing.Color.Black), "Image", ""); };
			// MediaName becomes null here, so a later SaveMedia would treat the editor's text as a
			// new item and take a new name.
			MediaTree.OnCreateNothing += delegate { MediaName = null; MediaXml.Text = ""; ShowEditor(PropertyGrid); };
			MediaTree.RenameMedia += RenameMedia;
			MediaTree.DeleteMedia += DeleteMedia;

			// Set before the tree refresh and before any EditMedia or SaveMedia, since both build
			// file paths from it.
			MediaFolder.Directory = AppSettings.ContentFolder + "Media" + Path.DirectorySeparatorChar;
			MediaTree.Refresh();
			PlaylistTree.Load(AppSettings.ContentFolder + "Playlists" + Path.DirectorySeparatorChar);
			ShowTitle();
		}

		private void AddTab(string Title, Control C)
		{
			TabPage Page = new TabPage(Title);
			C.Dock = DockStyle.Fill;
			Page.Controls.Add(C);
			Tabs.TabPages.Add(Page);
		}

		private void ShowEditor(Control Editor)
		{
			PropertyGrid.Visible = Editor == PropertyGrid;
			ImageViewerHolder.Visible = Editor == ImageViewerHolder;
			MediaEditor.Visible = Editor == MediaEditor;
		}

		private void ShowTitle()
		{
			Text = "Teltevex Signage Editor" + (PlaylistTree.Saved ? "" : " *");
		}

		/// <summary>
		/// A node goes into the property grid; null clears the grid when it holds that kind.
		/// </summary>
		private void EditNode(ITreeNode N, bool Holding)
		{
			// N null and not holding: return with nothing changed; N null and holding: the grid is
			// cleared and shown.
			if (N == null && !Holding) return;
			PropertyGrid.SelectedObject = N;
			ShowEditor(PropertyGrid);
		}

		private void ViewImage(string Filename)
		{
			ImageViewerHolder.Load(Filename);
			// The viewer is loaded even with null; a null file name then switches back to the
			// property grid.
			ShowEditor(Filename == null ? (Control)PropertyGrid : ImageViewerHolder);
		}

		/// <summary>
		/// Opens the media editor on the file, or for a new item (null name) on a template of the
		/// elements given as name, value pairs under Root.
		/// </summary>
		private void EditMedia(string Filename, string BaseName, string Root, params string[] Elements)
		{
			MediaName = Filename;
			MediaBaseName = BaseName;
			if (Filename != null)
			{
				MediaXml.Text = Tools.Load(MediaFolder.Directory + Filename);
			}
			else
			{
				StringBuilder XML = new StringBuilder("<" + Root + ">\r\n");
				// Elements are read as name, value pairs, and only the values are XML-encoded; for
				// example, "WebMedia" with "Link", "" gives <WebMedia>, a tab-indented
				// <Link></Link> line and </WebMedia>, each ending in CRLF.
				for (int i = 0; i < Elements.Length; i += 2)
					XML.Append("\t<" + Elements[i] + ">" + Tools.XmlEncode(Elements[i + 1]) + "</" + Elements[i] + ">\r\n");
				MediaXml.Text = XML.Append("</" + Root + ">\r\n").ToString();
			}
			ShowEditor(MediaEditor);
		}

		/// <summary>
		/// Writes the editor's XML to its file, a new name for a new item, and shows it in the list.
		/// </summary>
		internal void SaveMedia()
		{
			// The name is taken only once, so saving the same item again overwrites the same file.
			if (MediaName == null) MediaName = MediaFolder.GetNewName(MediaBaseName, ".xml");
			Tools.Save(MediaFolder.Directory + MediaName, MediaXml.Text);
			MediaTree.AddXml(MediaName);
		}

		private void RenameMedia(string OldName, string NewName)
		{
			// Keeps the open editor on the renamed file, so a later save does not write under the
			// old name.
			if (MediaName == OldName) MediaName = NewName;
			PlaylistTree.Saved = false;
		}

		private void DeleteMedia(string Name)
		{
			SignNode Sign = PropertyGrid.SelectedObject as SignNode;
			// If the sign shown in the grid uses the deleted media, the grid is emptied.
			if (Sign != null && Sign.Media == Name) PropertyGrid.SelectedObject = null;
			PlaylistTree.Saved = false;
		}

		/// <summary>
		/// Virtual, so a subclass can answer without showing the message box.
		/// </summary>
		internal virtual DialogResult AskSave()
		{
			return MessageBox.Show("Save the changes to the playlists?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!PlaylistTree.Saved)
			{
				DialogResult Answer = AskSave();
				if (Answer == DialogResult.Yes) PlaylistTree.Save();
				// Yes saves and closes, No closes without saving, and Cancel keeps the form open;
				// a saved tree closes with no question.
				e.Cancel = Answer == DialogResult.Cancel;
			}
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool Disposing)
		{
			// Detaches the two MediaTree handlers bound to this form's methods before base
			// disposal.
			MediaTree.RenameMedia -= RenameMedia;
			MediaTree.DeleteMedia -= DeleteMedia;
			base.Dispose(Disposing);
		}
	}
}
