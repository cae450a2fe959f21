/*
 * Describes a threat seen on a computer. CreateRandom fills only LastSeen and ThreatsPerDay,
 * leaving the other properties at their defaults: null strings, zero, and DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class ThreatHistory
    {
        public int ComputerId { get; set; }
        public string ClientId { get; set; }
        public int ThreatsPerDay { get; set; }
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        public string FileName { get; set; }
        public string PathName { get; set; }
        public string MalwareGroup { get; set; }


        public void CreateRandom(Random random)
        {
            // Each fixed date has midnight as its time. LastSeen and ThreatsPerDay come from
            // separate draws, so ThreatsPerDay is 1 to 7 whichever date is chosen.
            var lastSeens = new[] { new DateTime(2019,2,25) , new DateTime(2018,12,24), new DateTime(2018,12,23), new DateTime(2019,2,22), new DateTime(2019,2,21), new DateTime(2019,1,25), new DateTime(2019,1,14) };
            var threatsPerDayValues = new[] { 1, 2, 3, 4, 5, 6, 7 };

            LastSeen = lastSeens[random.Next(7)];
            ThreatsPerDay = threatsPerDayValues[random.Next(7)];

        }

    }
}
