/*
 * One menu entry, with an image reference and its text, both as strings.
 */
namespace Calendar.Models
{
    public class MenuItems
    {
        public string MenuImage { get; set; }
        public string MenuText { get; set; }
    }
}
