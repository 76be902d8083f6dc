/*
 * A title and name pair, set by the constructor and still writable afterwards.
 */
namespace Calendar.Models
{
    public class WorkGroup
    {
        public WorkGroup(string title, string name)
        {
            Title = title;
            Name = name;
        }

        public string Title { get; set; }
        public string Name { get; set; }
    }
}
