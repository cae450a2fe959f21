namespace ZalmeVo.Dashboard.Computers.Interfaces
{
    /// <summary>
    /// A computer as the dashboard and the computer tab read it.
    /// </summary>
    public interface IDashboardComputersComputer
    {
        int ComputerId { get; set; }
        bool Is64Bit { get; set; }
    }
}
