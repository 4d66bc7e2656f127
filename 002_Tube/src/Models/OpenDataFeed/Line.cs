using System.Xml.Serialization;

namespace Tube.Models.OpenDataFeed
{
    /// <summary>
    /// The root of the TfL weekend feed: &lt;TubeThisWeekend&gt;&lt;Lines&gt;&lt;Line&gt;...
    /// </summary>
    public class TubeThisWeekend
    {
        public Line[] Lines { get; set; }
    }

    /// <summary>
    /// A line of the weekend feed. Colour and BgColour are hex strings without a leading '#'.
    /// </summary>
    public class Line
    {
        public string Name { get; set; }
        public string Colour { get; set; }
        public string BgColour { get; set; }
        public Status Status { get; set; }
    }

    /// <summary>
    /// Message is null when the feed has nothing more to tell.
    /// </summary>
    public class Status
    {
        public Text Text { get; set; }
        public Message Message { get; set; }
    }

    public class Message
    {
        public Text Text { get; set; }
    }

    public class Text
    {
        [XmlText]
        public string CdataSection { get; set; }
    }
}
