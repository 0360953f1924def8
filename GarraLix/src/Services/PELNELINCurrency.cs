/*
 * Holds one currency's details and finds its exchange rate for a date. It reads the currency from
 * a local SQLite table first, and from the server when the user is online. Setting CurrencyID
 * loads the name, symbol, decimal places and floating-rate flag, and classifies the currency as
 * functional, unknown or stored in the database. GetExchangeRate depends on that classification
 * and on the error status the setter leaves behind. Both share errorStatus and errorMessage: 1
 * means the currency lookup failed, 2 means no rate was found for a date, and -1 means offline.
 * The last rate found is cached by currency and date.
 */
using System;
using System.Linq;
using GarraLix.Database;
using System.Data;
namespace GarraLix.Services
{
     class PELNELINCurrency
    {
        private PELNELINUser currentUser = new PELNELINUser();
        private PmsSqliteIO PELNELINLocalSQL = new PmsSqliteIO(Timesheets.LocalDatabaseName);
        private PmsServerIO PELNELINServerSQL = new PmsServerIO();
        private CurrencyType currencyType;
        private string currencyName = "";
        private string currencySymbol = "";
        private int currencyID=0;
        private int decimalPlaces = 0;
        private int floatingRate = 0;
        private int errorStatus = 0;
        private string errorMessage = "";
        private bool initDone = false;
        private bool messageSent = false;
        /// <summary>
        /// Starts at -999 so the first GetExchangeRate call cannot match the cache and always
        /// queries.
        /// </summary>
        private int lastExchangeCurrencyID = -999;
        private DateTime lastExchangeDate = Timesheets.GetLocalTimezoneDate();
        private decimal lastExchangeRate = 1m;
        private DateTime errorExchangeDate = Timesheets.GetLocalTimezoneDate();
        /// <summary>
        /// Starts at 999 so the first missing-rate failure, where exchangeRate is still 1, always
        /// differs and writes a message.
        /// </summary>
        private decimal errorExchangeRate = 999m;
        private decimal unknownRate = 1m;
        private bool dontSendMessage = true;

