/*
 * Row model for one client on the clients dashboard, holding its site, policy, deployment and
 * computer-count fields, with CreateRandom filling it with sample values.
 */
using System;

namespace ZalmeVo.Dashboard.Clients
{
	public class DashboardClientsClient
	{
		public string ClientName { get; set; }
		public int ClientId { get; set; }

		public string BelnetiaSiteName { get; set; }
		public string BelnetiaSiteStatus { get; set; }
		public string BelnetiaSiteId { get; set; }

		public bool AutoDeployEnabled { get; set; }
		public bool AutomateScansEnabled { get; set; }
		public string SiteDefaultPolicyName { get; set; }

		public string ServerPolicyName { get; set; }
		public string WorkstationPolicyName { get; set; }

		public string BelnetiaSiteKeycode { get; set; }

		public string WorkstationBelnetiaGroupName { get; set; }
		public string ServerBelnetiaGroupName { get; set; }

		/// <summary>
		/// Picks each value from a small fixed array using the given Random. ClientId is always 1,
		/// and the two computer counts are left unset. When the keycode pick is null or empty,
		/// which is two of the five choices, the site name is cleared to null.
		/// </summary>
		public void CreateRandom( Random random)
		{
			ClientName = new string[] { "Allergan", "Ciena", "Emcor", "Fisher", "Genzyme", "Ingram", "Kroger" }[random.Next(7)];
			ClientId = 1;

			BelnetiaSiteName = new string[] { "Home", "China Office", "New York Office", "Main Office" }[random.Next(4)];
			BelnetiaSiteStatus = new string[] { "Active", "Deactivated", "Suspended" }[random.Next(3)];
			BelnetiaSiteId = new string[] { "4e60cf87-7e92-198f-a6b9-a871d266b5a7", "4e60cf87-7e92-198f-a6b9-aaaaaaaaa" }[random.Next(2)];

			// Even and odd results of random.Next() are about equally likely, so each flag is a
			// coin flip.
			AutoDeployEnabled = random.Next() % 2 == 0;
			AutomateScansEnabled = random.Next() % 2 == 0;
			SiteDefaultPolicyName = new string[] { "Default", "Severe", "Intermediate", "Light" }[random.Next(4)];

			BelnetiaSiteKeycode = new string[] { "XXXX-XXXX-XXXX-0001", "XXXX-XXXX-XXXX-0002", "XXXX-XXXX-XXXX-0003", null, "" }[random.Next(5)];
			BelnetiaSiteName = string.IsNullOrEmpty( BelnetiaSiteKeycode) ? null : BelnetiaSiteName;
			}
		public int InfectedComputersCount { get; set; }
		public int AttentionRequiredComputersCount { get; set; }
	}
}
