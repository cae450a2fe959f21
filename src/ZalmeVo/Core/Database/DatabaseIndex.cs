/*
 * Plain data holder for an index: its type, name, owning table and covered columns.
 */
using System;
using System.Collections.Generic;

namespace ZalmeVo.Core.Database
{
    public class DatabaseIndex : IDatabaseIndex
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public IDatabaseTable Table { get; set; }

        public IList<IDatabaseColumn> Columns { get; set; }

    }

}
