/*
 * Holds the auto-deploy exclusion flag of one location and reads it from, or writes it to, the
 * plugin's locations table. LocationId must be set before a database Load or Save. Both setters
 * raise PropertyChanged only on an actual change, and the data context answers each such event
 * with a Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LabTech.Interfaces;
using ZalmeVo.Annotations;
using ZalmeVo.Core;
using ZalmeVo.Core.Interfaces;
using ControlCenter = ZalmeVo.LabTech.ControlCenter;
using ZalmeVo.Tabs.Location.Interfaces;


namespace ZalmeVo.Tabs.Location
{
	public class LocationTabLocationsModel : ILocationTabModel
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private int _locationId;
		private bool _excludeAutoDeploy;

		public int LocationId
		{
			get { return _locationId; }
			set
			{
				if (value == _locationId)
				{
					return;
				}
				_locationId = value;
				OnPropertyChanged("LocationId");
			}
		}


		public bool ExcludeAutoDeploy
		{
			get { return _excludeAutoDeploy; }
			set
			{
				if (value == _excludeAutoDeploy)
				{
					return;
				}
				_excludeAutoDeploy = value;
				OnPropertyChanged("ExcludeAutoDeploy");
			}
		}

		public void LoadMock()
		{
			// Next() is non-negative, so Next() % 2 is 0 or 1, which converts to false or true.
			ExcludeAutoDeploy = Convert.ToBoolean(ControlCenter.ControlCenterInstance.RandomNumberGenerator.Next() % 2);
		}

		public void Load(bool loadMock = false)
		{
			if (loadMock)
			{
				LoadMock();
				return;
			}

			// 0 is the field's default, so before LocationId is set the query is skipped and
			// ExcludeAutoDeploy keeps its current value.
			if (LocationId == 0)
			{
				return;
			}
			// IFNULL turns a stored NULL into 1, so a row without a value also reads as excluded.
			var query = new ParameterizedQuery
			{
				Query = "SELECT IFNULL(ExcludeAutoDeploy, 1) AS ExcludeAutoDeploy FROM `plugin_belnetia3_locations` WHERE `LocationId` = @LocationId;",
				Parameters = new List<IQueryParameter> { new QueryParameter("@LocationId", LocationId.ToString()) }
			};
			var dataTable = ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedQuery(query).Tables[0];


			//if dataTable.Rows.Count == 0, this location is stored with default values (IE. it has not been saved)
			//ExcludeAutoDeploy is true by default
			if (dataTable.Rows.Count < 1)
			{
				ExcludeAutoDeploy = true;
				return;
			}

			var row = dataTable.Rows[0];
			// For a numeric column value, 0 converts to false and any other number to true.
			ExcludeAutoDeploy = Convert.ToBoolean(row["ExcludeAutoDeploy"]);
		}

		public void Save()
		{
			var query = new ParameterizedQuery();
			// When the insert hits an existing key, only ExcludeAutoDeploy is overwritten with the
			// new value.
			query.Query = "INSERT INTO `plugin_belnetia3_locations` (LocationId, ExcludeAutoDeploy) VALUES (@LocationId, @ExcludeAutoDeploy) ON DUPLICATE KEY UPDATE ExcludeAutoDeploy = VALUES(ExcludeAutoDeploy);";
			query.Parameters = new List<IQueryParameter> { new QueryParameter("@LocationId", LocationId.ToString()), new QueryParameter("@ExcludeAutoDeploy", HelperMethods.BooleanToString(ExcludeAutoDeploy)), };
			ControlCenter.ControlCenterInstance.DatabaseAccess.ParameterizedNonQuery(query);
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
