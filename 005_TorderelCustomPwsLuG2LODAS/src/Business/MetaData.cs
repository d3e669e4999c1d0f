/*
 * Holds the settings of one transfer run: Berater and Mandant numbers on the LuG and LODAS sides,
 * the output target, the payroll period and a separate wage tax period. Objects start with -1
 * placeholders or are filled through the full constructor. They are then handed to the SQL
 * provider, which writes these values into query placeholders. CopyMetaDataObject makes a copy
 * whose end date can be moved one month forward.
 */
using System;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Presentation;

namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
    public class MetaData
    {
        #region LODAS
        public int BeraterLODAS { get; set; }
        public int MandantLODAS { get; set; }
        public int MandantLODASSpec { get; set; }
        #endregion


        #region LuG
        public int BeraterLuG { get; set; }
        public int MandantLuG { get; set; }
        #endregion

        public string OutputFile { get; set; }
        public string OutputDir { get; set; }
        public bool ApplyLA { get; set; }
        public MetaDataStates MetaDataState { get; set; }

        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }

        public string LuGVersion { get; set; }

        public DateTime LSTDateFrom { get; set; }
        public DateTime LSTDateTo { get; set; }

        public bool LSTDataToLODAS { get; set; }

        public bool IsJanuary { get; set; }

        /// <summary>
        /// Counts calendar months from DateFrom to DateTo inclusive and ignores the day. November
        /// of year Y to February of Y+1 gives |(12(Y+1)+2) - (12Y+11)| + 1 = 4. Math.Abs makes a
        /// reversed range count the same, and equal months give 1.
        /// </summary>
        public int MonthCount
        {
            get
            {
                return Math.Abs((12 * this.DateTo.Year + this.DateTo.Month) -
                    (12 * this.DateFrom.Year + this.DateFrom.Month)) + 1;
            }
        }

        #region ctors

        /// <summary>
        /// Every number defaults to -1, so queries filled from this object carry -1 until real
        /// values are set. Both period dates start at the current time, and both wage tax dates at
        /// ControlsValidator.NotDate.
        /// </summary>
        public MetaData()
        {
            this.Initialize(-1, -1, -1, -1, -1,
                "LuG2LodasImport", "", true, DateTime.Now, DateTime.Now, MetaDataStates.Unknown, ControlsValidator.NotDate, ControlsValidator.NotDate);
        }

        public MetaData(int beraterLODAS, int mandantLODAS, int mandantLODASSpec, int beraterLuG,
            int mandantLuG, string outputFile, string outputDir, bool bApplyLA, DateTime dateFrom, DateTime dateTo, MetaDataStates metaDataState, DateTime lstDateFrom, DateTime lstDateTo, bool bLSTDataToLODAS = true)
        {
            this.Initialize(beraterLODAS, mandantLODAS, mandantLODASSpec, beraterLuG,
                mandantLuG, outputFile, outputDir, bApplyLA, dateFrom, dateTo, metaDataState, lstDateFrom, lstDateTo, bLSTDataToLODAS);
        }

        /// <summary>
        /// Sets every property except LuGVersion and IsJanuary, which stay null and false until
        /// assigned directly.
        /// </summary>
        private void Initialize(int beraterLODAS, int mandantLODAS, int mandantLODASSpec, int beraterLuG,
            int mandantLuG, string outputFile, string outputDir, bool bApplyLA, DateTime dateFrom, DateTime dateTo, MetaDataStates metaDataState, DateTime lstDateFrom, DateTime lstDateTo, bool bLSTDataToLODAS = true)
        {
            this.BeraterLODAS = beraterLODAS;
            this.MandantLODAS = mandantLODAS;
            this.MandantLODASSpec = mandantLODASSpec;
            this.BeraterLuG = beraterLuG;
            this.MandantLuG = mandantLuG;
            this.OutputFile = outputFile;
            this.OutputDir = outputDir;
            this.ApplyLA = bApplyLA;
            this.MetaDataState = metaDataState;
            this.DateFrom = dateFrom;
            this.DateTo = dateTo;
            this.LSTDateTo = lstDateTo;
            this.LSTDateFrom = lstDateFrom;
            this.LSTDataToLODAS = bLSTDataToLODAS;
        }
        #endregion

        #region CopyObject
        /// <summary>
        /// Copies through the full constructor, so LuGVersion and IsJanuary are not carried over.
        /// With boMonthAdd, the copy's DateTo moves by DateTime.AddMonths, which clamps the day:
        /// the 31st of January becomes the last day of February. The source object is left
        /// unchanged.
        /// </summary>
        public MetaData CopyMetaDataObject(bool boMonthAdd)
        {
            MetaData metaData = new MetaData(this.BeraterLODAS, this.MandantLODAS, this.MandantLODASSpec, this.BeraterLuG,
                this.MandantLuG, this.OutputFile, this.OutputDir, this.ApplyLA, this.DateFrom, this.DateTo,
                this.MetaDataState, this.LSTDateFrom, this.LSTDateTo, this.LSTDataToLODAS);

            if (boMonthAdd)
            {
                metaData.DateTo = metaData.DateTo.AddMonths(1);
            }

            return metaData;
        }
        #endregion
    }
}
