/*
 * Plain data holder with an id, display text and description.
 */
namespace Tube
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
