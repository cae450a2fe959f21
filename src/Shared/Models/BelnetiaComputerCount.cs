/*
 * Pairs a client ID with a computer count. CreateRandom draws each from its own list, so any
 * count, from 0 to 74, can land on any client.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class BelnetiaComputerCount
    {
        public int ComputerCount { get; set; }
        public int ClientId { get; set; }

        public void CreateRandom(Random random)
        {
            var clientIds = new[] { 1, 2, 3, 4, 5, 6, 7 };
            var computerCounts = new[] { 0, 2, 13, 4, 5, 26, 74 };

            ComputerCount = computerCounts[random.Next(7)];
            ClientId = clientIds[random.Next(7)];
        }
    }
}
