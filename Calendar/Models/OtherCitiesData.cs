/*
 * Another empty model class, with no members or data.
 */
namespace Calendar.Models
{
    public class OtherCitiesData
    {
    }
}
