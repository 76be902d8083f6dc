/*
 * A country's id and name, together with the list of its cities.
 */
using System.Collections.Generic;

namespace Calendar.Models
{
    public class Country
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
        public List<City> Cities { get; set; }
    }
}
