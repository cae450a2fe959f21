// Stand-in for the LabTech host's SDK (LabTech.Interfaces): the query types the plug-in hands
// to IDatabaseAccess.
using System.Collections.Generic;

namespace LabTech.Interfaces
{
    public interface IQueryParameter
    {
        string Name { get; }
        string Data { get; }
    }

    /// <summary>
    /// Keeps the name without a leading '@': the database access adds it when it binds the value.
    /// </summary>
    public class QueryParameter : IQueryParameter
    {
        public QueryParameter(string name, string data)
        {
            Name = name != null && name.StartsWith("@") ? name.Substring(1) : name;
            Data = data;
        }

        public string Name { get; }
        public string Data { get; }
    }

    public interface IParameterizedQuery
    {
        string Query { get; set; }
        List<IQueryParameter> Parameters { get; set; }
    }

    public class ParameterizedQuery : IParameterizedQuery
    {
        public string Query { get; set; }
        public List<IQueryParameter> Parameters { get; set; } = new List<IQueryParameter>();
    }
}
