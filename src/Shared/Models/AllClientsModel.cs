/*
 * Pairs a client ID with a name. CreateRandom picks each from its own seven-item list, so an ID
 * and a name need not match by position.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class AllClientsModel
    {
        public int ClientId { get; set; }
        public string Name { get; set; }

        public void CreateRandom(Random random)
        {
            var clientIds = new[] { 1, 2, 3, 4, 5, 6, 7 };
            var names = new[] { "Universal MSP", "Local MSP", "Gregorian Institute" , "Mike's Shake Shack", "McKinsey LLC", "Smithsonian Institute", "DARPA" };

            ClientId = clientIds[random.Next(7)];
            Name = names[random.Next(7)];
        }
    }
}
