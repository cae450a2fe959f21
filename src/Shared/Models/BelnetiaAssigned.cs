/*
 * Holds one integer ID that CreateRandom fills with a value from 1 to 7, using the caller's Random
 * instance.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class BelnetiaAssigned
    {
        public int BelnetiaAssignedId { get; set; }

        /// <summary>
        /// Picks an ID from 1 to 7.
        /// </summary>
        public void CreateRandom(Random random)
        {
            var belnetiaAssignedIds = new[] { 1, 2, 3, 4, 5, 6, 7 };

            // Next(7) returns 0 to 6, which always indexes within the array; for example, 3 yields
            // ID 4.
            BelnetiaAssignedId = belnetiaAssignedIds[random.Next(7)];
        }
    }
}
