/*
 * Runs the mapping steps for one MetaData over a shared LugToLodasDbContext. The steps are:
 * fetching the imported tables, converting each of them into one or more target tables, and
 * collecting warnings. ConvertLuGDataTablesToLodasDataTables takes the list that
 * GetLuGDataTableList produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas
{
    public class LuGToLodasMappingController
    {
        private readonly LugToLodasDbContext _lugToLodasDbContext;
        private readonly MetaData _metaData;

        public LuGToLodasMappingController(LugToLodasDbContext lugToLodasDbContext, MetaData metaData)
        {
            _lugToLodasDbContext = lugToLodasDbContext;
            _metaData = metaData;
        }

        /// <summary>
        /// Fails with a message when no MetaData was given. Otherwise it returns the context's
        /// result unchanged.
        /// </summary>
        public Result GetLuGDataTableList(out List<DataTable> luGDataTableList)
        {
            var result = new Result() {OpSucceeded = false};
            luGDataTableList = null;

            try
            {
                if (_metaData == null)
                {
                    result.ErrMsg = "MetaData ist nicht initialisiert!";
                    return result;
                }
                //Get Importing Table for errors
                return _lugToLodasDbContext.GetLuGImportTableList(out luGDataTableList, _metaData);
            }
            catch (Exception ex)
            {
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "LuGToLodasMappingController.GetLuGDataTableList() failed : " + ex.Message);
                result.ErrMsg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Clears LuG_tbl_Konvertierungsproblem before converting, so that table keeps only entries
        /// from this run. Each input table may produce several output tables, and all of them go
        /// into one flat list in input order. An empty input gives an empty output and success,
        /// while a null input fails. An exception leaves the list partly filled.
        /// </summary>
        public Result ConvertLuGDataTablesToLodasDataTables(List<DataTable> luGDataTableList, out List<DataTable> lodasImportDataTableList)
        {
            var result = new Result() {OpSucceeded = false};

            lodasImportDataTableList = null;
            if (luGDataTableList == null)
            {
                result.ErrMsg = "LuGDataTableList ist leer";
                return result;
            }

            try
            {
                lodasImportDataTableList = new List<DataTable>();
                _lugToLodasDbContext.ExecuteQuery("delete from TORDEREL.LuG_tbl_Konvertierungsproblem");
                foreach (var datatable in luGDataTableList)
                {
                    var dataTable = new List<DataTable>();
                    // If the call leaves dataTable null, nothing is added for that input table.
                    _lugToLodasDbContext.GetMappingDataLuGToLodas(datatable, ref dataTable);

                    if (dataTable != null)
                    {
                        foreach (var dt in dataTable)
                        {
                            lodasImportDataTableList.Add(dt);
                        }
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "LuGToLodasMappingController.ConvertLuGDataTablesToLodasDataTables() failed : " + ex.Message);
                result.ErrMsg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Warnings are collected only when ApplyLA is set. Otherwise the call succeeds with a null
        /// list, so callers need to accept null.
        /// </summary>
        public Result GetWarningTableList(out List<DataTable> warningDataTableList)
        {
            var result = new Result() {OpSucceeded = false};
            warningDataTableList = null;
            var luGToLodasWarnings = new LuGToLodasWarnings();
            if (_metaData == null)
            {
                result.ErrMsg = "MetaData ist nicht initialisiert!";
                return result;
            }
            if (_metaData.ApplyLA)
            {
                result = luGToLodasWarnings.GetWarningDataTableList(out warningDataTableList, _metaData);
                if (!result.OpSucceeded)
                {
                    return result;
                }
            }
            result.OpSucceeded = true;
            return result;
        }
    }
}
