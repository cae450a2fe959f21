/*
 * Loads the threat history of one computer into a bindable model. Load empties both item lists,
 * then either fills AllThreatHistoryItems with random mock items or reads the rows stored for
 * Computer.ComputerId. It then stamps LastDataRefreshDate from the newest refresh time in the
 * plugin's computers table. Every setter raises PropertyChanged only when the value actually
 * changes, and the model itself raises nothing when items are added to a list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ZalmeVo.Annotations;
using ZalmeVo.Core.Interfaces;
using ZalmeVo.Dashboard.Computers.Interfaces;
using ControlCenter = ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Tabs.Computer.ThreatHistory.Interfaces;

namespace ZalmeVo.Tabs.Computer.ThreatHistory
{
	public class ComputerTabThreatHistoryModel : IComputerTabThreatHistoryModel
	{
		private IDashboardComputersComputer _computer;
		private IList<IComputerTabThreatHistoryItem> _allThreatHistoryItems;
		private IList<IComputerTabThreatHistoryItem> _displayedThreatHistoryItems;

		private string _lastDataRefreshDate;
		public IDashboardComputersComputer Computer
		{
			get { return _computer; }
			set
			{
				// Reference comparison: assigning the same computer object again raises no
				// notification, even if its contents changed.
				if (ReferenceEquals(value, _computer))
				{
					return;
				}
				_computer = value;
				OnPropertyChanged("Computer");
			}
		}

		public IList<IComputerTabThreatHistoryItem> AllThreatHistoryItems
		{
			get { return _allThreatHistoryItems; }
			set
			{
				// For List and ObservableCollection, Equals compares references, so only a
				// different list instance notifies; adding to the current list does not raise this
				// event.
				if (Equals(value, _allThreatHistoryItems))
				{
					return;
				}
				_allThreatHistoryItems = value;
				OnPropertyChanged("AllThreatHistoryItems");
			}
		}

		public IList<IComputerTabThreatHistoryItem> DisplayedThreatHistoryItems
		{
			get { return _displayedThreatHistoryItems; }
			set
			{
				if (Equals(value, _displayedThreatHistoryItems))
				{
					return;
				}
				_displayedThreatHistoryItems = value;
				OnPropertyChanged("DisplayedThreatHistoryItems");
			}
		}

		public ComputerTabThreatHistoryModel()
		{
			DisplayedThreatHistoryItems = new ObservableCollection<IComputerTabThreatHistoryItem>();
			AllThreatHistoryItems = new ObservableCollection<IComputerTabThreatHistoryItem>();
		}

		public void LoadMock()
		{
			// Adds 25 randomly filled items to whatever list AllThreatHistoryItems currently holds
			// without clearing it, which is why Load calls Clear beforehand.
			for (var i = 0; i < 25; i++)
			{
				var threat = new ComputerTabThreatHistoryItem();
				threat.CreateRandom(ControlCenter.ControlCenterInstance.RandomNumberGenerator);
				AllThreatHistoryItems.Add(threat);
			}
		}
		public void Load(bool loadMock)
		{
			// Clearing first makes a reload replace the previous results instead of appending to
			// them, on both the mock and the database path.
			Clear();

			if (loadMock)
			{
				LoadMock();
				// The mock path returns before UpdateLastRefreshDateTimeStamp, so
				// LastDataRefreshDate keeps its previous value.
				return;
			}

			var query = new global::LabTech.Interfaces.ParameterizedQuery();
			query.Query = "SELECT * FROM `plugin_belnetia3_threathistory` WHERE `Computerid`=@ComputerId;";
			// Computer must be set before a non-mock Load; its id is passed as a string query
			// parameter rather than spliced into the SQL text.
			query.Parameters = new List<global::LabTech.Interfaces.IQueryParameter> { new global::LabTech.Interfaces.QueryParameter("@ComputerId", Convert.ToString(Computer.ComputerId)) };
			var threatHistoryDataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0];

			if (threatHistoryDataTable.Rows.Count > 0)
			{
				foreach (var row in threatHistoryDataTable.Rows.Cast<DataRow>())
				{
					// LastSeen is cast straight to DateTime, so a NULL column would throw; "g"
					// formats it as short date plus short time in the current culture. FileName
					// and PathName become null for NULL columns because of the as-cast.
					var threat = new ComputerTabThreatHistoryItem
					{
						LastSeen = ((DateTime)row["LastSeen"]).ToString("g"),
						FileName = row["FileName"] as string,
						PathName = row["PathName"] as string,
					};
					AllThreatHistoryItems.Add(threat);
				}

			}
			UpdateLastRefreshDateTimeStamp();
		}

		private void UpdateLastRefreshDateTimeStamp()
		{
			//SQL BASED DATE:
			var query = new global::LabTech.Interfaces.ParameterizedQuery();
			// With no WHERE clause this returns the most recent LastDataRefresh across all
			// computers in the table, not only this one.
			query.Query = "SELECT LastDataRefresh FROM plugin_belnetia3_computers ORDER BY LastDataRefresh DESC LIMIT 1";

			string lastDataRefreshDate = ((global::LabTech.Interfaces.IDatabaseAccess)ControlCenter.ControlCenterInstance.ControlCenter6).ParameterizedScalarQuery(query);
			// An empty result or the marker value -9999 is shown as N/A instead of being parsed.
			if (string.IsNullOrEmpty(lastDataRefreshDate) || lastDataRefreshDate == "-9999")
			{
				LastDataRefreshDate = "N/A";
			}
			else
			{
				DateTime dateTime = Convert.ToDateTime(lastDataRefreshDate);
				// The stored time is reformatted in the current thread's culture and labelled UTC
				// without any time-zone conversion.
				LastDataRefreshDate = $"{dateTime.ToString(Thread.CurrentThread.CurrentCulture)} UTC";
			}
		}

		public string LastDataRefreshDate
		{
			get { return _lastDataRefreshDate; }
			set
			{
				if (value == _lastDataRefreshDate)
				{
					return;
				}
				_lastDataRefreshDate = value;
				OnPropertyChanged("LastDataRefreshDate");
			}
		}


		public void Clear()
		{
			// Assigning new instances raises PropertyChanged for both properties, so bound views
			// switch to the empty lists.
			DisplayedThreatHistoryItems = new List<IComputerTabThreatHistoryItem>();
			AllThreatHistoryItems = new List<IComputerTabThreatHistoryItem>();
		}
		public event PropertyChangedEventHandler PropertyChanged;
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
