/*
 * Shows a folder of playlist XML files as a tree of playlists that hold signs, and lets the user
 * edit that tree through a context menu and keys. Load reads each .xml file into a playlist node
 * with sign children. Save writes each top-level node back as one file and deletes files that no
 * longer match a node. The Saved flag and OnSaveChanged track unsaved edits between the two, and
 * each edit clears Saved. Selection changes reach the editors through OnEditSign and
 * OnEditPlaylist, which get the chosen node or null. Load must run before Save, because it sets
 * the folder and the unread-file list that Save uses.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Teltevex.Client;
using Teltevex.Client.GUI;
using Teltevex.Client.GUI.Controls;
using Teltevex.Client.GUI.Menus;
using Teltevex.Client.User;

namespace Teltevex.SignageEditor
{
	internal class PlaylistTree : Teltevex.Client.GUI.Controls.Tree
	{
		#region Controls

		private MenuItemPlus RenameMenu;
		private MenuItemPlus ViewMenu;
		private MenuItemPlus AddSignMenu;
		private MenuItemPlus DeleteMenu;
		
		private MenuItemPlus MoveToTopMenu;
		private MenuItemPlus MoveUpMenu;
		private MenuItemPlus MoveDownMenu;
		private MenuItemPlus MoveToBottomMenu;
		
		private MenuItemPlus CutMenu;
		private MenuItemPlus CopyMenu;
		private MenuItemPlus PasteMenu;

		/// <summary>
		/// The first separator is kept in a field so that the popup handler can hide it together
		/// with the move items it sits above.
		/// </summary>
		private MenuItemBreak Break1Menu;

		
		#endregion
		#region Variables
		#region Events
		public event Teltevex.Client.GUI.Controls.ITreeNodeEventHandler OnEditSign;
		public event Teltevex.Client.GUI.Controls.ITreeNodeEventHandler OnEditPlaylist;
		public event Teltevex.Client.SimpleEventHandler OnSaveChanged;
		#endregion
		#region My Variables
		/// <summary>
		/// Set by Load. Save builds each file path by adding the cleaned node name and ".xml"
		/// straight onto this string, with no separator between them.
		/// </summary>
		String MyDirectory;
		/// <summary>
		/// Read and written through the Saved property, so that OnSaveChanged fires only when the
		/// value really changes.
		/// </summary>
		Boolean MySaved;
		/// <summary>
		/// Lower-cased paths of the files that Load could not read. Save takes these out of its
		/// delete set.
		/// </summary>
		ArrayList MyUnread;
		#endregion
		#endregion
		#region Constructors

		public PlaylistTree()
		{
			MyDirectory=null;
			MySaved=true;
			this.AddIcons(Tico.Editor,Tico.Folder,Tico.Window,Tico.Doc,Tico.Image);
			
			this.ContextMenu=new ContextMenu();
			this.ContextMenu.Popup+=new System.EventHandler(this.ContextMenu_Popup);

			// OnMenuPress chooses its action by comparing the item's text, so each label here must
			// match a case string there exactly.
			ViewMenu=new MenuItemPlus("View",Tico.View,new EventHandler(this.OnMenuPress),true);
			this.ContextMenu.MenuItems.Add(ViewMenu);
			this.ContextMenu.MenuItems.Add(new MenuItemPlus("Add Playlist",Tico.Folder,new EventHandler(this.OnMenuPress)));
			AddSignMenu=new MenuItemPlus("Add Sign",Tico.Window,new EventHandler(this.OnMenuPress));			
			this.ContextMenu.MenuItems.Add(AddSignMenu);			
			this.RenameMenu=new MenuItemPlus("Rename",Tico.Id,new EventHandler(this.OnMenuPress),Shortcut.F2,"F2");
			this.ContextMenu.MenuItems.Add(this.RenameMenu);

			Break1Menu=new MenuItemBreak();
			this.ContextMenu.MenuItems.Add(Break1Menu);
			MoveToTopMenu=new MenuItemPlus("Move To Top",Tico.Home,new EventHandler(this.OnMenuPress));
			this.ContextMenu.MenuItems.Add(MoveToTopMenu);
			MoveUpMenu=new MenuItemPlus("Move Up",Tico.PgUp,new EventHandler(this.OnMenuPress));
			this.ContextMenu.MenuItems.Add(MoveUpMenu);
			MoveDownMenu=new MenuItemPlus("Move Down",Tico.PgDown,new EventHandler(this.OnMenuPress));
			this.ContextMenu.MenuItems.Add(MoveDownMenu);
			MoveToBottomMenu=new MenuItemPlus("Move To Bottom",Tico.End,new EventHandler(this.OnMenuPress));
			this.ContextMenu.MenuItems.Add(MoveToBottomMenu);
			
			this.ContextMenu.MenuItems.Add(new MenuItemBreak());
			
			CutMenu=new MenuItemPlus("Cut",Tico.Cut,new EventHandler(this.OnMenuPress),Shortcut.CtrlX,"Ctrl+X");
			this.ContextMenu.MenuItems.Add(CutMenu);
			
			CopyMenu=new MenuItemPlus("Copy",Tico.Copy,new EventHandler(this.OnMenuPress),Shortcut.CtrlC,"Ctrl+C");
			this.ContextMenu.MenuItems.Add(CopyMenu);

			PasteMenu=new MenuItemPlus("Paste",Tico.Paste,new EventHandler(this.OnMenuPress),Shortcut.CtrlV,"Ctrl+V");
			this.ContextMenu.MenuItems.Add(PasteMenu);

			this.ContextMenu.MenuItems.Add(new MenuItemBreak());
			DeleteMenu=new MenuItemPlus("Delete",Tico.Trash,new EventHandler(this.OnMenuPress),Shortcut.CtrlDel,"Ctrl+Del");
			this.ContextMenu.MenuItems.Add(this.DeleteMenu);
			
		}
		#endregion
		#region Properties
		public Boolean Saved
		{
			set
			{
				// Only a real change raises OnSaveChanged. Setting false twice in a row gives one
				// event.
				if(MySaved!=value)
				{
					this.MySaved=value;
					if(OnSaveChanged!=null)
					{
						this.OnSaveChanged(this);
					}
				}
			}
			get{return(this.MySaved);}
		}
		#endregion
		#region Functions
		
		public void Save()
		{
			// Keys are lower-cased full paths and values are the paths as the folder returned
			// them. This lets a node match its file whatever the letter case.
			Hashtable Files=new Hashtable();
			String[] Names=System.IO.Directory.GetFiles(this.MyDirectory);
			for(int i=0;i<Names.Length;i++)
			{
				if(Names[i].EndsWith(".xml"))
				{
					Files.Add(Names[i].ToLower(),Names[i]);
				}
			}
			// After this loop, Files holds only the .xml files that no top-level node wrote. For
			// example, with a.xml and b.xml on disk and a single node named "A", a.xml is
			// overwritten and b.xml is left for deletion.
			for(int i=0;i<this.Nodes.Count;i++)
			{
				Tools.Save(MyDirectory+GetName(this.Nodes[i].Text)+".xml",((ITreeNode)(Nodes[i])).ToXml());
				String K=(MyDirectory+GetName(this.Nodes[i].Text)+".xml").ToLower();
				if(Files.ContainsKey(K))
				{
					Files.Remove(K);
				}
			}
			// A file that Load could not read is kept.
			for(int i=0;i<MyUnread.Count;i++)
			{
				Files.Remove(MyUnread[i]);
			}
			if(Files.Count>0)
			{
				IDictionaryEnumerator Enumerator=Files.GetEnumerator();
				while(Enumerator.MoveNext())
				{
					try
					{
						// A file that cannot be deleted is skipped without error, and Saved is
						// still set afterwards.
						System.IO.File.Delete((String)Enumerator.Value);
					}
					catch{}
				}
			}
			this.Saved=true;
		}

		/// <summary>
		/// Keeps only letters, digits and the characters space _ + - ' = !, so a node title can
		/// serve as a file name. For example, "Lobby #1 / Main" becomes "Lobby 1  Main", with two
		/// spaces. The result starts as null, so if no character is kept it stays null.
		/// </summary>
		private String GetName(String Value)
		{
			String S=null;
			char C;
			for(int i=0;i<Value.Length;i++)
			{
				C=Value[i];
				if(char.IsLetterOrDigit(C)||C==' '||C=='_'||C=='+'||C=='-'||C=='\''||C=='='||C=='!')
				{
					S+=C;
				}
			}
			return(S);
		}

		/// <summary>
		/// Creates the folder if it is missing. When no playlist loads, one new playlist is added,
		/// which clears Saved. A file that cannot be read or parsed is reported, and Save keeps
		/// it.
		/// </summary>
		public void Load(String NewDirectory)
		{
			MyDirectory=NewDirectory;
			MyUnread=new ArrayList();
			if(!System.IO.Directory.Exists(this.MyDirectory))
			{
				System.IO.Directory.CreateDirectory(this.MyDirectory);
			}
			String[] Names=System.IO.Directory.GetFiles(this.MyDirectory);
			// The tree is cleared only after the directory listing, so a failing GetFiles leaves
			// the old tree in place.
			this.Nodes.Clear();
			for(int i=0;i<Names.Length;i++)
			{
				if(Names[i].EndsWith(".xml"))
				{
					this.LoadPlaylist(Names[i]);
				}
			}
			// An empty or unreadable folder still gives the user one playlist to work in, and it
			// starts as unsaved.
			if(this.Nodes.Count==0)
			{
				this.AddPlaylist();
			}
		}

		private void LoadPlaylist(String Filename)
		{
			try
			{
				String S=Tools.Load(Filename);
				String N=Path.GetFileNameWithoutExtension(Filename);
				ITreeNode Node=this.LoadPlaylistSource(S,N);
				if(Node!=null)
				{
					this.Nodes.Add(Node);
					return;
				}
			}
			catch{}
			// Reached both when reading fails with an exception and when LoadPlaylistSource
			// returns null.
			MyUnread.Add(Filename.ToLower());
			Errors.AddError("Unable to load playlist",Filename,true);
		}

		/// <summary>
		/// Builds a sign node only from a "sign" element that has a name. Every other element
		/// returns null, and callers skip it. Each attribute that is missing leaves the node's
		/// default value.
		/// </summary>
		private ITreeNode LoadSign(XmlNode N)
		{
			#region if(N.Name=="sign"&&N.Attributes["name"]!=null)
			if(N.Name=="sign"&&N.Attributes["name"]!=null)
			{
				SignNode SN=new SignNode(N.Attributes["name"].Value);
				if(N.Attributes["duration"]!=null)			{SN.Duration=Tools.ToInt(N.Attributes["duration"].Value);}
				if(N.Attributes["media"]!=null)				{SN.Media=N.Attributes["media"].Value;}
				// A transition value that is not a TransitionTypes member is ignored, and the
				// default stays.
				if(N.Attributes["transition"]!=null)		{try{SN.TransitionType=(TransitionTypes)System.Enum.Parse(typeof(TransitionTypes),N.Attributes["transition"].Value);}catch{}}
				if(N.Attributes["startday"]!=null)			{SN.StartDay=N.Attributes["startday"].Value;}
				if(N.Attributes["endday"]!=null)			{SN.EndDay=N.Attributes["endday"].Value;}
				if(N.Attributes["starttime"]!=null)			{SN.StartTime=Tools.StringToTime(N.Attributes["starttime"].Value);}
				if(N.Attributes["endtime"]!=null)			{SN.EndTime=Tools.StringToTime(N.Attributes["endtime"].Value);}
				if(N.Attributes["startdate"]!=null)			{SN.StartDate=Tools.StringToDate(N.Attributes["startdate"].Value);}
				if(N.Attributes["enddate"]!=null)			{SN.EndDate=Tools.StringToDate(N.Attributes["enddate"].Value);}
				// A flag is true only for "true", "yes" or "1" in any letter case. For example,
				// "Yes" gives true and "on" gives false.
				if(N.Attributes["infobar"]!=null)			{string S=N.Attributes["infobar"].Value.ToLower();SN.InfoBar=S=="true"||S=="yes"||S=="1";}
				// The ticker bar is read only when the info bar is off, so a file that sets both
				// gets only the info bar.
				if(!SN.InfoBar&&N.Attributes["tickerbar"]!=null)		{string S=N.Attributes["tickerbar"].Value.ToLower();SN.TickerBar=S=="true"||S=="yes"||S=="1";}
				
				if(N.Attributes["forceduration"]!=null)		{string S=N.Attributes["forceduration"].Value.ToLower();SN.ForceDuration=S=="true"||S=="yes"||S=="1";}
				if(N.Attributes["stretchimage"]!=null)		{string S=N.Attributes["stretchimage"].Value.ToLower();SN.StretchImage=S=="true"||S=="yes"||S=="1";}
				return(SN);
			}
			#endregion
			return(null);
		}

		/// <summary>
		/// Returns null on any XML error, and LoadPlaylist turns that into an unread file. Child
		/// elements that are not valid signs are dropped without a message.
		/// </summary>
		private ITreeNode LoadPlaylistSource(String Source,String PN)
		{
			ITreeNode N=null;
			try
			{
				XmlDocument D=new XmlDocument();
				D.LoadXml(Source);
				N=new PlaylistNode(D.DocumentElement);
				XmlNode N2=D.DocumentElement.FirstChild;
				while(N2!=null)
				{
					ITreeNode SN=this.LoadSign(N2);
					if(SN!=null)
					{
						N.Nodes.Add(SN);
					}
					N2=N2.NextSibling;
				}
				// The first playlist loaded into an empty selection becomes selected and expanded.
				if(this.SelectedNode==null)
				{
					this.SelectedNode=N;
					N.Expand();
				}
			}
			catch{N=null;}
			return(N);
		}

		#endregion
		#region Events

		private void ContextMenu_Popup(object sender, System.EventArgs e)
		{
			// With nothing selected, only Add Playlist, Paste and the two later separators stay
			// visible. This also keeps Add Sign, which reads SelectedNode.Parent, away from a null
			// selection.
			if(this.SelectedNode==null)
			{
				RenameMenu.Visible=false;
				DeleteMenu.Visible=false;
				AddSignMenu.Visible=false;
				Break1Menu.Visible=false;
				MoveToTopMenu.Visible=false;
				MoveUpMenu.Visible=false;
				MoveDownMenu.Visible=false;
				MoveToBottomMenu.Visible=false;
				CutMenu.Visible=false;
				CopyMenu.Visible=false;
				ViewMenu.Visible=false;
			}
			else
			{
				RenameMenu.Visible=true;
				DeleteMenu.Visible=true;
				AddSignMenu.Visible=true;
				// Move and View apply only to signs, so a selected playlist shows only the general
				// items.
				bool S=SelectedNode.Name=="Sign";
				Break1Menu.Visible=S;
				MoveToTopMenu.Visible=S;
				MoveUpMenu.Visible=S;
				MoveDownMenu.Visible=S;
				MoveToBottomMenu.Visible=S;
				ViewMenu.Visible=S;
				CutMenu.Visible=true;
				CopyMenu.Visible=true;

			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			// Treated as a mouse selection so that OnAfterSelect passes the check on Action and
			// opens the sign editor again.
			if(this.SelectedNode!=null&&SelectedNode.Name=="Sign")
			{
				this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode,TreeViewAction.ByMouse));
			}
		}

		protected override Boolean ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
		{
			// The key is still passed to the base class after the delete. While a name is being
			// edited the Delete key belongs to the edit box.
			if(keyData==Keys.Delete&&!this.LabelEdit)
			{
				this.Delete();
			}
			return(base.ProcessCmdKey (ref msg, keyData));
		}

		private void Delete()
		{
			if(this.SelectedNode!=null)
			{
				// Both editors are sent null before the removal, so neither keeps showing the node
				// that is being removed.
				if(this.OnEditSign!=null)
				{
					this.OnEditSign(null);
				}
				if(this.OnEditPlaylist!=null)
				{
					this.OnEditPlaylist(null);
				}
				this.SelectedNode.Remove();
				this.Saved=false;
			}
		}

		private void OnMenuPress(Object Sender,System.EventArgs e)
		{
			// Handles pending window messages before the chosen action runs.
			System.Windows.Forms.Application.DoEvents();
			MenuItem M;
			M=(MenuItem)Sender;
			switch(M.Text)
			{
				case "View":
					if(this.SelectedNode!=null&&this.SelectedNode.Name=="Sign")
					{
						this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode,TreeViewAction.ByMouse));
					}
					break;
				case "Copy":
					if(SelectedNode!=null)
					{
						String Source;
						Source=((ITreeNode)SelectedNode).ToXml();
						Clipboard.SetText(Source,TextDataFormat.Text);
					}
					break;
				case "Cut":
					if(SelectedNode!=null)
					{
						String Source;
						Source=((ITreeNode)SelectedNode).ToXml();
						Clipboard.SetText(Source,TextDataFormat.Text);
						Delete();
					}
					break;
				case "Paste":
					// Saved is cleared even when the clipboard text cannot be pasted, because
					// Paste hides its own errors.
					Paste();
					this.Saved=false;
					break;
				case "Add Playlist":
					this.AddPlaylist();
					break;
				case "Add Sign":
					this.AddSign();
					break;
				case "Rename":
					this.RenameNode();
					this.Saved=false;
					break;
				case "Delete":
					this.Delete();
					break;
				case "Move To Top":
					if(this.SelectedNode!=null&&this.SelectedNode.Name=="Sign")
					{
						TreeNode SN=SelectedNode;
						TreeNode P=SelectedNode.Parent;
						this.SelectedNode.Remove();
						// The sign is taken out first and then inserted, so index 0 and
						// Nodes.Count refer to the list without it.
						P.Nodes.Insert(0,SN);
						SelectedNode=SN;
						this.Saved=false;
					}
					break;
				case "Move To Bottom":
					if(this.SelectedNode!=null&&this.SelectedNode.Name=="Sign")
					{
						TreeNode SN=SelectedNode;
						TreeNode P=SelectedNode.Parent;
						this.SelectedNode.Remove();
						P.Nodes.Insert(P.Nodes.Count,SN);
						SelectedNode=SN;
						this.Saved=false;
					}
					break;
				case "Move Up":
					if(this.SelectedNode!=null&&this.SelectedNode.Name=="Sign")
					{
						TreeNode SN=SelectedNode;
						int i=SN.Index;
						// A sign that is already first stays where it is.
						if(i>0)
						{
							TreeNode P=SelectedNode.Parent;
							this.SelectedNode.Remove();
							// The sign is removed first, so index i-1 is the place just above
							// where it stood. For example, a sign at 3 is removed and inserted at
							// 2.
							P.Nodes.Insert(i-1,SN);
							SelectedNode=SN;
						}
						this.Saved=false;
					}
					break;
				case "Move Down":
					if(this.SelectedNode!=null&&this.SelectedNode.Name=="Sign")
					{
						TreeNode SN=SelectedNode;
						int i=SN.Index;
						TreeNode P=SelectedNode.Parent;
						// A sign that is already last stays where it is. After the removal, i+1
						// puts it one place lower.
						if(i<P.Nodes.Count-1)
						{
							this.SelectedNode.Remove();
							P.Nodes.Insert(i+1,SN);
							SelectedNode=SN;
						}
						this.Saved=false;
					}
					break;
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// Sends the current selection to the editors again as a mouse action whenever the tree
			// becomes visible.
			if(this.Visible&&this.SelectedNode!=null)
			{
				this.OnAfterSelect(new TreeViewEventArgs(this.SelectedNode,TreeViewAction.ByMouse));
			}
			base.OnVisibleChanged(e);
		}

		#region Paste
		/// <summary>
		/// Reads XML from the clipboard text. A "playlist" root is added at the top level. A "sign"
		/// root is added to the selected playlist, or to the parent of the selected sign. Any
		/// failure, including text that is not XML, does nothing.
		/// </summary>
		private void Paste()
		{
			String Source=System.Windows.Forms.Clipboard.GetText();
			try
			{
				XmlDocument D=new XmlDocument();
				D.LoadXml(Source);
				String Name=null,OldName=null;
				if(D.DocumentElement.Attributes["name"]!=null)
				{
					Name=D.DocumentElement.Attributes["name"].Value;
				}
				bool Cancel=false,Replace=false;
				DialogResult Answer;
				int Count;
				if(D.DocumentElement.Name=="playlist")
				{
					#region if(D.DocumentElement.Name=="playlist")
					if(Name==null)
					{
						Name=GetNewName("Playlist",this.Nodes);
					}
					// When the name is taken, Yes replaces the existing node, No picks a new name
					// and Cancel stops. For "Lobby", No tries "Lobby (2)", then "Lobby (3)" and so
					// on, until the name is free.
					if(NodeExists(Name,this.Nodes))
					{
						Answer=MessageBox.Show(Name+"\r\n\r\nThis playlist already exists would you like to overwrite it?","Teltevex Signage",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
						OldName=Name;
						if(Answer!=DialogResult.Cancel)
						{
							if(Answer==DialogResult.No)
							{
								Count=1;
								do
								{
									Count++;
									Name=OldName+" ("+Count+")";
								}while(NodeExists(Name,this.Nodes));
							}
							else
							{
								Replace=true;
							}
						}
						else
						{
							Cancel=true;
						}
					}
					if(!Cancel)
					{
						ITreeNode P=this.LoadPlaylistSource(Source,Name);
						P.Text=Name;
						if(P!=null)
						{
							P.Expand();
							int Index=this.Nodes.Count;
							// A replaced node's place is reused, so the pasted copy takes its
							// position instead of going to the end.
							if(Replace)
							{
								for(int i=0;i<this.Nodes.Count;i++)
								{
									if(this.Nodes[i].Text==Name)
									{
										Index=this.Nodes[i].Index;
										this.Nodes[i].Remove();
									}
								}
							}
							this.Nodes.Insert(Index,P);
							SelectedNode=P;
							if(OnEditPlaylist!=null)
							{
								OnEditPlaylist(P);
							}

						}
					}
					#endregion
				}
				else if(D.DocumentElement.Name=="sign")
				{
					#region else if(D.DocumentElement.Name=="sign")
					// A pasted sign needs a selection to find its playlist. Without one, nothing
					// is added.
					if(this.SelectedNode!=null)
					{
						TreeNode Playlist=SelectedNode;
						if(SelectedNode.Name=="Sign")
						{
							Playlist=SelectedNode.Parent;
						}
						if(Name==null)
						{
							Name=GetNewName("Sign",Playlist.Nodes);
						}
						if(NodeExists(Name,Playlist.Nodes))
						{
							Answer=MessageBox.Show(Name+"\r\n\r\nThis sign already exists in this playlist would you like to overwrite it?","Teltevex Signage",MessageBoxButtons.YesNoCancel,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
							OldName=Name;
							if(Answer!=DialogResult.Cancel)
							{
								if(Answer==DialogResult.No)
								{
									Count=1;
									do
									{
										Count++;
										Name=OldName+" ("+Count+")";
									}while(NodeExists(Name,Playlist.Nodes));
								}
								else
								{
									Replace=true;
								}
							}
							else
							{
								Cancel=true;
							}
						}
						if(!Cancel)
						{
							ITreeNode SN=this.LoadSign(D.DocumentElement);
							if(SN!=null)
							{
								SN.Text=Name;
								Playlist.Expand();
								int Index=Playlist.Nodes.Count;
								if(Replace)
								{
									for(int i=0;i<Playlist.Nodes.Count;i++)
									{
										if(Playlist.Nodes[i].Text==Name)
										{
											Index=Playlist.Nodes[i].Index;
											Playlist.Nodes[i].Remove();
										}
									}
								}
								Playlist.Nodes.Insert(Index,SN);
								SelectedNode=SN;
								if(OnEditSign!=null)
								{
									OnEditSign(SN);
								}
							}
						}
					}
					#endregion
				}
			}
			catch{}
		}

		private bool NodeExists(String NewName,TreeNodeCollection NewNodes)
		{
			for(int i=0;i<NewNodes.Count;i++)
			{
				if(NewNodes[i].Text==NewName)
				{
					return(true);
				}
			}
			return(false);
		}
		#endregion


		/// <summary>
		/// Selections with TreeViewAction.Unknown, which WinForms uses when SelectedNode is set
		/// from code, do not reach the editors. Callers that set the selection in code raise the
		/// editor events themselves or pass a ByMouse action.
		/// </summary>
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			if(e!=null&&e.Action!=TreeViewAction.Unknown)
			{
				if(this.SelectedNode!=null&&this.SelectedNode.Name=="Sign")
				{
					if(OnEditSign!=null)
					{
						OnEditSign((ITreeNode)(SelectedNode));
					}
					if(OnEditPlaylist!=null)
					{
						OnEditPlaylist(null);
					}
				}
				else if(this.SelectedNode!=null&&this.SelectedNode.Name=="Playlist")
				{
					if(OnEditPlaylist!=null)
					{
						OnEditPlaylist((ITreeNode)(SelectedNode));
					}
					if(OnEditSign!=null)
					{
						OnEditSign(null);
					}
				}
				else
				{
					if(OnEditSign!=null)
					{
						OnEditSign(null);
					}
					if(OnEditPlaylist!=null)
					{
						OnEditPlaylist(null);
					}
				}
			}
			base.OnAfterSelect (e);
			
		}

		private void AddPlaylist()
		{
			// GetNewName gets the names already in use at the top level, so the new name is chosen
			// among them.
			ITreeNode PN=new PlaylistNode(this.GetNewName("Playlist",this.Nodes));
			this.Nodes.Add(PN);
			SelectedNode=PN;
			this.Saved=false;
			if(OnEditPlaylist!=null)
			{
				OnEditPlaylist((ITreeNode)SelectedNode);
			}
		}
		
		private void AddSign()
		{
			// The menu hides Add Sign when nothing is selected. When a sign is selected, the new
			// sign goes into that sign's playlist.
			TreeNode P=SelectedNode;
			if(P.Name=="Sign")
			{
				P=P.Parent;
			}
			ITreeNode SN=new SignNode(this.GetNewName("Sign",P.Nodes));
			P.Nodes.Add(SN);
			SelectedNode=SN;
			this.Saved=false;
			if(OnEditSign!=null)
			{
				OnEditSign((ITreeNode)SelectedNode);
			}
		}

		#endregion
	}
}
