/*
 * Holds one integer ID, which CreateRandom sets to a random value from 1 to 7.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class AttentionRequired
    {
        public int AttentionRequiredId { get; set; }

        public void CreateRandom(Random random)
        {
            var attentionRequiredIds = new[] { 1, 2, 3, 4, 5, 6, 7 };

            AttentionRequiredId = attentionRequiredIds[random.Next(7)];
        }
    }
}
