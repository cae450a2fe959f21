/*
 * Hosts the settings view of one location. The id given at construction is pushed into the model
 * when the control loads, which starts an asynchronous refresh, and the save-on-change
 * subscription is removed on unload.
 */
using System.Windows;
using System.Windows.Controls;


namespace ZalmeVo.Tabs.Location
{
	/// <summary>
	/// Interaction logic for LocationTabLocationsUserControl.xaml
	/// </summary>
	public partial class LocationTabLocationsUserControl : UserControl
	{
		private readonly int _locationId;

		public LocationTabLocationsUserControl(int locationId)
		{
			_locationId = locationId;
			InitializeComponent();
		}

		private void LocationTabLocationsUserControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			var context = (LocationTabLocationsDataContext)DataContext;
			// The id must be set before the refresh, because Load skips the query while LocationId
			// is 0.
			context.Model.LocationId = _locationId;
			context.RefreshDataAsync();
		}

		/// <summary>
		/// Detaching stops changes made after unloading from being saved.
		/// </summary>
		private void LocationTabLocationsUserControl_OnUnloaded(object sender, RoutedEventArgs e)
		{
			((LocationTabLocationsDataContext)DataContext).DeactivateSaveOnPropertyChanged();
		}
	}
}
