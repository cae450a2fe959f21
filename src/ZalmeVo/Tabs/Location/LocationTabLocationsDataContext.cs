/*
 * Connects the location tab's view to its model. A refresh runs Model.Load through a Loader that
 * shows a message over the dashboard navigation control, and passes UpdateView as the second
 * callback. UpdateView subscribes to the model, so any later property change writes the model back
 * to the database in the background.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZalmeVo.Annotations;
using ZalmeVo.Core.Interfaces;
using ControlCenter = ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Tabs.Location.Interfaces;



namespace ZalmeVo.Tabs.Location
{
	public class LocationTabLocationsDataContext : IDataContext
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public ICommand RefreshCommand
		{
			// A new RelayCommand is built on each read; it ignores its parameter and starts an
			// asynchronous refresh.
			get { return new Core.RelayCommand(Refresh); }
		}

		public ILocationTabModel Model { get; set; }

		public LocationTabLocationsDataContext()
		{
			Model = new LocationTabLocationsModel();
		}

		public void RefreshData()
		{
			Model.Load(ControlCenter.ControlCenterInstance.UseMockData);
		}


		public void RefreshDataAsync()
		{
			var loader = new Core.Loader.Loader(ControlCenter.ControlCenterInstance.DashboardNavigationUserControl,
				"Refreshing location data...");
			loader.RunAsync(RefreshData, UpdateView);
			
		}

		public void UpdateView()
		{
			// Removing before adding leaves exactly one subscription however many refreshes run,
			// so one change never triggers duplicate saves.
			DeactivateSaveOnPropertyChanged();
			ActivateSaveOnPropertyChanged();
		}
		
		private void SaveDataAsync(object obj)
		{
			var loader = new Core.Loader.Loader();
			loader.RunAsync(SaveData, null);
		}

		private void SaveData()
		{
			Model.Save();
		}
		
		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Any model property change, whichever property it names, saves the whole model.
			SaveDataAsync(null);
		}

		public void ActivateSaveOnPropertyChanged()
		{
			Model.PropertyChanged += OnModelPropertyChanged;
		}

		public void DeactivateSaveOnPropertyChanged()
		{
			Model.PropertyChanged -= OnModelPropertyChanged;
		}

		// ReSharper disable once UnusedParameter.Local
		private void Refresh(object obj)
		{
			RefreshDataAsync();
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
