/*
 * Drives the two stages of the conversion on a DbLugToLodas object, which is bound to the
 * application work database when the caller passes none. GetData first adjusts the metadata with
 * the wage-tax date, then reads the list of imported source tables. Mapping turns each of those
 * tables into zero or more target tables. It clears the conversion-problem table beforehand, so
 * the warnings it returns come only from the current run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using De.Torderel.CPWS.Framework.Utils;
using Torderel.Custom.Pws.LuG2LODAS.Business;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LuG
{
    public class DataLug
    {
        /// <summary>
        /// luGDataTableList stays null on every failure. The Result from GetLuGImportTableList is
        /// returned unchanged.
        /// </summary>
        public Result GetData(MetaData metaData, DbLugToLodas dbLugToLodas, out List<DataTable> luGDataTableList)
        {
            Result result = new Result() { OpSucceeded = false, };
            luGDataTableList = null;

            try
            {
                if (metaData == null)
                {
                    result.ErrMsg = "MetaData ist nicht initialisiert!"; 
                    return result;
                }

                // A new DbLugToLodas is created only when the caller passes none, so each such
                // call opens its own instance.
                if (dbLugToLodas == null)
                    dbLugToLodas = new DbLugToLodas(Common.AppWorkDb);

                // The metadata is passed by reference so GetLStDate can adjust it before the
                // tables are read. A failure stops the method before any table is read.
                result = dbLugToLodas.GetLStDate(ref metaData);
                if (!result.OpSucceeded)
                    return result;

               return dbLugToLodas.GetLuGImportTableList(out luGDataTableList, metaData);
            }
            catch (Exception Ex)
            {
                LoggingService.Log(LogLevelEnum.debug, "DataTransform.Start() failed : " + Ex.Message);
                result.ErrMsg = Ex.Message;
            }
            return result;
        }

        /// <summary>
        /// A null input list fails with a message before anything is touched. An empty list
        /// succeeds and returns an empty lodasDataTableList.
        /// </summary>
        public Result Mapping(List<DataTable> luGDataTableList, DbLugToLodas dbLugToLodas, MetaData metaData, out List<DataTable> lodasDataTableList, out List<DataTable> warningDataTableList)
        {
            Result result = new Result() { OpSucceeded = false, };
            lodasDataTableList = null;
            warningDataTableList = null;

            if (luGDataTableList == null)
            {
                result.ErrMsg = "LuGDataTableList ist leer";
                return result;
            }

            try
            {
                lodasDataTableList = new List<DataTable>();

                if (dbLugToLodas == null)
                    dbLugToLodas = new DbLugToLodas(Common.AppWorkDb);

                // Clears earlier conversion problems before mapping, so GetWarningDataTableList
                // sees only the warnings written during this run.
                dbLugToLodas.ExecuteQuery("delete from TORDEREL.LuG_tbl_Konvertierungsproblem");

                foreach (DataTable dt in luGDataTableList)
                {
                    List<DataTable> dataTables = new List<DataTable>();
                    // Each source table can yield several target tables. They are appended in the
                    // order of the source list, and a null list adds nothing.
                    dbLugToLodas.GetMappingDataLuGToLodas(dt, ref dataTables);

                    if (dataTables != null)
                    {
                        foreach (DataTable dt2 in dataTables)
                        {
                            lodasDataTableList.Add(dt2);
                        }
                    }
                }
                // Warnings are only read when ApplyLA is set. Otherwise warningDataTableList stays
                // null even though the call succeeds.
                if (metaData.ApplyLA)
                {
                    result = dbLugToLodas.GetWarningDataTableList(out warningDataTableList, metaData);
                    if (!result.OpSucceeded)
                        return result;
                }
                
                result.OpSucceeded = true;

            }
            catch (Exception Ex)
            {
                LoggingService.Log(LogLevelEnum.debug, "DataLug.Mapping() failed : " + Ex.Message);
                result.ErrMsg = Ex.Message;
            }
            return result;
        }
    }
}
