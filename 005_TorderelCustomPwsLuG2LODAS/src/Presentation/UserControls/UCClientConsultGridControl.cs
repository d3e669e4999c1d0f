/*
 * Hosts a seven-column grid where each row holds an adviser number, a backup client number, an
 * optional target client number, a read-only client name, a three-state wage-account checkbox, a
 * MM/YYYY billing month and a read-only status. Cell events check each entry as it is typed.
 * ValidateDataGrid checks a whole row before AddRow appends another row or the
 * GetConsultClientMetaData overloads turn rows into MetaData with a date range. InsertRows and
 * UpdateDataGridView fill and refresh rows from database records. CellValidating sets the shared
 * _bNewLine flag after the month or status cell passes, and PreviewKeyDown reads it to add a row
 * when Tab leaves the last cell.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls
{
  using System;
  using System.ComponentModel;
  using System.Data;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;

  using De.Torderel.CPWS.Framework.Utils.Helpers;
  using De.Torderel.CPWS.Framework.Utils.Logging;

  using Torderel.Custom.Pws.LuG2LODAS.Business;
  using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
  using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

  /// <summary>
  /// Column positions fixed in InitializeComponent are used as raw indexes throughout. Results
  /// travel in Result objects whose ErrorMessage usually holds a message code that callers
  /// translate with XmlErrorMessageTranslator. Most public methods catch every exception and return
  /// its text instead of throwing.
  /// </summary>
  public class UCClientConsultGridControl : UserControl
  {
    #region constructor

    public UCClientConsultGridControl()
    {
      InitializeComponent();
    }

    #endregion

    #region private methods

    /// <summary>
    /// Reports a duplicate when another row already holds the same adviser number and the same
    /// number in mandantColumnIndex. The checked row's edited text is compared with the committed
    /// Value of the other rows. Either cell empty in the checked row skips the search and succeeds.
    /// A duplicate gives code 023 for column 1 or 024 for column 2, appended to error. Non-numeric
    /// text makes int.Parse throw, which is caught and returned as a failure carrying the exception
    /// text.
    /// </summary>
    private Result CheckConsultClientUnique(DataGridViewRow row, int beraterColumnIndex, int mandantColumnIndex, ref string error)
    {
      var r = new Result(false, "");
      try
      {
        bool bOkay = true;
        var mandantText = row.Cells[mandantColumnIndex].EditedFormattedValue.ToString();
        var beraterText = row.Cells[beraterColumnIndex].EditedFormattedValue.ToString();

        if (!string.IsNullOrEmpty(mandantText) && !string.IsNullOrEmpty(beraterText))
        {
          int mandantId = int.Parse(mandantText);
          int beraterId = int.Parse(beraterText);

          foreach (DataGridViewRow dgv in ctrlConsultClientGridView.Rows)
          {
            object berater = dgv.Cells[beraterColumnIndex].Value;
            object mandant = dgv.Cells[mandantColumnIndex].Value;

            // Rows with null or empty cells, such as a blank row just added, are skipped.
            if (mandant != null && berater != null && !string.IsNullOrEmpty(berater.ToString()) && !string.IsNullOrEmpty(mandant.ToString())) // zB. Zeile korrekt hinzugefuegt                            
            {
              // The row != dgv test keeps the checked row from matching itself.
              if (Convert.ToInt32(berater.ToString()) == beraterId && Convert.ToInt32(mandant.ToString()) == mandantId && (row != dgv))
              {
                bOkay = false;
                break;
              }
            }
          }
        }

        if (!bOkay)
        {
          if (mandantColumnIndex == 1)
          {
            r.ErrorMessage = "023";   // Beraternummer darf nur einmal mit dieser Sicherungsnummer vorkommen
          }
          else if (mandantColumnIndex == 2)
          {
            r.ErrorMessage = "024";   // Beraternummer darf nur einmal mit dieser Mandantendiscriminator (LODAS-Mandantnr.) vorkommen
          }

          error = error + r.ErrorMessage;

          return r;
        }
        r.OpSucceeded = true;
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "CheckConsultClientUnigue: " + ex.Message);
      }
      return r;
    }
    #endregion

    #region public methods
    public UCDataGridView GetConsultClientGridView()
    {
      return ctrlConsultClientGridView;
    }

    /// <summary>
    /// Checks a row in a fixed order: empty adviser or backup number, duplicate adviser plus backup
    /// number, duplicate adviser plus target number, one adviser across all rows, then the billing
    /// month. The empty checks and the month only collect codes in strError, while the duplicate
    /// and adviser checks return at once with their own code. Only a row with nothing collected
    /// reaches CheckNukoConfiguration. Any collected error is replaced by the single code 030.
    /// </summary>
    public Result ValidateDataGrid(DataGridViewRow oRow)
    {
      var r = new Result(false, "");
      var strError = "";
      try
      {
        // Berater-Nr
        if (string.IsNullOrEmpty(oRow.Cells[0].EditedFormattedValue.ToString()))
        {
          r.ErrorMessage = "005";   // Beraternummer darf nicht leer bleiben.
          strError += r.ErrorMessage;
        }

        // Mandanten-Nr (Sicherung)
        if (string.IsNullOrEmpty(oRow.Cells[1].EditedFormattedValue.ToString()))
        {
          r.ErrorMessage = "006";   // Mandantennummer darf nicht leer bleiben.
          strError += r.ErrorMessage;
        }

        // r is replaced here, so a 005 or 006 code lives on only in strError, which ends in 030
        // below.
        r = CheckConsultClientUnique(oRow, 0, 1, ref strError);

        if (!r.OpSucceeded)
        {
          return r;
        }

        r = CheckConsultClientUnique(oRow, 0, 2, ref strError);

        if (!r.OpSucceeded)
        {
          return r;
        }

        // UniqueBeraterNummer is true only when no other filled row has a different adviser
        // number, so every row must share one adviser; code 336 otherwise.
        if (oRow.Cells[0].Value != null && !UniqueBeraterNummer(oRow.Cells[0].Value.ToString()))
        {
          r.OpSucceeded = false;
          r.ErrorMessage = "336";
          return r;
        }

        var dtTo = DateTime.MinValue;

        if (!string.IsNullOrEmpty(oRow.Cells[5].EditedFormattedValue.ToString()))
        {
          string d1 = oRow.Cells[5].EditedFormattedValue.ToString();
          // FormatDateTimeDDMMYYYY rewrites d1 in place into a form Convert.ToDateTime can read;
          // its ErrorMessage is appended whether or not it succeeded.
          r = ControlsValidator.FormatDateTimeDDMMYYYY(ref d1, false);
          strError += r.ErrorMessage;

          if (r.OpSucceeded)
          {
            dtTo = Convert.ToDateTime(d1);
            // A January month is no error. SuccessMsg 334 stays on r through the end, because
            // later steps set only OpSucceeded and ErrorMessage, and AddRow shows it as a hint.
            if (dtTo.Month == 1)
            {
              r.SuccessMsg = "334"; // Hinweis: Bei Datum bis Januar kann keine Lohnkontenübernahmen durchgeführt werden.
            }
          }
        }
        else
        {
          r.ErrorMessage = "Datum (bis): " + XmlErrorMessageTranslator.GetMessageValue("007"); // Datum (bis) darf nicht leer bleiben
          strError += r.ErrorMessage;
        }
        if (strError == "")
        {
          int nBeraterNr = 0;
          int nMandantNr = 0;

          // TryParse leaves 0 on failure, but both cells are non-empty here and already passed the
          // cell checks.
          int.TryParse(oRow.Cells[0].EditedFormattedValue.ToString(), out nBeraterNr);
          int.TryParse(oRow.Cells[1].EditedFormattedValue.ToString(), out nMandantNr);

          // CheckNukoConfiguration decides on the parsed adviser and backup numbers; code 504 when
          // it returns false.
          if (ControlsValidator.CheckNukoConfiguration(nBeraterNr, nMandantNr))
          {
            r.OpSucceeded = true;
            r.ErrorMessage = string.Empty;
          }
          else
          {
            r.OpSucceeded = false;
            r.ErrorMessage = "504";
          }
        }
        else
        {
          r.OpSucceeded = false;
          r.ErrorMessage = "030";   // Bitte geben Sie Informationen fuer den/die Berater(-in), den/die Mandanten und ab welchen Monat die Mandantendatensicherung importiert werden soll.
        }
      }
      catch (Exception ex)
      {
        r.OpSucceeded = false;
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "ValidateDataGrid (DataGridViewRow row): " + ex.Message);
      }
      return r;
    }

    /// <summary>
    /// The query selects filled rows whose column 0 differs from berater, and any such row makes
    /// the result false. Rows with a null Value are ignored, so a blank new row or an empty grid
    /// gives true.
    /// </summary>
    private bool UniqueBeraterNummer(string berater)
    {
      var query =
        from row in ctrlConsultClientGridView.Rows.Cast<DataGridViewRow>()
        where row.Cells[0].Value != null && row.Cells[0].Value.ToString() != berater
        select row;
      return query.Any() ? false : true;
    }

    /// <summary>
    /// Rows are removed before the DataSource is detached. The state fields are reset, so AddRow
    /// records the adviser number again and Tab adds no row until a month cell passes validation.
    /// </summary>
    public void Clear()
    {
      ctrlConsultClientGridView.Rows.Clear();
      if (ctrlConsultClientGridView.DataSource != null)
      {
        ctrlConsultClientGridView.DataSource = null;
      }
      _nCurrentConsult = 0;
      _nCurrentRow = 0;
      _bNewLine = false;
    }

    /// <summary>
    /// The first row is added without checks. Later rows are added only when the current last row
    /// passes ValidateDataGrid. A failed check adds nothing and still returns OpSucceeded true,
    /// with the error code left in ErrorMessage for the caller to show.
    /// </summary>
    public Result AddRow()
    {
      var r = new Result(false, "");
      try
      {
        bool bOkay = false;
        if (ctrlConsultClientGridView.Rows.Count == 0)
        {
          bOkay = true;
        }
        else
        {
          r = ValidateDataGrid(ctrlConsultClientGridView.Rows[ctrlConsultClientGridView.Rows.Count - 1]);
          if (r.OpSucceeded)
          {
            // A January hint unticks the wage-account box of the row just checked and shows
            // message 334 before the new row is added.
            if (r.SuccessMsg != "")
            {
              ControlsValidator.DataGridView_CellFocus(
                  ctrlConsultClientGridView,
                  ctrlConsultClientGridView.Rows.Count - 1,
                  4);     // Hinweis: Bei Datum bis Januar kann keine Lohnkontenübernahmen durchgeführt werden.
              ctrlConsultClientGridView.Rows[ctrlConsultClientGridView.Rows.Count - 1].Cells[4].Value = 0;
              MessageBox.Show(
                  XmlErrorMessageTranslator.GetMessageValue(r.SuccessMsg),
                  XmlErrorMessageTranslator.GetMessageCaption(r.SuccessMsg),
                  MessageBoxButtons.OK,
                  MessageBoxIcon.Information);
            }
            bOkay = true;
            // Keeps the adviser number of the first row that passes here until Clear resets it.
            if (_nCurrentConsult == 0)
            {
              _nCurrentConsult = int.Parse(ctrlConsultClientGridView.Rows[ctrlConsultClientGridView.Rows.Count - 1].Cells[0].Value.ToString());
            }
          }
        }

        if (bOkay)
        {
          ctrlConsultClientGridView.Rows.Add();
          ctrlConsultClientGridView.Focus();
          // New rows start with the wage-account box ticked; 1 converts to true when the metadata
          // is built.
          ctrlConsultClientGridView.Rows[ctrlConsultClientGridView.Rows.Count - 1].Cells[4].Value = 1;
        }
        r.OpSucceeded = true;
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "AddRow: " + ex.Message);
      }
      return r;
    }

    /// <summary>
    /// Removes the current row. With no current row, reading CurrentRow throws, and the exception
    /// text comes back with OpSucceeded false. Non-numeric adviser or client text also ends in the
    /// catch before anything is removed.
    /// </summary>
    public Result DeleteRow()
    {
      var r = new Result(false, "");
      try
      {
        int nMand = 0;
        int nBerater = 0;

        if (ctrlConsultClientGridView.CurrentRow.Cells[0].Value != null && !string.IsNullOrEmpty(ctrlConsultClientGridView.CurrentRow.Cells[0].Value.ToString()))
        {
          nBerater = Convert.ToInt32(ctrlConsultClientGridView.CurrentRow.Cells[0].Value.ToString());
        }

        if (ctrlConsultClientGridView.CurrentRow.Cells[1].Value != null && !string.IsNullOrEmpty(ctrlConsultClientGridView.CurrentRow.Cells[1].Value.ToString()))
        {
          nMand = Convert.ToInt32(ctrlConsultClientGridView.CurrentRow.Cells[1].Value.ToString());
        }

        if (0 < ctrlConsultClientGridView.Rows.Count)
        {
          ctrlConsultClientGridView.Rows.RemoveAt(ctrlConsultClientGridView.CurrentRow.Index);
        }
        r.OpSucceeded = true;
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
      }
      return r;
    }

    //get clientconsult metadata
    public Result GetConsultClientMetaData(out MetaData oConsultClientMetaData)
    {
      // Works on the current row only. With no current row or a failed validation, the result
      // stays OpSucceeded false with an empty message and a null output. The row overload
      // validates the same row once more before building the MetaData.
      var r = new Result(false, "");
      oConsultClientMetaData = null;

      try
      {
        if (ctrlConsultClientGridView.CurrentRow != null)
        {
          var result = ValidateDataGrid(ctrlConsultClientGridView.CurrentRow);

          if (result.OpSucceeded)
          {
            r = GetConsultClientMetaData(ctrlConsultClientGridView.CurrentRow, out oConsultClientMetaData);
          }
        }
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "GetConsultClientMetaData(out MetaData metaData): " + ex.Message);
      }
      return r;
    }

    //get clientconsult metadata
    public Result GetConsultClientMetaData(out MetaData[] oConsultClientMetaData, out string[] strDateTo)
    {
      var r = new Result(false, "");
      oConsultClientMetaData = null;
      strDateTo = null;

      MetaData oESMetaData = null;
      string oESstrDateTo = null;

      try
      {
        // gehe das Datagrid noch einmal durch wegen einmaliger Zeilenerstellung über validatedatagrid
        int i = 0;
        // Gives one entry per grid row in row order. Rows that fail validation leave a null entry,
        // and strDateTo holds the raw month text only for rows that passed. An empty grid leaves
        // both arrays null and OpSucceeded false; otherwise OpSucceeded is true even if every
        // entry is null.
        foreach (DataGridViewRow oRow in ctrlConsultClientGridView.Rows)
        {
          oESMetaData = null;
          GetConsultClientMetaData(oRow, out oESMetaData, out oESstrDateTo);

          if (oConsultClientMetaData == null)
          {
            // The arrays are sized by RowCount on the first pass, so index i stays in bounds for
            // every row.
            oConsultClientMetaData = new MetaData[ctrlConsultClientGridView.RowCount];
          }
          if (strDateTo == null)
          {
            strDateTo = new string[ctrlConsultClientGridView.RowCount];
          }

          oConsultClientMetaData[i] = oESMetaData;
          strDateTo[i] = oESstrDateTo;
          i++;
          r.OpSucceeded = true;
        }

      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "GetConsultClientMetaData(out [] MetaData metaData): " + ex.Message);
      }
      return r;
    }

    //get clientconsult metadata
    public Result GetConsultClientMetaData(out MetaData[] oConsultClientMetaData)
    {
      var r = new Result(false, "");
      oConsultClientMetaData = null;

      MetaData oESMetaData = null;

      try
      {
        // gehe das Datagrid noch einmal durch wegen einmaliger Zeilenerstellung über validatedatagrid
        int i = 0;
        // Same per-row pass as the overload above, without the month text: failing rows give null
        // entries, and an empty grid leaves the array null.
        foreach (DataGridViewRow oRow in ctrlConsultClientGridView.Rows)
        {
          oESMetaData = null;
          GetConsultClientMetaData(oRow, out oESMetaData);

          if (oConsultClientMetaData == null)
          {
            oConsultClientMetaData = new MetaData[ctrlConsultClientGridView.RowCount];
          }
          oConsultClientMetaData[i] = oESMetaData;
          i++;
          r.OpSucceeded = true;
        }

      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "GetConsultClientMetaData(out [] MetaData metaData): " + ex.Message);
      }
      return r;
    }

    /// <summary>
    /// Builds MetaData from committed cell Values after ValidateDataGrid passes; a failed
    /// validation returns OpSucceeded false with null metaData. The target client number is set
    /// only when column 2 has text. The range always starts on 1 January of the resulting year.
    /// </summary>
    public Result GetConsultClientMetaData(DataGridViewRow currentRow, out MetaData metaData)
    {
      var r = new Result(false, "");
      metaData = null;


      try
      {
        if (currentRow != null)
        {
          var result = ValidateDataGrid(currentRow);

          if (result.OpSucceeded)
          {
            metaData = new MetaData
            {
              BeraterLODAS = Convert.ToInt32(currentRow.Cells[0].Value.ToString()),
              MandantLODAS = Convert.ToInt32(currentRow.Cells[1].Value.ToString())
            };

            if (!string.IsNullOrEmpty(currentRow.Cells[2].EditedFormattedValue.ToString()))
            {
              metaData.MandantLODASSpec = Convert.ToInt32(currentRow.Cells[2].Value.ToString());
            }

            var d1 = currentRow.Cells[5].Value.ToString();
            r = ControlsValidator.FormatDateTimeDDMMYYYY(ref d1, false);
            if (!r.OpSucceeded)
            {
              return r;
            }
            metaData.DateTo = Convert.ToDateTime(d1);

            // Nachtrag 26.01.2010 da bei einem JAN bis-Datum eine Fehlermeldung angezeigt wird
            // wird ESLA und LAHKW hier auf false gesetzt
            if (metaData.DateTo.Month != 1)
            {
              // Any month but January moves back one month, so the range ends with the month
              // before the billing month. For month 05, DateTo moves to month 4 and is then
              // rebuilt with the day GetLastDay gives for month 4. DateFrom becomes 1 January of
              // that year.
              metaData.DateTo = metaData.DateTo.AddMonths(-1);
              metaData.IsJanuary = false;
            }
            else
            {
              // January keeps its own month, so DateTo and DateFrom both fall in January.
              metaData.IsJanuary = true;
            }

            int year = metaData.DateTo.Year;
            int month = metaData.DateTo.Month;

            var day = ControlsValidator.GetLastDay(metaData.DateTo.Month, metaData.DateTo.Year);
            metaData.DateTo = new DateTime(year, month, day);

            metaData.DateFrom = new DateTime(year, 1, 1);

            if (currentRow.Cells[4].Value != null)
            {
              // The cell may hold the strings True or False, the ints 0 or 1 from AddRow, or a
              // CheckState from the click handler; each converts to a bool. An unset cell counts
              // as ticked.
              metaData.ApplyLA = Convert.ToBoolean(currentRow.Cells[4].Value);
            }
            else
            {
              metaData.ApplyLA = true;
            }

            if (metaData.IsJanuary)
            {
              r.SuccessMsg = "334"; // Hinweis: Bei Datum bis Januar kann keine Lohnkontenübernahmen durchgeführt werden.
              // January forces ApplyLA off whatever the checkbox holds.
              metaData.ApplyLA = false;
            }

            r.OpSucceeded = true;
          }
        }
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, " GetConsultClientMetaData(DataGridViewRow currentRow, out MetaData metaData): " + ex.Message);
      }
      return r;
    }

    /// <summary>
    /// Same steps as the overload above, and also returns the raw column 5 text in dateTo; dateTo
    /// stays null when validation fails.
    /// </summary>
    public Result GetConsultClientMetaData(DataGridViewRow currentRow, out MetaData metaData, out string dateTo)
    {
      var r = new Result(false, "");
      metaData = null;
      dateTo = null;

      try
      {
        if (currentRow != null)
        {
          var result = ValidateDataGrid(currentRow);

          if (result.OpSucceeded)
          {
            metaData = new MetaData
            {
              BeraterLODAS = Convert.ToInt32(currentRow.Cells[0].Value.ToString()),
              MandantLODAS = Convert.ToInt32(currentRow.Cells[1].Value.ToString())
            };

            if (!string.IsNullOrEmpty(currentRow.Cells[2].EditedFormattedValue.ToString()))
            {
              metaData.MandantLODASSpec = Convert.ToInt32(currentRow.Cells[2].Value.ToString());
            }

            var d1 = currentRow.Cells[5].Value.ToString();
            // Captured before the ref call rewrites d1, so callers get the month exactly as shown
            // in the cell.
            dateTo = d1;
            r = ControlsValidator.FormatDateTimeDDMMYYYY(ref d1, false);
            if (!r.OpSucceeded)
            {
              return r;
            }

            metaData.DateTo = Convert.ToDateTime(d1);

            // Nachtrag 26.01.2010 da bei einem JAN bis-Datum eine Fehlermeldung angezeigt wird
            // wird ESLA und LAHKW hier auf false gesetzt
            if (metaData.DateTo.Month != 1)
            {
              // Same one-month shift as the other row overload; both must change together to keep
              // the ranges identical.
              metaData.DateTo = metaData.DateTo.AddMonths(-1);
              metaData.IsJanuary = false;
            }
            else
            {
              metaData.IsJanuary = true;
            }

            int year = metaData.DateTo.Year;
            int month = metaData.DateTo.Month;

            var day = ControlsValidator.GetLastDay(metaData.DateTo.Month, metaData.DateTo.Year);
            metaData.DateTo = new DateTime(year, month, day);

            metaData.DateFrom = new DateTime(year, 1, 1);

            if (currentRow.Cells[4].Value != null)
            {
              metaData.ApplyLA = Convert.ToBoolean(currentRow.Cells[4].Value);
            }
            else
            {
              metaData.ApplyLA = true;
            }

            if (metaData.IsJanuary)
            {
              r.SuccessMsg = "334"; // Hinweis: Bei Datum bis Januar kann keine Lohnkontenübernahmen durchgeführt werden.
              metaData.ApplyLA = false;
            }

            r.OpSucceeded = true;
          }
        }
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, " GetConsultClientMetaData(DataGridViewRow currentRow, out MetaData metaData): " + ex.Message);
      }
      return r;
    }

    /// <summary>
    /// Reads every adviser and client record with its status name. For each grid row, it copies the
    /// status and any non-null client name from records with the same adviser and backup client
    /// number, comparing every row with every record. An empty or null adviser or client cell makes
    /// the conversion throw and ends the refresh: rows already handled keep their new values, and
    /// the failure is returned.
    /// </summary>
    public Result UpdateDataGridView()
    {
      var r = new Result(false, "");
      try
      {
        DataTable dt = Common.AppWorkDb.GetDataTable("select a.Beraternummer,a.Mandantennummer,a.Mandantenname,b.StatusName from TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme a inner join TORDEREL.LuG_tbl_STATUS b on a.StatusID = b.StatusID order by a.Mandantennummer");

        foreach (DataGridViewRow row in ctrlConsultClientGridView.Rows)
        {
          var b = Convert.ToInt32(row.Cells[0].Value.ToString());
          var m = Convert.ToInt32(row.Cells[1].Value.ToString());

          foreach (DataRow dr in dt.Rows)
          {
            if (b == (int)dr["Beraternummer"] && m == (int)dr["Mandantennummer"])
            {
              // When several records match, the last one in Mandantennummer order wins.
              row.Cells[6].Value = (string)dr["StatusName"];
              // Der Mandantenname wird neu geladen, wenn er im Rechenzentrum hinterlegt ist
              if (dr["Mandantenname"].GetType() != Type.GetType("System.DBNull"))
              {
                row.Cells[3].Value = (string)dr["Mandantenname"];
              }
            }
          }
        }
        r.OpSucceeded = true;
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, "Fehler beim Update der Mandantendaten aus dem Rechenzentrum");
      }
      return r;
    }
    /// <summary>
    /// Appends one row and fills it from a database record; Rows.Add returns the new index, which
    /// the loop finds by counting rows. The casts need int, string and DateTime values in the
    /// record. Otherwise the row stays added but partly filled, and the cast error is returned.
    /// </summary>
    public Result InsertRows(DataRow dr)
    {
      var result = new Result(false, string.Empty);
      try
      {
        var row = ctrlConsultClientGridView.Rows.Add();
        int i = 0;
        foreach (DataGridViewRow dgvRow in ctrlConsultClientGridView.Rows)
        {
          if (i == row)
          {
            dgvRow.Cells[0].Value = (int)dr["Beraternummer"];
            dgvRow.Cells[1].Value = (int)dr["Mandantennummer"];

            // A NULL target number gives an empty string, -1 leaves the cell unset, and any other
            // value is shown.
            if (DBNull.Value != dr["MandantennummerSpec"])
            {
              if (-1 != (int)dr["MandantennummerSpec"])
              {
                dgvRow.Cells[2].Value = (int)dr["MandantennummerSpec"];
              }
            }
            else
            {
              dgvRow.Cells[2].Value = string.Empty;
            }
            dgvRow.Cells[3].Value = (string)dr["Mandantenname"];
            bool ESLA = Convert.ToBoolean(dr["Lohnkonto"]);
            dgvRow.Cells[4].Value = ESLA;
            // Writes the date back as MM/YYYY with a leading zero below month 10 (month 3 becomes
            // 03), matching the column's input format.
            dgvRow.Cells[5].Value =
              ((((DateTime)dr["DatumBis"]).Month < 10) ? "0" + ((DateTime)dr["DatumBis"]).Month.ToString() : ((DateTime)dr["DatumBis"]).Month.ToString()) + "/" + ((DateTime)dr["DatumBis"]).Year.ToString();
            dgvRow.Cells[6].Value = (string)dr["StatusName"];
          }
          i++;
        }
        // A cell that went into edit mode when the row was added shows the values just set.
        ctrlConsultClientGridView.RefreshEdit();
        result.OpSucceeded = true;
      }
      catch (Exception ex)
      {
        result.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, ex.Message);
      }
      return result;
    }

    /// <summary>
    /// Stops at the first failing row and returns its result; an empty grid succeeds.
    /// </summary>
    public Result ValidateDataGridView()
    {
      var r = new Result(false, "");

      try
      {
        foreach (DataGridViewRow dgvRow in ctrlConsultClientGridView.Rows)
        {
          r = ValidateDataGrid(dgvRow);
          if (!r.OpSucceeded)
          {
            return r;
          }
        }
        r.OpSucceeded = true;
      }
      catch (Exception ex)
      {
        r.ErrorMessage = ex.Message;
        LoggingService.Log(LogLevelEnum.Error, ex.Message);
      }
      return r;
    }

    /// <summary>
    /// The client name column is read-only, so entering it sends Tab to move on to the next cell.
    /// </summary>
    private void ctrlConsultClientGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
    {
      if (e.ColumnIndex == 3)
      {
        SendKeys.Send("{TAB}");
      }
    }

    /// <summary>
    /// Does nothing while column 0 is read-only, as after LockFields(true), so a locked grid never
    /// grows from the keyboard.
    /// </summary>
    private void ctrlConsultClientGridView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      if (ctrlConsultClientGridView.CurrentCell == null)
      {
        return;
      }
      if (ctrlConsultClientGridView.Columns[0].ReadOnly)
      {
        return;
      }

      var nCol = ctrlConsultClientGridView.CurrentCell.ColumnIndex;
      var nRow = ctrlConsultClientGridView.CurrentCell.RowIndex;
      // Anzahl der Spalten
      var nColCount = ctrlConsultClientGridView.Columns.Count - 1;
      // Anzahl der Zeilen
      var nRowCount = ctrlConsultClientGridView.Rows.Count - 1;

      // Tab adds a row only from the last cell of the last row, and only after CellValidating has
      // set _bNewLine. AddRow's code is shown even though it reports success, because a failed row
      // check comes back only through ErrorMessage.
      if (e.KeyCode == Keys.Tab && nCol == nColCount && nRow == nRowCount && _bNewLine)
      {
        Result r = AddRow();
        if (r.ErrorMessage != "")
        {
          MessageBox.Show(
            XmlErrorMessageTranslator.GetMessageValue(r.ErrorMessage),
            XmlErrorMessageTranslator.GetMessageCaption(r.ErrorMessage),
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
        }

        // Read-only styling is reapplied to every column after the attempt.
        foreach (DataGridViewColumn dgvc in ctrlConsultClientGridView.Columns)
        {
          ControlsValidator.SetReadOnlyDataGridStyle(dgvc, dgvc.ReadOnly);
        }
      }
    }

    /// <summary>
    /// Collapses the three checkbox states to two: indeterminate and unchecked both store
    /// Unchecked, and checked stores Checked. Clicks on the header row, index -1, are ignored.
    /// </summary>
    private void ctrlConsultClientGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.ColumnIndex == 4 && e.RowIndex != -1)
      {
        if (ctrlConsultClientGridView.CurrentCell.EditedFormattedValue.ToString() == CheckState.Indeterminate.ToString() || ctrlConsultClientGridView.CurrentCell.EditedFormattedValue.ToString() == CheckState.Unchecked.ToString())
        {
          ctrlConsultClientGridView.CurrentCell.Value = CheckState.Unchecked;
        }
        else
        {
          ctrlConsultClientGridView.CurrentCell.Value = CheckState.Checked;
        }
      }
    }

    /// <summary>
    /// Leaving the target client column commits its text at once and checks the adviser plus target
    /// number against the other rows. A duplicate shows the translated message and clears the cell.
    /// An empty cell stores an empty string, which the uniqueness and metadata code treat as not
    /// set.
    /// </summary>
    private void ctrlConsultClientGridView_CellLeave(object sender, DataGridViewCellEventArgs e)
    {
      // gesicherte Mandantennummer
      if (e.ColumnIndex == 2)
      {
        if (ctrlConsultClientGridView.CurrentCell.EditedFormattedValue.ToString() == "")
        {
          ctrlConsultClientGridView.CurrentCell.Value = "";

        }
        else
        {
          ctrlConsultClientGridView.CurrentCell.Value = ctrlConsultClientGridView.CurrentCell.EditedFormattedValue;

          var strError = "";
          var r = CheckConsultClientUnique(ctrlConsultClientGridView.CurrentRow, 0, 2, ref strError);

          if (!r.OpSucceeded)
          {
            MessageBox.Show(
              XmlErrorMessageTranslator.GetMessageValue(r.ErrorMessage),
              XmlErrorMessageTranslator.GetMessageCaption(r.ErrorMessage),
              MessageBoxButtons.OK,
              MessageBoxIcon.Information);
            ctrlConsultClientGridView.CurrentCell.Value = "";
          }
          // RefreshEdit and EndEdit push the changed Value into the editing control and commit it.
          ctrlConsultClientGridView.RefreshEdit();
          ctrlConsultClientGridView.EndEdit();
        }
      }
    }
    #endregion

    /// <summary>
    /// Runs for every cell the user leaves, and first makes that cell current so the validators
    /// read its edited value. Empty cells pass here; ValidateDataGrid reports them later.
    /// </summary>
    private void ctrlDataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
      // EndEdit below raises CellValidating again on Mono's grid; the inner call has nothing to add.
      if (_bValidating)
      {
        return;
      }
      _bValidating = true;
      try
      {
        ctrlConsultClientGridView.CurrentCell = ctrlConsultClientGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];

        var oResult = new Result(true, "");
        switch (e.ColumnIndex)
        {
          case 0: // Beraternummer
            if (!string.IsNullOrEmpty(ctrlConsultClientGridView.CurrentCell.EditedFormattedValue.ToString()))
            {
              oResult =
                ControlsValidator.ValidateNumValue(
                  ctrlConsultClientGridView.CurrentCell,
                  true,
                  true,
                  4,
                  7,
                  "vier",
                  "sieben",
                  ControlTypes.Consult);
              // >= 4 und < 8 (<= 7)
              if (!oResult.OpSucceeded)
              {
                // The field name is put in front of the validator's message before it is shown.
                oResult.ErrorMessage = "Beraternummer: " + oResult.ErrorMessage;
              }
            }
            break;
          case 1: // Sicherungsnummer
          // Backup and target client numbers share one rule with the limits 1 and 5.
          case 2: // Mandantendiscriminator
            if (!string.IsNullOrEmpty(ctrlConsultClientGridView.CurrentCell.EditedFormattedValue.ToString()))
            {
              oResult =
                ControlsValidator.ValidateNumValue(
                  ctrlConsultClientGridView.CurrentCell,
                  true,
                  true,
                  1,
                  5,
                  "ein",
                  "fünf",
                  ControlTypes.Client);
              // >= 1 und < 6 (<= 5)
              if (!oResult.OpSucceeded)
              {
                oResult.ErrorMessage = "Mandantennummer: " + oResult.ErrorMessage;
              }
            }
            break;
          case 5: // Datum bis
            if (!string.IsNullOrEmpty(ctrlConsultClientGridView.CurrentCell.EditedFormattedValue.ToString()))
            {
              oResult = ControlsValidator.ValidateDate(ctrlConsultClientGridView.CurrentCell);
              if (!oResult.OpSucceeded)
              {
                oResult.ErrorMessage = "Abrechnung ab: " + oResult.ErrorMessage;
              }
            }
            break;

          // Status, name and checkbox columns need no check, so oResult stays successful.
          case 6:
            break;
        }

        if (oResult.OpSucceeded)
        {
          ctrlConsultClientGridView.RefreshEdit();
          ctrlConsultClientGridView.EndEdit();

          // Only a passing month or status cell arms Tab-to-add-row; any other passing cell
          // disarms it.
          if (e.ColumnIndex == 5 || e.ColumnIndex == 6)
          {
            _bNewLine = true;
            _nCurrentRow = e.RowIndex;
          }
          else
          {
            _bNewLine = false;
          }
          e.Cancel = false;
        }
        else
        {
          ctrlConsultClientGridView.RefreshEdit();
          ctrlConsultClientGridView.EndEdit();
          // Cancel keeps focus in the failing cell until its value passes or is emptied.
          e.Cancel = true;
          MessageBox.Show(oResult.ErrorMessage, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      catch (Exception ex)
      {
        // Exceptions are only logged; e.Cancel stays false, so focus can leave the cell.
        LoggingService.Log(LogLevelEnum.Error, "ctrlDataGridView_CellValidating: " + ex.Message);
      }
      finally
      {
        _bValidating = false;
      }
    }

    private bool _bValidating;

    /// <summary>
    /// rowIndex must name an existing row; focus goes to its adviser cell.
    /// </summary>
    public void SetFocusLine(int rowIndex)
    {
      ctrlConsultClientGridView.CurrentCell = ctrlConsultClientGridView[0, rowIndex];
    }

    /// <summary>
    /// Sets ReadOnly only on columns 0, 1, 4 and 5. Name and status stay read-only from the
    /// designer, and the target client column stays editable either way. Locking column 0 also
    /// stops PreviewKeyDown from adding rows.
    /// </summary>
    public void LockFields(bool bState)
    {
      foreach (DataGridViewColumn coloumn in ctrlConsultClientGridView.Columns)
      {
        if (coloumn.Index != 2 && coloumn.Index != 3 && coloumn.Index != 6)
        {
          coloumn.ReadOnly = bState;
        }
      }
    }

    /// <summary>
    /// Needs at least one row; on an empty grid the indexer throws.
    /// </summary>
    public void SetCellFocusFirstCell()
    {
      ctrlConsultClientGridView.CurrentCell = ctrlConsultClientGridView[0, 0];
      ctrlConsultClientGridView.CurrentCell.Selected = true;
      ctrlConsultClientGridView.Focus();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the grid with its seven columns in the order the code indexes them. Users cannot add
    /// or delete rows, so rows come only from code such as AddRow and InsertRows, and EditOnEnter
    /// starts editing as soon as a cell is entered. The checkbox column is three-state, uses the
    /// strings True and False as values and shows False for a null cell.
    /// </summary>
    private void InitializeComponent()
    {
      DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
      hpClientConsultSelect = new HelpProvider();
      ctrlConsultClientGridView = new UCDataGridView();
      dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
      dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
      Column1 = new DataGridViewTextBoxColumn();
      dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
      dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
      dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
      dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
      ((ISupportInitialize)(ctrlConsultClientGridView)).BeginInit();
      SuspendLayout();
      // 
      // ctrlConsultClientGridView
      // 
      ctrlConsultClientGridView.AllowUserToAddRows = false;
      ctrlConsultClientGridView.AllowUserToDeleteRows = false;
      ctrlConsultClientGridView.AllowUserToResizeColumns = false;
      ctrlConsultClientGridView.AllowUserToResizeRows = false;
      ctrlConsultClientGridView.BackgroundColor = SystemColors.Window;
      ctrlConsultClientGridView.CellBorderStyle = DataGridViewCellBorderStyle.Raised;
      ctrlConsultClientGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      ctrlConsultClientGridView.Columns.AddRange(new DataGridViewColumn[] {
            dataGridViewTextBoxColumn1,
            dataGridViewTextBoxColumn2,
            Column1,
            dataGridViewTextBoxColumn3,
            dataGridViewCheckBoxColumn1,
            dataGridViewTextBoxColumn4,
            dataGridViewTextBoxColumn5});
      ctrlConsultClientGridView.Dock = DockStyle.Fill;
      ctrlConsultClientGridView.EditMode = DataGridViewEditMode.EditOnEnter;
      ctrlConsultClientGridView.GridColor = SystemColors.ControlLight;
      ctrlConsultClientGridView.Location = new Point(0, 0);
      ctrlConsultClientGridView.MultiSelect = false;
      ctrlConsultClientGridView.Name = "ctrlConsultClientGridView";
      ctrlConsultClientGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      ctrlConsultClientGridView.Size = new Size(671, 294);
      ctrlConsultClientGridView.TabIndex = 1;
      ctrlConsultClientGridView.CellContentClick += new DataGridViewCellEventHandler(this.ctrlConsultClientGridView_CellContentClick);
      ctrlConsultClientGridView.CellEnter += new DataGridViewCellEventHandler(this.ctrlConsultClientGridView_CellEnter);
      ctrlConsultClientGridView.CellLeave += new DataGridViewCellEventHandler(this.ctrlConsultClientGridView_CellLeave);
      ctrlConsultClientGridView.CellValidating += new DataGridViewCellValidatingEventHandler(this.ctrlDataGridView_CellValidating);
      ctrlConsultClientGridView.PreviewKeyDown += new PreviewKeyDownEventHandler(this.ctrlConsultClientGridView_PreviewKeyDown);
      // 
      // dataGridViewTextBoxColumn1
      // 
      dataGridViewTextBoxColumn1.HeaderText = "Berater-Nr.";
      dataGridViewTextBoxColumn1.MaxInputLength = 7;
      dataGridViewTextBoxColumn1.MinimumWidth = 4;
      dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      dataGridViewTextBoxColumn1.Resizable = DataGridViewTriState.False;
      dataGridViewTextBoxColumn1.SortMode = DataGridViewColumnSortMode.NotSortable;
      dataGridViewTextBoxColumn1.Width = 80;
      // 
      // dataGridViewTextBoxColumn2
      // 
      dataGridViewTextBoxColumn2.HeaderText = "Mandanten-Nr. (Sicherung)";
      dataGridViewTextBoxColumn2.MaxInputLength = 5;
      dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      dataGridViewTextBoxColumn2.Resizable = DataGridViewTriState.False;
      dataGridViewTextBoxColumn2.SortMode = DataGridViewColumnSortMode.NotSortable;
      dataGridViewTextBoxColumn2.Width = 80;
      // 
      // Column1
      // 
      Column1.HeaderText = "Mandanten-Nr. (LODAS)";
      Column1.MaxInputLength = 5;
      Column1.Name = "Column1";
      Column1.Resizable = DataGridViewTriState.False;
      Column1.SortMode = DataGridViewColumnSortMode.NotSortable;
      Column1.Width = 80;
      // 
      // dataGridViewTextBoxColumn3
      // 
      dataGridViewTextBoxColumn3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewTextBoxColumn3.HeaderText = "Mandantenname";
      dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
      dataGridViewTextBoxColumn3.ReadOnly = true;
      dataGridViewTextBoxColumn3.Resizable = DataGridViewTriState.False;
      dataGridViewTextBoxColumn3.SortMode = DataGridViewColumnSortMode.NotSortable;
      // 
      // dataGridViewCheckBoxColumn1
      // 
      dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle1.NullValue = "False";
      dataGridViewCheckBoxColumn1.DefaultCellStyle = dataGridViewCellStyle1;
      dataGridViewCheckBoxColumn1.FalseValue = "False";
      dataGridViewCheckBoxColumn1.HeaderText = "Lohnkonten Übernahme ";
      dataGridViewCheckBoxColumn1.IndeterminateValue = "False";
      dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
      dataGridViewCheckBoxColumn1.ThreeState = true;
      dataGridViewCheckBoxColumn1.TrueValue = "True";
      dataGridViewCheckBoxColumn1.Width = 80;
      // 
      // dataGridViewTextBoxColumn4
      // 
      dataGridViewTextBoxColumn4.HeaderText = "Abrechnung ab (MM/JJJJ)";
      dataGridViewTextBoxColumn4.MaxInputLength = 7;
      dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
      dataGridViewTextBoxColumn4.Resizable = DataGridViewTriState.False;
      dataGridViewTextBoxColumn4.SortMode = DataGridViewColumnSortMode.NotSortable;
      dataGridViewTextBoxColumn4.Width = 80;
      // 
      // dataGridViewTextBoxColumn5
      // 
      dataGridViewTextBoxColumn5.HeaderText = "Status";
      dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
      dataGridViewTextBoxColumn5.ReadOnly = true;
      dataGridViewTextBoxColumn5.Resizable = DataGridViewTriState.False;
      dataGridViewTextBoxColumn5.SortMode = DataGridViewColumnSortMode.NotSortable;
      dataGridViewTextBoxColumn5.Width = 150;
      // 
      // UCClientConsultGridControl
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(ctrlConsultClientGridView);
      DoubleBuffered = true;
      Name = "UCClientConsultGridControl";
      Size = new Size(671, 294);
      ((ISupportInitialize)(ctrlConsultClientGridView)).EndInit();
      ResumeLayout(false);

    }

    #region DataGridView Parameter

    private IContainer components;
    /// <summary>
    /// GetConsultClientGridView hands out this same instance, so changes made by callers apply
    /// directly to these rows.
    /// </summary>
    private UCDataGridView ctrlConsultClientGridView;
    private HelpProvider hpClientConsultSelect;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private DataGridViewTextBoxColumn Column1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
    private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;

    #endregion

    /// <summary>
    /// Adviser number of the first row AddRow validated; zero before that and after Clear.
    /// </summary>
    private int _nCurrentConsult;
    /// <summary>
    /// Index of the last row whose month or status cell passed validation; reset to zero by Clear.
    /// </summary>
    private int _nCurrentRow;
    /// <summary>
    /// Set when the month or status cell passes validation, cleared by any other passing cell or by
    /// Clear; PreviewKeyDown adds a row on Tab only while it is true.
    /// </summary>
    private bool _bNewLine;
  }
}
