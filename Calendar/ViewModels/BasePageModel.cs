/*
 * Base page model for the app's FreshMvvm view models, holding the services a subclass passes in
 * so derived classes share one set of protected fields.
 */
using Calendar.IServices;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class BasePageModel: FreshMvvm.FreshBasePageModel
    {
        protected ICacheService _cacheService;
        protected IRequestService _requestService;
        protected ILocationService _locationService;
        protected IDataService _dataService;

        /// <summary>
        /// Every service is optional; any one not supplied stays null, as all do with the
        /// parameterless constructor, so subclasses must check before use.
        /// </summary>
        protected BasePageModel(ICacheService cacheService = null, IRequestService requestService = null,
                             ILocationService locationService = null,IDataService dataService = null
                             )
        {
            _cacheService = cacheService;
            _requestService = requestService;
            _locationService = locationService;
            _dataService = dataService;
        }

        protected BasePageModel()
        {
        }
    }
}
