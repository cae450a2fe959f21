/*
 * Carries only a computer's integer ID, with no behaviour.
 */
using System.ComponentModel.DataAnnotations;

namespace Shared.Models
{
    public class Uninstalled
    {
        public int ComputerID { get; set; }
    }
}
