/*
 * Icon names that Icons.Get uses as dictionary keys, creating and caching each image on its first
 * request; MenuItemPlus keeps one for its item.
 */
namespace Teltevex.Client
{
	/// <summary>
	/// The names of the icons the programs use; Icons.Get gives the image of each.
	/// </summary>
	public enum Tico
	{
		/// <summary>
		/// Members take default values from 0 in declaration order, so inserting a name in the
		/// middle renumbers every name after it.
		/// </summary>
		Pin, ZoomIn, Back, Next, Globe, Shopping_Cart, Printer, Image, Pages,
		Application_Blue, Heart, Report, Hand, Currency_Pound, Currency_Dollar, Book, Transition,
		Friends, Music, Film, DotNet, Phone, Telephone, Email_Go, Script, Web_Build, Cog, Page_Red, Film_Save,
		Money_Euro, Money_Dollar, Money_Pound, Page_Add, Television, Rss, Copy_Local, New, Drive, Resize_FromTopLeft, Undo, Bookmark,
		Resize_FromTopRight, Redo, Calendar, Bookmark_Go, Clock, Folder, Sound, Lock,
		Key, Picture, Font, Weather_Sun, Monitor, Home, Resize_FromBottomRight, Information,
		Settings, Refresh, License, About, Web, Update, AutoUpdate, Help, Quit,
		Copy, Cut, Delete, Doc, Editor, End, Id, InkPen, Media, MediaFeed, News, Paste, PgDown, PgUp,
		Previous, Rename, TimeDate, Trash, View, WeatherReport, WebPage, Window, ZoomIn_press, ZoomOut, ZoomOut_press
	}
}
