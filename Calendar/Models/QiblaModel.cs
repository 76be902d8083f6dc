using Xamarin.Essentials;

namespace Calendar.Models
{
    public class QiblaModel
    {
        /// <summary>
        /// The Kaaba in Mecca.
        /// </summary>
        public Location KaabahLocation { get; } = new Location(21.4225, 39.8262);
    }
}
