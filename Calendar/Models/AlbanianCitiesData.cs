/*
 * An empty model class that has no members and holds no data.
 */
namespace Calendar.Models
{
    public class AlbanianCitiesData
    {
    }
}
