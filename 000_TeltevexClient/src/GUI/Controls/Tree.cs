using System.Windows.Forms;

namespace Teltevex.Client.GUI.Controls
{
	/// <summary>
	/// A tree view with an icon list, in-place renaming and unique default names.
	/// </summary>
	public class Tree : TreeView
	{
		public Tree()
		{
			ImageList = new ImageList();
			HideSelection = false;
		}

		/// <summary>
		/// Adds the icons to the image list in the given order, so the first is image index 0.
		/// </summary>
		protected void AddIcons(params Tico[] Names)
		{
			for (int i = 0; i < Names.Length; i++) ImageList.Images.Add(Icons.Get(Names[i]));
		}

		/// <summary>
		/// Starts editing the selected node's label in place; nothing happens without a selection.
		/// </summary>
		public void RenameNode()
		{
			if (SelectedNode == null) return;
			LabelEdit = true;
			SelectedNode.BeginEdit();
		}

		/// <summary>
		/// Called with the new label before the node's text changes; a throw cancels the edit.
		/// </summary>
		public virtual void OnRename(TreeNode Node, string NewLabel)
		{
		}

		protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
		{
			if (e.Label != null && e.Label != e.Node.Text)
			{
				try { OnRename(e.Node, e.Label); }
				catch { e.CancelEdit = true; }
			}
			LabelEdit = false;
			base.OnAfterLabelEdit(e);
		}

		/// <summary>
		/// BaseName followed by the first number from 1 that no node in Nodes has as its text.
		/// </summary>
		public string GetNewName(string BaseName, TreeNodeCollection Nodes)
		{
			int Count = 0;
			string Name;
			bool Used;
			do
			{
				Count++;
				Name = BaseName + Count;
				Used = false;
				for (int i = 0; i < Nodes.Count; i++) if (Nodes[i].Text == Name) Used = true;
			} while (Used);
			return Name;
		}
	}
}
