using LabTech.Interfaces;
using ZalmeVo.Core.Database;

namespace ZalmeVo.LabTech.Monitors
{
    /// <summary>
    /// Name-to-id projection of an `AlertTemplate` row, used to look up an existing template before
    /// importing it.
    /// </summary>
    public class AlertTemplate
    {
        public int AlertActionID { get; set; }
        public string Name { get; set; }
    }
}
