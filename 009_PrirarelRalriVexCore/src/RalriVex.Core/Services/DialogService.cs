/*
 * Shows a dialog by navigating a view into the "DialogContentRegion" region and then publishing a
 * DialogEvent that tells subscribers to show it, whether it can be closed and whether it is full
 * size. Closing publishes the hide event and then clears the dialog's region and the settings
 * dialog's region.
 */
using Prism.Events;
using Prism.Regions;
using System.Linq;
using Prirarel.RalriVex.Core.Events;

namespace Prirarel.RalriVex.Core.Services
{
    class DialogService : IDialogService
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;

        public DialogService()
        {
        }

        public DialogService(IRegionManager regionManager, IEventAggregator eventAggregator) : this()
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
        }

        public void ShowDialog(string view, bool isClosable, bool isFullSize)
        {
            ShowDialog(view, null, isClosable, isFullSize);
        }

        public void ShowDialog(string view, NavigationParameters navigationParameters, bool isClosable, bool isFullSize)
        {
            // A null or empty view name returns at once, so nothing is navigated or published.
            if (string.IsNullOrEmpty(view))
            {
                return;
            }

            if (navigationParameters == null)
            {
                regionManager.RequestNavigate("DialogContentRegion", view);
            }
            else
            {
                regionManager.RequestNavigate("DialogContentRegion", view, navigationParameters);
            }

            // The show event is published only if navigation left an active view in the region, so
            // a failed navigation never opens an empty dialog.
            if (regionManager.Regions["DialogContentRegion"].ActiveViews.FirstOrDefault() != null)
            {
                eventAggregator.GetEvent<DialogEvent>().Publish(new DialogEventArgument { ShowDialog = true, IsClosable = isClosable, IsFullSize = isFullSize });
            }
        }

        public void CloseDialog()
        {
            eventAggregator.GetEvent<DialogEvent>().Publish(new DialogEventArgument { ShowDialog = false });
            regionManager.Regions["DialogContentRegion"].RemoveAll();

            // Any exception from looking up or clearing the settings dialog region is swallowed,
            // so closing still ends normally when that region isn't registered.
            try
            {
                regionManager.Regions["SettingsDialogContentRegion"]?.RemoveAll();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