        public PELNELINCurrency()
        {
        }
        public PELNELINCurrency(int currencyDefault)
        {
            CurrencyID = currencyDefault;
        }
        public int CurrencyID
        {
            set
            {
                // A lookup runs on the first set or when the ID changes. Setting the same ID again
                // skips the queries, but the type classification below still runs.
                if (currencyID != value || !initDone)
                {
                    initDone = true;
                    currencyID = value;
                    DataSet s = null;
                    s = PELNELINLocalSQL.SelectDataSet("select * from PELNELINCurrency where CurrencyID = ?", currencyID);
                    // The server is asked only when the local table gives no single matching row.
                    // Zero or several rows both count as not found.
                    if (s == null || s.Tables.Count != 1 || s.Tables[0].Rows.Count != 1)
                    {
                        if (currentUser.ConnectedOnline)
                        {
                            s = PELNELINServerSQL.SelectDataSet("select * from tblCurrency where CurrencyID = ?", currencyID);
                        }
                    }
                    if (s != null && s.Tables.Count == 1 && s.Tables[0].Rows.Count == 1)
                    {
                        currencyName = Convert.ToString(s.Tables[0].Rows[0]["CurrencyName"]);
                        currencySymbol = Convert.ToString(s.Tables[0].Rows[0]["CurrencySymbol"]);
                        decimalPlaces = Convert.ToInt32(s.Tables[0].Rows[0]["DecimalPlaces"]);
                        floatingRate = Convert.ToInt32(s.Tables[0].Rows[0]["FloatingRate"]);
                        if (errorStatus == 1)
                        {
                            errorStatus = 0;
                            errorMessage = "";
                        }
                    }
                    else
                    {
                        // Error status 1 is cleared only by a later successful lookup, and GetExchangeRate returns 1
                        // while it holds. Name, symbol and decimals keep the values of any earlier
                        // successful lookup.
                        errorStatus = 1;
                        errorMessage = "The currency is not valid";
                    }
                }
                // Runs on every set, so the functional currency's decimal places are forced to 0
                // under UseTasRules even when no lookup happened.
                if (CurrencyID == Convert.ToInt32(CurrencyType.Functional))
                {
                    currencyType = CurrencyType.Functional;
                    if (currentUser.UseTasRules) decimalPlaces = 0;
                }
                else if (CurrencyID == Convert.ToInt32(CurrencyType.UnKnown))
                {
                    currencyType = CurrencyType.UnKnown;
                }
                else
                {
                    currencyType = CurrencyType.InDatabase;
                }
            }
            get { return currencyID; }
        }
        public string CurrencyName
        {
            get { return currencyName; }
        }
        public string CurrencySymbol
        {
            get { return currencySymbol; }
        }
        public int DecimalPlaces
        {
            get { return decimalPlaces; }
        }
        public int FloatingRate
        {
            get { return floatingRate; }
        }
        public decimal UnknownRate
        {
            set { unknownRate = value; }
        }
        public CurrencyType Type
        {
            get { return currencyType; }
        }
        public int ErrorStatus
        {
            get { return errorStatus; }
        }
        public string ErrorMessage
        {
            get { return errorMessage; }
        }
        public bool DontSendMessage
        {
            set { dontSendMessage = value; }
        }
        public decimal GetExchangeRate(DateTime incurredDate)
        {
            decimal exchangeRate = 1m;
            // Status 1 (invalid currency) and -1 (offline) both skip every branch, so the method
            // returns 1. The setter clears only status 1, so once offline is recorded, later calls
            // keep returning 1 without a query.
            if (errorStatus == 0 || errorStatus == 2)
            {
                if (currencyType == CurrencyType.InDatabase)
                {
                    // The cache compares the full DateTime, while the query uses only the date
                    // part. For example, 09:00 and 14:00 on the same day miss the cache and query
                    // the same row twice.
                    if (CurrencyID == lastExchangeCurrencyID && incurredDate == lastExchangeDate)
                    {
                        exchangeRate = lastExchangeRate;
                    }
                    else
                    {
                        DataSet f = null;
                        if (currentUser.ConnectedOnline)
                        {
                            f = PELNELINServerSQL.SelectDataSet("select ExchangeRate FROM tblExchangeRates WHERE CurrencyID = ? AND ExchangeDay = ?", currencyID, incurredDate.Date);  
                            // Exactly one row is needed. No row or duplicate rows both lead to
                            // status 2.
                            if (f != null && f.Tables.Count == 1 && f.Tables[0].Rows.Count == 1)
                            {
                                exchangeRate = Convert.ToDecimal(f.Tables[0].Rows[0][0]);
                                lastExchangeRate = exchangeRate;
                                lastExchangeDate = incurredDate;
                                lastExchangeCurrencyID = currencyID;
                                errorStatus = 0;
                            }
                            else
                            {
                                errorStatus = 2;
                                // exchangeRate is still 1 here, so after the first failure this
                                // compares only the date. The message is rewritten only when a
                                // failure is for a different date than the previous one.
                                if (errorExchangeRate != exchangeRate || errorExchangeDate != incurredDate)
                                {
                                    errorMessage = String.Format("The exchange rate for the {0} ({2}) was not found for this date: {1}.", CurrencyName, incurredDate.ToShortDateString(),currencySymbol);
                                    errorExchangeRate = exchangeRate;
                                    errorExchangeDate = incurredDate;
                                }
                            }
                        }
                        else
                        {
                            errorStatus = -1;
                            // The offline message is written only once per instance. messageSent
                            // is never reset here.
                            if (!messageSent)
                            {
                                messageSent = true;
                                errorMessage = "Working offline - No exchange rates available.";
                            }
                        }
                    }
                }
                else if (currencyType == CurrencyType.UnKnown)
                {
                    // The caller supplies the rate for an unknown currency through UnknownRate. It
                    // defaults to 1.
                    exchangeRate = unknownRate;
                }
            }
            // Returns 1 for the functional currency, for any error status, and when a lookup
            // fails.
            return exchangeRate;
        }
    }
}
