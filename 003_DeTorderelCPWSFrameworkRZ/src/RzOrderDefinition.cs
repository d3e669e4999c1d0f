/*
 * Plain data holder for one order: name, version, filter, consultant and client range, year, month
 * range, time stamp, response file path, and the fields keyed by name. Nullable members stay null
 * until set, and RzOrder's query builders need some of them. QueryCommand reads MonthFrom and
 * MonthTo with .Value, and the DALM command does the same with both year flags. RzOrder passes
 * FieldsByName through without copying, so adding or replacing fields here changes what every
 * order built on this definition sends.
 */
using System;
using System.Collections.Generic;

namespace De.Torderel.CPWS.Framework.RZ
{
    public class RzOrderDefinition
    {
        private string _name;
        private int? _consultant;
        private int? _client;
        private int? _clientBis;
        private int? _year;
        private int? _monthFrom;
        private bool? _monthFromCurrentYear;
        private int? _monthTo;
        private bool? _monthToCurrentYear;
        private int? _id;
        private string _timeStamp;
        /// <summary>
        /// Sent as the first token of the DALM command and as the I01 value of QueryCommand.
        /// </summary>
        private string _version;
        private string _filter;
        private string _description;
        /// <summary>
        /// A plain bool, so it defaults to false; the DALM command sends it as NBW=J or NBW=N.
        /// </summary>
        private bool _subsequentCalculation;
        private string _fqReponseFilename;

        /// <summary>
        /// Starts empty, and RzOrder.BuildResponseDataTable checks that it holds at least one
        /// entry.
        /// </summary>
        private Dictionary<string, RzField> _fieldsByName = new Dictionary<string, RzField>();


        //******************************
        //  accessors
        //******************************

        public Dictionary<string, RzField> FieldsByName
        {
            get { return _fieldsByName; }
            set { _fieldsByName = value; }
        }

        public int? Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int? MonthFrom
        {
            get { return _monthFrom; }
            set { _monthFrom = value; }
        }

        public bool? MonthFromCurrentYear
        {
            get { return _monthFromCurrentYear; }
            set { _monthFromCurrentYear = value; }
        }

        
        public int? MonthTo
        {
            get { return _monthTo; }
            set { _monthTo = value; }
        }

        public bool? MonthToCurrentYear
        {
            get { return _monthToCurrentYear; }
            set { _monthToCurrentYear = value; }
        }
        
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        public int? Client
        {
            get { return _client; }
            set { _client = value; }
        }

        public int? ClientBis
        {
            get { return _clientBis; }
            set { _clientBis = value; }
        }

        public int? Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public int? Consultant
        {
            get { return _consultant; }
            set { _consultant = value; }
        }


        //******************************
        //  helpers
        //******************************

        public void AddField(RzField rzField)
        {
            // Keys each field by its Name, so a second field with the same name throws
            // ArgumentException and a null name throws ArgumentNullException. Assigning
            // FieldsByName directly bypasses this keying.
            _fieldsByName.Add(rzField.Name, rzField);
        }

        public bool SubsequentCalculation
        {
            get { return _subsequentCalculation; }
            set { _subsequentCalculation = value; }
        }

        public string FqReponseFilename
        {
            get { return _fqReponseFilename; }
            set { _fqReponseFilename = value; }
        }
    }

} // end namespace
