using System;

namespace Tube.Models
{
    /// <summary>
    /// A side menu entry; TargetType is the page that selecting it opens.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
