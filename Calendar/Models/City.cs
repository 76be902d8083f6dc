/*
 * A city's numeric id and name, both as plain settable properties.
 */
namespace Calendar.Models
{
    public class City
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
