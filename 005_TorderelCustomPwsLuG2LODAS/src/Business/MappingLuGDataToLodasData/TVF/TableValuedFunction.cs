/*
 * Pairs the name of one table-valued function with the SqlParameter list used to call it, with one
 * constructor for each of the three argument counts the functions take.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData.TVF
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Because this is a struct with a List property, copies share the same list, so changing
    /// parameters through one copy affects every copy.
    /// </summary>
    public struct TableValuedFunction
    {
        public TableValuedFunction(string name, int berater, int mandant)
        {
            Name = name;

            // Here the parameter types are inferred from the int values rather than set
            // explicitly.
            SqlParameterList = new List<SqlParameter>
            {
                new SqlParameter("@Berater", berater),
                new SqlParameter("@Mandant", mandant)
            };
        }

        public TableValuedFunction(string name, int berater, int mandant, DateTime dateTo)
        {
            Name = name;

            SqlParameterList = new List<SqlParameter>
            {
                new SqlParameter("@ToDate", SqlDbType.DateTime){Value = dateTo},
                new SqlParameter("@Berater", SqlDbType.Int){Value = berater},
                new SqlParameter("@Mandant", SqlDbType.Int){Value = mandant},
            };
        }

        public TableValuedFunction(string name, int berater, int mandant, DateTime dateTo, DateTime dateFrom)
        {
            Name = name;

            // List order becomes argument order in the generated call, so FromDate comes before
            // ToDate here, followed by adviser and then client.
            SqlParameterList = new List<SqlParameter>
            {
                new SqlParameter("@FromDate", SqlDbType.DateTime){Value = dateFrom},
                new SqlParameter("@ToDate", SqlDbType.DateTime){Value = dateTo},
                new SqlParameter("@Berater", SqlDbType.Int){Value = berater},
                new SqlParameter("@Mandant", SqlDbType.Int){Value = mandant},
            };
        }

        public string Name { get; set; }
        public List<SqlParameter> SqlParameterList { get; set; }
    }
}
