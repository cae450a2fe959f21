/*
 * Holds one integer ID, which CreateRandom sets to a random value from 1 to 7.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class Infected
    {
        public int InfectedId { get; set; }

        public void CreateRandom(Random random)
        {
            var infectedIds = new[] { 1, 2, 3, 4, 5, 6, 7 };

            InfectedId = infectedIds[random.Next(7)];
        }
    }
}
