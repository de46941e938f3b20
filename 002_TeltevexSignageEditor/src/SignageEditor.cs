/*
 * Declares a callback type for creating media in a tree from a file name and XML document, plus
 * enums for sign kinds, info and ticker bar positions and text effects.
 */
namespace Teltevex.SignageEditor
{
    public delegate void MediaCreateHandler(Teltevex.Client.GUI.Controls.Tree MyTree, string Filename, System.Xml.XmlDocument Doc);
}
namespace Teltevex.Signage.Signs
{
    public interface IMedia {
        string MediaType {
            get;
        }
    }
    public enum SignTypes {
        /// <summary>
        /// Unassigned fields read as None (0); the rest count up from 1 in order, so Image is 1 and
        /// TimeDate is 11, and reordering changes stored numbers.
        /// </summary>
        None = 0,
        Image,
        WMVideo,
        QTVideo,
        Clock,
        Flash,
        TextEffect,
        Weather,
        MediaStream,
        News,
        Web,
        TimeDate
    }
}
namespace Teltevex.Signage
{
    public enum InfoBarPostions {
        None = 0,
        Left,
        Right,
        PopupLeft,
        PopupRight
    }
    public enum TickerBarPostions {
        None = 0,
        Top,
        Bottom,
        PopupTop,
        PopupBottom
    }
}
namespace Teltevex.Signage.Signs
{
    public enum TextEffects {
        None = 0,
        Static,
        Marquee,
        MarqueePause,
        MarqueeBlink,
        MarqueeSlowBlink,
        MarqueeWave,
        Wave,
        Shake,
        Fade,
        SlowBlink,
        Blink,
        FadeAcross,
        Spring
    }
}
