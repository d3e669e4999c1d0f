/*
 * Holds the outcome of a check: a success flag plus error and success messages, all freely
 * settable. CheckDataValue creates one as failed with an empty message and appends German text to
 * ErrMsg.
 */
namespace De.Torderel.CPWS.Framework.Utils.Helpers
{
  /// <summary>
  /// Enthält das Ergebnis einer Operation samt Meldungen
  /// </summary>
	public class Result
	{
		// Members
		#region Members

    /// <summary>
    /// Erfolgsstatus
    /// </summary>
    private bool _opSucceeded;

    /// <summary>
    /// Fehlermeldung
    /// </summary>
    private string _errMsg = string.Empty;
    private string _successMsg = string.Empty;
		#endregion

		// Accessors
		#region Accessors	
    /// <summary>
    /// Erfolgsstatus
    /// </summary>
    public bool OpSucceeded
    {
      get { return _opSucceeded; }
      set { _opSucceeded = value; }
    }

    /// <summary>
    /// Fehlermeldung
    /// </summary>
		public string ErrMsg
		{
      get { return _errMsg; }
      set { _errMsg = value; }
		}

    /// <summary>
    /// Fehlermeldung (derselbe Wert wie ErrMsg)
    /// </summary>
    public string ErrorMessage
    {
      get { return _errMsg; }
      set { _errMsg = value; }
    }

    /// <summary>
    /// Erfolgsmeldung
    /// </summary>
    public string SuccessMsg
    {
      get { return _successMsg; }
      set { _successMsg = value; }
    }
		#endregion

    /// <summary>
    /// Leaves OpSucceeded false and both messages empty.
    /// </summary>
    public Result()
		{
		}

		/// <summary>
		/// Sets only the flag and the error message, so SuccessMsg keeps its empty default; a null
		/// errMsg is stored as null.
		/// </summary>
		public Result(bool opSucceeded, string errMsg)
		{
			_opSucceeded = opSucceeded;
			_errMsg = errMsg;
		}
	}//Result
}
