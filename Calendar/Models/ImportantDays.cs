/*
 * A date held as text, paired with its description.
 */
namespace Calendar.Models
{
    public class ImportantDays
    {
        public string Date { get; set; }
        public string Description { get; set; }
    }
}
