/*
 * Same shape as ImportantDays: a text date and a description.
 */
namespace Calendar.Models
{
    public class ImportantDaysDTO
    {
        public string Date { get; set; }
        public string Description { get; set; }
    }
}
