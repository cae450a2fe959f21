/*
 * Declares two lookups: a list of machine ids, and a map from machine id to computer id.
 */
using System.Collections.Generic;

namespace ZalmeVo.Database.Interfaces
{
    public interface IComputersRepository
    {
        IList<string> GetMachineIdsList();
        IDictionary<string, int> GetMachineIdComputerIdDictionary();
    }
}
