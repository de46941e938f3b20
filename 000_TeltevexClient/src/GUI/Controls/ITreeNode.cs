using System.Windows.Forms;

namespace Teltevex.Client.GUI.Controls
{
	public delegate void ITreeNodeEventHandler(ITreeNode Node);

	/// <summary>
	/// Node kinds; each value is also the node's icon index in the tree.
	/// </summary>
	public enum NodeTypes
	{
		Playlist = 1,
		Sign = 2
	}

	/// <summary>
	/// A tree node with a kind (its Name), an icon and an XML form.
	/// </summary>
	public class ITreeNode : TreeNode
	{
		public ITreeNode(int Icon, string NewText, string NewName, bool Loaded)
			: base(NewText, Icon, Icon)
		{
			Name = NewName;
		}

		public ITreeNode(NodeTypes Type, string NewText, string NewName, bool Loaded)
			: this((int)Type, NewText, NewName, Loaded)
		{
		}

		/// <summary>
		/// The node as one element named after its kind, e.g. &lt;media name="a.png" /&gt;.
		/// </summary>
		public virtual string ToXml(int Indent)
		{
			return new string('\t', Indent) + "<" + Name.ToLower() + " name=\"" + Tools.XmlEncode(Text) + "\" />\r\n";
		}

		public string ToXml()
		{
			return ToXml(0);
		}
	}
}
