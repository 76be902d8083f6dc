/*
 * Page model with no state or behavior beyond its FreshMvvm base.
 */
using FreshMvvm;

namespace Calendar.ViewModels
{
    public class CalendarMapViewModel : FreshBasePageModel
    {
        public CalendarMapViewModel()
        {
        }
    }
}
