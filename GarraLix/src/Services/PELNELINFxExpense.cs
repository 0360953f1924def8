using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using GarraLix.Database;
using GarraLix.Interfaces;

namespace GarraLix.Services
{
    /// <summary>
    /// One expense, built on the timesheet row of an expense screen or of the validation (the
    /// tt_ and tsx_ columns) and on its row of the "wipexpenses" table in the same DataSet (the
    /// ASTWIPExpenses columns), matched through tsx_exp_seq_no. Changes to type, country,
    /// province, date, units, rate or tax paid recalculate the amounts at once, so the screens
    /// can show them before saving; SaveExpenseData writes them back into both rows.
    /// Amounts are kept in three currencies: the expense currency (Expense*), the user's home
    /// currency (Home*, and the repaid CurrencyAmount) and the functional currency (GrossAmount,
    /// Tax1, Tax2, NetAmount, Functional*). An exchange rate from tblExchangeRates is the value of
    /// one unit of that currency in the functional currency.
    /// </summary>
    public class PELNELINFxExpense : IFxExpense
    {
        /// <summary>
        /// The columns of ASTWIPExpenses (LocalDatabase.cs) besides WIPID, written by
        /// UpdateLocalDBWipExpenses when the expense row carries them.
        /// </summary>
        private static readonly string[] wipExpenseColumns = new string[] { "TaxType1", "Tax1", "CurrencyID", "CurrencyAmount", "ExpenseID", "Supplier", "ProvinceID", "TaxType2", "Tax2", "GrossAmount", "NetExpense", "ExpenseRate", "ExpenseAmount", "ExpenseGross", "ExpenseTax1", "ExpenseTax2", "ExpenseNet", "HomeRate", "HomeAmount", "HomeGross", "HomeTax1", "HomeTax2", "HomeNet", "FunctionalAmount", "NetAmount", "MarkupAmount", "RepaidAdjust", "ClaimPeriodID", "ClaimApprovedByID", "CountryID", "ExpenseCurrencyID", "Reference", "ErrorStatus", "Units", "ApprovedBy", "ExpenseWIP", "FunctionalRate", "WipAmount", "ReceiptFile", "FunctionalTaxPaid", "FunctionalRecapture", "GLCodeID", "ExpenseAnalysisItemID", "GL_Dimension1ID", "GL_Dimension2ID", "RouteID", "CalculatedUnits" };

        private DataRow timeRow;
        private DataRow expenseRow;
        private DataRow expenseTypeRow;
        private DataTable perDiemOptions;
        private int perDiemOptionsExpenseID = -1;
        private PELNELINCurrency expenseCurrency;
        private PELNELINCurrency homeCurrency;
        private PELNELINCurrency functionalCurrency;

        private int wipID;
        private int jobID;
        private int chargeTypeID;
        private bool isNewExpense;
        private int expenseID;
        private int countryID;
        private int provinceID;
        private int expenseCurrencyID;
        private int homeCurrencyID;
        private string reference = "";
        private string supplier = "";
        private string text = "";
        private DateTime incurredDate;
        private decimal units;
        private decimal expenseRate;
        private int netExpense;
        private int taxType1;
        private int taxType2;
        private decimal expenseAmount;
        private decimal expenseGross;
        private decimal expenseTax1;
        private decimal expenseTax2;
        private decimal expenseNet;
        private decimal expenseWIP;
        private decimal homeRate = 1;
        private decimal homeAmount;
        private decimal homeGross;
        private decimal homeTax1;
        private decimal homeTax2;
        private decimal homeNet;
        private decimal functionalRate = 1;
        private decimal functionalAmount;
        private decimal grossAmount;
        private decimal tax1;
        private decimal tax2;
        private decimal netAmount;
        private decimal markupAmount;
        private decimal wipAmount;
        private decimal currencyAmount;
        private bool repaidEdited;
        private decimal repaidAdjust;
        private decimal functionalTaxPaid;
        private decimal functionalRecapture;
        private int claimPeriodID;
        private int claimApprovedByID;
        private int errorStatus;
        private string errorMessage = "";
        private string receiptFile = "";
        private int glCodeID;
        private int expenseAnalysisItemID;
        private int glDimension1ID;
        private int glDimension2ID;
        private int routeID;
        private decimal calculatedUnits;
        private string perDiemIDList = "";

        /// <summary>
        /// The row is a timesheet row of an expense. Its expense row is looked up in the
        /// DataSet's "wipexpenses" table and, when there is none, a new one is added there.
        /// </summary>
        public PELNELINFxExpense(DataRow tblWipExpenseRow)
        {
            DataTable wipExpenses = null;
            if (tblWipExpenseRow.Table.DataSet != null && tblWipExpenseRow.Table.DataSet.Tables.Contains("wipexpenses"))
            {
                wipExpenses = tblWipExpenseRow.Table.DataSet.Tables["wipexpenses"];
            }
            LoadExpenseData(tblWipExpenseRow, wipExpenses);
        }

        /// <summary>
        /// Returns 1 when an existing expense row was found and 0 when a new one was started.
        /// </summary>
        public int LoadExpenseData(DataRow tblWipExpenseRow, DataTable wipExpenses)
        {
            timeRow = tblWipExpenseRow;
            wipID = IntValue(timeRow, "tt_WIPID");
            ReadJobColumns();
            expenseRow = FindExpenseRow(timeRow, wipExpenses);
            if (expenseRow == null)
            {
                if (wipExpenses == null)
                {
                    wipExpenses = LocalTable("select ? as tsx_exp_seq_no, '' as PerDiemIDList, * from ASTWIPExpenses where WIPID = ?", Value(timeRow, "tsx_exp_seq_no"), wipID);
                    if (wipExpenses != null && wipExpenses.Rows.Count == 1)
                    {
                        expenseRow = wipExpenses.Rows[0];
                    }
                }
                if (expenseRow == null)
                {
                    if (wipExpenses == null)
                    {
                        wipExpenses = new DataTable("wipexpenses");
                    }
                    expenseRow = wipExpenses.NewRow();
                    wipExpenses.Rows.Add(expenseRow);
                    SetValue(expenseRow, "tsx_exp_seq_no", Value(timeRow, "tsx_exp_seq_no"));
                    SetValue(expenseRow, "WIPID", wipID);
                }
            }
            isNewExpense = expenseRow.RowState == DataRowState.Added;

            // The timesheet row holds the date, text, units and rate; the expense row the rest.
            incurredDate = timeRow.Table.Columns.Contains("tsx_trans_date") && timeRow["tsx_trans_date"] != DBNull.Value ? Convert.ToDateTime(timeRow["tsx_trans_date"]).Date : Convert.ToDateTime(Value(timeRow, "tt_PostingDate", Timesheets.GetLocalTimezoneDate())).Date;
            text = timeRow.Table.Columns.Contains("tsx_text") ? StringValue(timeRow, "tsx_text") : StringValue(timeRow, "tt_Detail");
            expenseID = IntValue(expenseRow, "ExpenseID", IntValue(timeRow, "tsx_ExpenseID", IntValue(timeRow, "ExpenseID")));
            countryID = IntValue(expenseRow, "CountryID", IntValue(timeRow, "CountryID"));
            provinceID = IntValue(expenseRow, "ProvinceID");
            units = DecimalValue(expenseRow, "Units", DecimalValue(timeRow, "tsx_quantity", DecimalValue(timeRow, "tt_Units")));
            expenseRate = DecimalValue(expenseRow, "ExpenseRate", DecimalValue(timeRow, "tsx_rate", DecimalValue(timeRow, "tt_Rate")));
            reference = StringValue(expenseRow, "Reference");
            supplier = StringValue(expenseRow, "Supplier");
            netExpense = IntValue(expenseRow, "NetExpense");
            taxType1 = IntValue(expenseRow, "TaxType1");
            taxType2 = IntValue(expenseRow, "TaxType2");
            expenseAmount = DecimalValue(expenseRow, "ExpenseAmount");
            expenseGross = DecimalValue(expenseRow, "ExpenseGross");
            expenseTax1 = DecimalValue(expenseRow, "ExpenseTax1");
            expenseTax2 = DecimalValue(expenseRow, "ExpenseTax2");
            expenseNet = DecimalValue(expenseRow, "ExpenseNet");
            expenseWIP = DecimalValue(expenseRow, "ExpenseWIP");
            homeRate = DecimalValue(expenseRow, "HomeRate", 1);
            homeAmount = DecimalValue(expenseRow, "HomeAmount");
            homeGross = DecimalValue(expenseRow, "HomeGross");
            homeTax1 = DecimalValue(expenseRow, "HomeTax1");
            homeTax2 = DecimalValue(expenseRow, "HomeTax2");
            homeNet = DecimalValue(expenseRow, "HomeNet");
            functionalRate = DecimalValue(expenseRow, "FunctionalRate", 1);
            functionalAmount = DecimalValue(expenseRow, "FunctionalAmount");
            grossAmount = DecimalValue(expenseRow, "GrossAmount", DecimalValue(timeRow, "GrossAmount"));
            tax1 = DecimalValue(expenseRow, "Tax1");
            tax2 = DecimalValue(expenseRow, "Tax2");
            netAmount = DecimalValue(expenseRow, "NetAmount");
            markupAmount = DecimalValue(expenseRow, "MarkupAmount");
            wipAmount = DecimalValue(expenseRow, "WipAmount");
            currencyAmount = DecimalValue(expenseRow, "CurrencyAmount");
            repaidAdjust = DecimalValue(expenseRow, "RepaidAdjust");
            repaidEdited = repaidAdjust != 0;
            functionalTaxPaid = DecimalValue(expenseRow, "FunctionalTaxPaid");
            functionalRecapture = DecimalValue(expenseRow, "FunctionalRecapture");
            claimPeriodID = IntValue(expenseRow, "ClaimPeriodID");
            claimApprovedByID = IntValue(expenseRow, "ClaimApprovedByID");
            receiptFile = StringValue(expenseRow, "ReceiptFile", StringValue(timeRow, "ReceiptFile")).Trim();
            glCodeID = IntValue(expenseRow, "GLCodeID");
            expenseAnalysisItemID = IntValue(expenseRow, "ExpenseAnalysisItemID");
            glDimension1ID = IntValue(expenseRow, "GL_Dimension1ID");
            glDimension2ID = IntValue(expenseRow, "GL_Dimension2ID");
            routeID = IntValue(expenseRow, "RouteID");
            calculatedUnits = DecimalValue(expenseRow, "CalculatedUnits");
            perDiemIDList = StringValue(expenseRow, "PerDiemIDList");
            if (perDiemIDList.Length == 0 && wipID != 0)
            {
                perDiemIDList = LocalPerDiemIDList(Timesheets.PELNELINLocalSQL, wipID);
            }

            try
            {
                homeCurrencyID = Convert.ToInt32(Timesheets.CurrentUser.TimesheetUserDetails["HomeCurrencyID"]);
            }
            catch
            {
                homeCurrencyID = 0;
            }
            homeCurrency = new PELNELINCurrency(homeCurrencyID);
            functionalCurrency = new PELNELINCurrency(Convert.ToInt32(CurrencyType.Functional));
            LoadExpenseType();
            if (isNewExpense)
            {
                // A new expense starts in the user's province and in the currency of its country.
                try
                {
                    provinceID = Convert.ToInt32(Timesheets.CurrentUser.TimesheetUserDetails["ProvinceID"]);
                }
                catch
                {
                    provinceID = 0;
                }
                expenseCurrencyID = CountryCurrencyID();
            }
            else
            {
                expenseCurrencyID = IntValue(expenseRow, "ExpenseCurrencyID", CountryCurrencyID());
            }
            expenseCurrency = new PELNELINCurrency(expenseCurrencyID);
            if (isNewExpense)
            {
                Calculate();
            }
            return isNewExpense ? 0 : 1;
        }

        /// <summary>
        /// Recalculates, checks and writes the expense into its rows. Returns 1 when written, even
        /// with check errors, which ErrorMessage then lists as "column?message;" (the column is
        /// left empty when the message is for the whole row), and -1 on an exception.
        /// </summary>
        public int SaveExpenseData()
        {
            try
            {
                Calculate();
                StringBuilder errors = new StringBuilder();
                if (expenseID <= 0)
                {
                    errors.Append("tsx_ExpenseID?An expense type must be selected;");
                }
                if (IsProvinceAllowed && provinceID <= 0 && LocalCount("select count(*) from PELNELINProvince") > 0)
                {
                    errors.Append("?A province must be selected;");
                }
                if (IsCanadianTax && Math.Abs(expenseTax1 + expenseTax2) > Math.Abs(expenseGross))
                {
                    errors.Append("?The sales tax paid cannot be more than the expense amount;");
                }
                // Status 2 is an exchange rate missing for the date; a currency without a record of
                // its own (status 1) still converts at 1.
                if (expenseCurrency.ErrorStatus == 2)
                {
                    errors.Append("?" + expenseCurrency.ErrorMessage + ";");
                }
                if (homeCurrencyID != expenseCurrencyID && homeCurrency.ErrorStatus == 2)
                {
                    errors.Append("?" + homeCurrency.ErrorMessage + ";");
                }
                errorMessage = errors.ToString();
                errorStatus = errorMessage.Length > 0 ? 1 : 0;
                WriteExpenseRow();
                WriteTimeRow();
                return 1;
            }
            catch (Exception ex)
            {
                errorStatus = -1;
                errorMessage = "?" + ex.Message + ";";
                return -1;
            }
        }

        #region Calculation

        /// <summary>
        /// The amount is units times rate in the expense currency (a type that is not a unit rate
        /// has one unit, its rate being the amount). The taxes are then taken from it, and every
        /// figure is converted to the home and functional currencies.
        /// </summary>
        private void Calculate()
        {
            if (!IsUnitRate)
            {
                units = 1;
            }
            int expenseDecimals = Decimals(expenseCurrency);
            expenseAmount = Math.Round(units * expenseRate, expenseDecimals, MidpointRounding.AwayFromZero);
            functionalRate = CurrencyRate(expenseCurrency, functionalRate);
            decimal homeCurrencyRate = CurrencyRate(homeCurrency, 0);
            homeRate = homeCurrencyID == expenseCurrencyID ? 1 : (homeCurrencyRate == 0 ? homeRate : functionalRate / homeCurrencyRate);
            decimal expenseRecapture = 0;
            if (IsCanadianTax)
            {
                SalesTaxRules rule = ProvinceSalesTaxRule();
                decimal rate1 = CanadianTaxRate(1);
                decimal rate2 = CanadianTaxRate(2);
                expenseGross = expenseAmount;
                decimal taxPaid;
                if (IsFactoredExpense)
                {
                    // A factored expense has its sales tax worked out of the gross amount.
                    decimal combinedRate = CombinedSalesTaxRate(rule, rate1, rate2);
                    taxPaid = Math.Round(expenseGross * combinedRate / (100 + combinedRate), expenseDecimals, MidpointRounding.AwayFromZero);
                    functionalTaxPaid = Math.Round(taxPaid * functionalRate, Decimals(functionalCurrency), MidpointRounding.AwayFromZero);
                }
                else
                {
                    taxPaid = functionalRate == 0 ? functionalTaxPaid : Math.Round(functionalTaxPaid / functionalRate, expenseDecimals, MidpointRounding.AwayFromZero);
                }
                SplitSalesTax(rule, taxPaid, rate1, rate2, expenseDecimals, out expenseTax1, out expenseTax2);
                // The provincial part of HST is recaptured at the expense's recapture percentage.
                if (rule == SalesTaxRules.HST && RecapturingApplies && rate1 + rate2 != 0)
                {
                    expenseRecapture = Math.Round(expenseTax1 * rate2 / (rate1 + rate2) * RecapturePercent() / 100, expenseDecimals, MidpointRounding.AwayFromZero);
                }
                taxType1 = TaxID();
                taxType2 = (rule == SalesTaxRules.GSTPST || rule == SalesTaxRules.GSTPSTStacked) ? taxType1 : 0;
            }
            else
            {
                decimal rate = VatRate();
                if (netExpense == 1)
                {
                    // A net expense has its tax added on top of the amount entered.
                    expenseTax1 = Math.Round(expenseAmount * rate / 100, expenseDecimals, MidpointRounding.AwayFromZero);
                    expenseGross = expenseAmount + expenseTax1;
                }
                else
                {
                    expenseGross = expenseAmount;
                    expenseTax1 = Math.Round(expenseGross * rate / (100 + rate), expenseDecimals, MidpointRounding.AwayFromZero);
                }
                decimal deductible = DeductiblePercent();
                expenseTax1 = Math.Round(expenseTax1 * deductible / 100, expenseDecimals, MidpointRounding.AwayFromZero);
                expenseTax2 = 0;
                taxType1 = TaxID();
                taxType2 = 0;
            }
            functionalRecapture = Math.Round(expenseRecapture * functionalRate, Decimals(functionalCurrency), MidpointRounding.AwayFromZero);
            CalculateTotals(expenseRecapture);
        }

        /// <summary>
        /// Works the net, home, functional, markup, WIP and repaid figures out of the expense
        /// currency gross and taxes.
        /// </summary>
        private void CalculateTotals(decimal expenseRecapture)
        {
            int expenseDecimals = Decimals(expenseCurrency);
            int homeDecimals = Decimals(homeCurrency);
            int functionalDecimals = Decimals(functionalCurrency);
            expenseNet = expenseGross - expenseTax1 - expenseTax2;

            homeAmount = Math.Round(expenseAmount * homeRate, homeDecimals, MidpointRounding.AwayFromZero);
            homeGross = Math.Round(expenseGross * homeRate, homeDecimals, MidpointRounding.AwayFromZero);
            homeTax1 = Math.Round(expenseTax1 * homeRate, homeDecimals, MidpointRounding.AwayFromZero);
            homeTax2 = Math.Round(expenseTax2 * homeRate, homeDecimals, MidpointRounding.AwayFromZero);
            homeNet = homeGross - homeTax1 - homeTax2;

            functionalAmount = Math.Round(expenseAmount * functionalRate, functionalDecimals, MidpointRounding.AwayFromZero);
            grossAmount = Math.Round(expenseGross * functionalRate, functionalDecimals, MidpointRounding.AwayFromZero);
            tax1 = Math.Round(expenseTax1 * functionalRate, functionalDecimals, MidpointRounding.AwayFromZero);
            tax2 = Math.Round(expenseTax2 * functionalRate, functionalDecimals, MidpointRounding.AwayFromZero);
            netAmount = grossAmount - tax1 - tax2;

            // Only a chargeable expense carries the markup of its type; the recaptured tax is a
            // cost of the expense as well.
            decimal markup = IsNonChargeable ? 0 : MarkupPercent();
            markupAmount = Math.Round(netAmount * markup / 100, functionalDecimals, MidpointRounding.AwayFromZero);
            wipAmount = netAmount + functionalRecapture + markupAmount;
            expenseWIP = expenseNet + expenseRecapture + Math.Round(expenseNet * markup / 100, expenseDecimals, MidpointRounding.AwayFromZero);

            // The repaid amount is the home gross unless another amount was entered; a credit
            // card expense is not repaid.
            if (IsCreditCardExpense)
            {
                currencyAmount = 0;
            }
            else if (!repaidEdited)
            {
                currencyAmount = homeGross;
            }
            repaidAdjust = IsCreditCardExpense ? 0 : currencyAmount - homeGross;
        }

        /// <summary>
        /// Splits the sales tax paid into its two parts by the province's rule. GST and PST are
        /// each charged on the net amount; stacked PST is charged on the net amount plus GST; a
        /// GST-only province has no second tax; HST is one harmonised tax. Rates are percentages.
        /// The parts always add up to the tax paid.
        /// </summary>
        public static void SplitSalesTax(SalesTaxRules rule, decimal taxPaid, decimal rate1, decimal rate2, int decimals, out decimal tax1, out decimal tax2)
        {
            decimal combinedRate = CombinedSalesTaxRate(rule, rate1, rate2);
            if ((rule == SalesTaxRules.GSTPST || rule == SalesTaxRules.GSTPSTStacked) && combinedRate != 0)
            {
                tax1 = Math.Round(taxPaid * rate1 / combinedRate, decimals, MidpointRounding.AwayFromZero);
                tax2 = taxPaid - tax1;
            }
            else
            {
                tax1 = taxPaid;
                tax2 = 0;
            }
        }

        /// <summary>
        /// The percentage of the net amount that the sales taxes of a rule add up to.
        /// </summary>
        private static decimal CombinedSalesTaxRate(SalesTaxRules rule, decimal rate1, decimal rate2)
        {
            switch (rule)
            {
                case SalesTaxRules.GSTPSTStacked:
                    return rate1 + rate2 + (rate1 * rate2 / 100);
                case SalesTaxRules.GST:
                    return rate1;
                default:
                    return rate1 + rate2;
            }
        }

        private static int Decimals(PELNELINCurrency currency)
        {
            // A currency that could not be found is shown with two decimals.
            return (currency == null || currency.ErrorStatus == 1) ? 2 : currency.DecimalPlaces;
        }

        /// <summary>
        /// The exchange rate on the incurred date. When none can be had (offline or missing), the
        /// rate the expense was saved with is kept.
        /// </summary>
        private decimal CurrencyRate(PELNELINCurrency currency, decimal savedRate)
        {
            decimal rate = currency.GetExchangeRate(incurredDate);
            if (currency.Type == CurrencyType.InDatabase && currency.ErrorStatus != 0 && savedRate > 0)
            {
                rate = savedRate;
            }
            return rate;
        }

        #endregion

        #region Master data

        private void LoadExpenseType()
        {
            expenseTypeRow = null;
            if (expenseID > 0)
            {
                DataTable types = LocalTable("select * from PELNELINExpenses where ExpenseID = ?", expenseID);
                if (types != null && types.Rows.Count == 1)
                {
                    expenseTypeRow = types.Rows[0];
                }
                else if (Timesheets.TimeLineEntry != null)
                {
                    DataTable expenseTypes = Timesheets.TimeLineEntry.CustomData("EXPENSEMODULE", "EXPENSETYPES", jobID > 0 ? jobID.ToString() : "");
                    DataRow[] rows = expenseTypes == null ? new DataRow[0] : expenseTypes.Select(string.Format("ExpenseID = {0}", expenseID));
                    if (rows.Length > 0)
                    {
                        expenseTypeRow = rows[0];
                    }
                }
            }
        }

        private DataRow CountryRow()
        {
            DataTable countries = LocalTable("select * from PELNELINCountries where CountryID = ?", countryID);
            if (countries != null && countries.Rows.Count == 1)
            {
                return countries.Rows[0];
            }
            return CustomDataRow("COUNTRIES", string.Format("CountryID = {0}", countryID));
        }

        /// <summary>
        /// The currency of the expense: the fixed rate currency of a unit rate type, else the
        /// country's currency, else the home currency.
        /// </summary>
        private int CountryCurrencyID()
        {
            if (IsUnitRate && IntValue(expenseTypeRow, "OverrideRateCurrency") > 0)
            {
                return IntValue(expenseTypeRow, "OverrideRateCurrency");
            }
            DataRow country = CountryRow();
            if (country != null && IntValue(country, "DefaultCurrencyID") != 0)
            {
                return IntValue(country, "DefaultCurrencyID");
            }
            return homeCurrencyID;
        }

        private DataRow ExpensesVatRow()
        {
            DataTable expensesVat = LocalTable("select * from PELNELINExpensesVAT where ExpenseID = ? and CountryID = ?", expenseID, countryID);
            if (expensesVat != null && expensesVat.Rows.Count == 1)
            {
                return expensesVat.Rows[0];
            }
            return CustomDataRow("EXPENSESVAT", string.Format("ExpenseID = {0} AND CountryID = {1}", expenseID, countryID));
        }

        /// <summary>
        /// The tax code of the expense type in its country, or the type's own tax code.
        /// </summary>
        private int TaxID()
        {
            DataRow expensesVat = ExpensesVatRow();
            if (expensesVat != null && expensesVat["TaxID"] != DBNull.Value)
            {
                return IntValue(expensesVat, "TaxID");
            }
            return IntValue(expenseTypeRow, "TaxType1");
        }

        /// <summary>
        /// The VAT percentage: the country's override for the type, else the rate of its tax code.
        /// </summary>
        private decimal VatRate()
        {
            DataRow expensesVat = ExpensesVatRow();
            if (expensesVat != null && IntValue(expensesVat, "Overridden") == 1)
            {
                return DecimalValue(expensesVat, "OverrideRate");
            }
            int taxID = TaxID();
            DataTable vat = LocalTable("select Rate from ASTVAT where VATID = ?", taxID);
            if (vat != null && vat.Rows.Count == 1)
            {
                return DecimalValue(vat.Rows[0], "Rate");
            }
            return DecimalValue(CustomDataRow("VATRATES", string.Format("VATID = {0}", taxID)), "Rate");
        }

        /// <summary>
        /// Rate type 1 is GST (the federal part of HST) and 2 is PST (the provincial part of
        /// HST), both dated rates of the expense's tax code in its province. Without dated rates,
        /// GST is the rate of the tax code.
        /// </summary>
        private decimal CanadianTaxRate(int rateTypeID)
        {
            int taxID = TaxID();
            DataTable rates = LocalTable("select Rate from ASTVATRates where RateTypeID = ? and ProvinceID = ? and VATID = ? and ApplyDate <= ? order by ApplyDate desc", rateTypeID, provinceID, taxID, incurredDate);
            if (rates != null && rates.Rows.Count > 0)
            {
                return DecimalValue(rates.Rows[0], "Rate");
            }
            if (rateTypeID == 1)
            {
                DataTable vat = LocalTable("select Rate from ASTVAT where VATID = ?", taxID);
                if (vat != null && vat.Rows.Count == 1)
                {
                    return DecimalValue(vat.Rows[0], "Rate");
                }
                return DecimalValue(CustomDataRow("VATRATES", string.Format("VATID = {0}", taxID)), "Rate");
            }
            return 0;
        }

        private SalesTaxRules ProvinceSalesTaxRule()
        {
            DataTable province = LocalTable("select SalesTaxRule from PELNELINProvince where ProvinceID = ?", provinceID);
            DataRow provinceRow = (province != null && province.Rows.Count == 1) ? province.Rows[0] : CustomDataRow("PROVINCE", string.Format("ProvinceID = {0}", provinceID));
            return (SalesTaxRules)IntValue(provinceRow, "SalesTaxRule");
        }

        /// <summary>
        /// The part of the VAT that may be reclaimed, dated; 100 when the type has no such rule.
        /// </summary>
        private decimal DeductiblePercent()
        {
            DataTable deductible = LocalTable("select PercentDeductible from PELNELINExpensesVATDeductible where ExpenseID = ? and ApplyDate <= ? order by ApplyDate desc", expenseID, incurredDate);
            if (deductible != null && deductible.Rows.Count > 0)
            {
                return DecimalValue(deductible.Rows[0], "PercentDeductible");
            }
            return 100;
        }

        private decimal RecapturePercent()
        {
            DataTable recapture = LocalTable("select PercentRecapture from PELNELINExpensesRecaptureRate where ExpenseID = ? and ProvinceID = ? and ApplyDate <= ? order by ApplyDate desc", expenseID, provinceID, incurredDate);
            if (recapture != null && recapture.Rows.Count > 0)
            {
                return DecimalValue(recapture.Rows[0], "PercentRecapture");
            }
            return 0;
        }

        private decimal MarkupPercent()
        {
            DataRow expensesVat = ExpensesVatRow();
            if (expensesVat != null && expensesVat["Markup"] != DBNull.Value)
            {
                return DecimalValue(expensesVat, "Markup");
            }
            return DecimalValue(expenseTypeRow, "Markup");
        }

        /// <summary>
        /// The unit rate of a unit rate type in the expense's country, else the type's own rate.
        /// </summary>
        private decimal UnitRate()
        {
            DataRow expensesVat = ExpensesVatRow();
            if (expensesVat != null && DecimalValue(expensesVat, "UnitRate") != 0)
            {
                return DecimalValue(expensesVat, "UnitRate");
            }
            return DecimalValue(expenseTypeRow, "ExpenseRate");
        }

        private bool RecapturingApplies
        {
            get { return IntValue(expenseTypeRow, "RecapturingApplies") == 1; }
        }

        private void LoadPerDiemOptions()
        {
            if (perDiemOptionsExpenseID != expenseID)
            {
                perDiemOptionsExpenseID = expenseID;
                perDiemOptions = LocalTable("select PerDiemID, LabelText, Value from PELNELINExpensePerDiem where ExpenseID = ? order by PerDiemID", expenseID);
            }
        }

        #endregion

        #region Rows

        private void ReadJobColumns()
        {
            jobID = IntValue(timeRow, "tt_JobID", IntValue(timeRow, "tsx_job_no"));
            chargeTypeID = IntValue(timeRow, "tt_ChargeTypeID");
        }

        /// <summary>
        /// The expense row of a timesheet row: the "wipexpenses" row with the same tsx_exp_seq_no,
        /// or with its WIPID.
        /// </summary>
        private static DataRow FindExpenseRow(DataRow timesheetRow, DataTable wipExpenses)
        {
            if (wipExpenses == null)
            {
                return null;
            }
            DataRow[] rows = new DataRow[0];
            if (wipExpenses.Columns.Contains("tsx_exp_seq_no") && timesheetRow.Table.Columns.Contains("tsx_exp_seq_no") && timesheetRow["tsx_exp_seq_no"] != DBNull.Value)
            {
                rows = wipExpenses.Select(string.Format("tsx_exp_seq_no = {0}", Convert.ToInt64(timesheetRow["tsx_exp_seq_no"])));
            }
            if (rows.Length == 0 && wipExpenses.Columns.Contains("WIPID") && timesheetRow.Table.Columns.Contains("tt_WIPID"))
            {
                rows = wipExpenses.Select(string.Format("WIPID = {0}", Convert.ToInt64(timesheetRow["tt_WIPID"])));
            }
            return rows.Length > 0 ? rows[0] : null;
        }

        private void WriteExpenseRow()
        {
            SetValue(expenseRow, "ExpenseID", expenseID);
            SetValue(expenseRow, "CountryID", countryID);
            SetValue(expenseRow, "ProvinceID", provinceID);
            SetValue(expenseRow, "TaxType1", taxType1);
            SetValue(expenseRow, "TaxType2", taxType2);
            SetValue(expenseRow, "Tax1", tax1);
            SetValue(expenseRow, "Tax2", tax2);
            SetValue(expenseRow, "CurrencyID", homeCurrencyID);
            SetValue(expenseRow, "CurrencyAmount", currencyAmount);
            SetValue(expenseRow, "Supplier", supplier);
            SetValue(expenseRow, "GrossAmount", grossAmount);
            SetValue(expenseRow, "NetExpense", netExpense);
            SetValue(expenseRow, "ExpenseRate", expenseRate);
            SetValue(expenseRow, "ExpenseAmount", expenseAmount);
            SetValue(expenseRow, "ExpenseGross", expenseGross);
            SetValue(expenseRow, "ExpenseTax1", expenseTax1);
            SetValue(expenseRow, "ExpenseTax2", expenseTax2);
            SetValue(expenseRow, "ExpenseNet", expenseNet);
            SetValue(expenseRow, "HomeRate", homeRate);
            SetValue(expenseRow, "HomeAmount", homeAmount);
            SetValue(expenseRow, "HomeGross", homeGross);
            SetValue(expenseRow, "HomeTax1", homeTax1);
            SetValue(expenseRow, "HomeTax2", homeTax2);
            SetValue(expenseRow, "HomeNet", homeNet);
            SetValue(expenseRow, "FunctionalAmount", functionalAmount);
            SetValue(expenseRow, "NetAmount", netAmount);
            SetValue(expenseRow, "MarkupAmount", markupAmount);
            SetValue(expenseRow, "RepaidAdjust", repaidAdjust);
            SetValue(expenseRow, "ClaimPeriodID", claimPeriodID);
            SetValue(expenseRow, "ClaimApprovedByID", claimApprovedByID);
            SetValue(expenseRow, "ExpenseCurrencyID", expenseCurrencyID);
            SetValue(expenseRow, "Reference", reference);
            SetValue(expenseRow, "ErrorStatus", errorStatus);
            SetValue(expenseRow, "Units", units);
            SetValue(expenseRow, "ExpenseWIP", expenseWIP);
            SetValue(expenseRow, "FunctionalRate", functionalRate);
            SetValue(expenseRow, "WipAmount", wipAmount);
            SetValue(expenseRow, "ReceiptFile", receiptFile);
            SetValue(expenseRow, "FunctionalTaxPaid", functionalTaxPaid);
            SetValue(expenseRow, "FunctionalRecapture", functionalRecapture);
            SetValue(expenseRow, "GLCodeID", glCodeID);
            SetValue(expenseRow, "ExpenseAnalysisItemID", expenseAnalysisItemID);
            SetValue(expenseRow, "GL_Dimension1ID", glDimension1ID);
            SetValue(expenseRow, "GL_Dimension2ID", glDimension2ID);
            SetValue(expenseRow, "RouteID", routeID);
            SetValue(expenseRow, "CalculatedUnits", calculatedUnits);
            SetValue(expenseRow, "PerDiemIDList", perDiemIDList);
        }

        /// <summary>
        /// Only columns the timesheet row already has are written. The charge account follows the
        /// expense type when the type has one.
        /// </summary>
        private void WriteTimeRow()
        {
            SetTimeColumn("ExpenseID", expenseID);
            SetTimeColumn("tsx_ExpenseID", expenseID);
            SetTimeColumn("CountryID", countryID);
            SetTimeColumn("GrossAmount", grossAmount);
            SetTimeColumn("tsx_trans_date", incurredDate);
            SetTimeColumn("tsx_text", text);
            SetTimeColumn("tsx_quantity", units);
            SetTimeColumn("tsx_rate", expenseRate);
            SetTimeColumn("tsx_value", expenseAmount);
            SetTimeColumn("tsx_CurrencyAmount", currencyAmount);
            SetTimeColumn("tsx_CurrencyID", homeCurrencyID);
            SetTimeColumn("ReceiptFile", receiptFile);
            if (IntValue(expenseTypeRow, "ChargeAcID") > 0)
            {
                SetTimeColumn("tsx_exp_type", IntValue(expenseTypeRow, "ChargeAcID"));
            }
        }

        private void SetTimeColumn(string column, object value)
        {
            if (timeRow.Table.Columns.Contains(column))
            {
                try
                {
                    timeRow[column] = value;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes a value, adding the column first when the expense table lacks it.
        /// </summary>
        private static void SetValue(DataRow row, string column, object value)
        {
            if (!row.Table.Columns.Contains(column))
            {
                row.Table.Columns.Add(column, value == null ? typeof(string) : value.GetType());
            }
            try
            {
                row[column] = value;
            }
            catch
            {
            }
        }

        private static object Value(DataRow row, string column, object defaultValue = null)
        {
            if (row != null && row.Table.Columns.Contains(column) && row[column] != DBNull.Value)
            {
                return row[column];
            }
            return defaultValue ?? DBNull.Value;
        }

        private static int IntValue(DataRow row, string column, int defaultValue = 0)
        {
            object value = Value(row, column);
            try
            {
                return value == DBNull.Value ? defaultValue : Convert.ToInt32(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        private static decimal DecimalValue(DataRow row, string column, decimal defaultValue = 0)
        {
            object value = Value(row, column);
            try
            {
                return value == DBNull.Value ? defaultValue : Convert.ToDecimal(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        private static string StringValue(DataRow row, string column, string defaultValue = "")
        {
            object value = Value(row, column);
            return value == DBNull.Value ? defaultValue : Convert.ToString(value);
        }

        private static DataTable LocalTable(string sql, params object[] list)
        {
            if (Timesheets.PELNELINLocalSQL == null || !PELNELINGlobal.hasLocalDatabase)
            {
                return null;
            }
            DataSet ds = Timesheets.PELNELINLocalSQL.SelectDataSet(sql, list);
            return (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
        }

        private static int LocalCount(string sql, params object[] list)
        {
            DataTable count = LocalTable(sql, list);
            return (count != null && count.Rows.Count == 1) ? Convert.ToInt32(count.Rows[0][0]) : 0;
        }

        /// <summary>
        /// A row of the expense master data that the validation keeps (from the server when
        /// online), for data the local database does not have.
        /// </summary>
        private static DataRow CustomDataRow(string option, string filter)
        {
            try
            {
                if (Timesheets.TimeLineEntry != null)
                {
                    DataTable data = Timesheets.TimeLineEntry.CustomData("EXPENSEMODULE", option, "");
                    DataRow[] rows = data == null ? new DataRow[0] : data.Select(filter);
                    if (rows.Length > 0)
                    {
                        return rows[0];
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        private static string LocalPerDiemIDList(PmsSqliteIO localSQL, int wipID)
        {
            string list = "";
            if (localSQL != null && PELNELINGlobal.hasLocalDatabase)
            {
                DataSet ds = localSQL.SelectDataSet("select PerDiemID from ASTWIPExpensePerDiem where WIPID = ? order by PerDiemID", wipID);
                if (ds != null && ds.Tables.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        list += (list.Length > 0 ? "," : "") + Convert.ToString(dr["PerDiemID"]);
                    }
                }
            }
            return list;
        }

        #endregion

        #region Server and local database

        /// <summary>
        /// Sends a local expense to the server through tsp_PELNELIN_EXP_ADD, which adds the
        /// timesheet line and its expense (a WIPID of 0) or replaces both (the expense's WIPID)
        /// and returns the WIPID. An insert returns the new WIPID, to which the local expense,
        /// per diem and receipt rows are moved; an update returns "OK" and marks the local row as
        /// in step. A failed call returns null, so the row is sent again on the next sync.
        /// </summary>
        public static object UpdateServerWipExpense(string operation, DataRow dr, PmsSqliteIO localSQL, PmsServerIO serverSQL, PELNELINUser user)
        {
            int wipID = Convert.ToInt32(dr["tt_WIPID"]);
            // A row still under its local (negative) WIPID has nothing on the server to replace.
            if (operation != "insert" && wipID <= 0)
            {
                return null;
            }
            DataRow expense = null;
            if (localSQL != null && PELNELINGlobal.hasLocalDatabase)
            {
                DataSet ds = localSQL.SelectDataSet("select * from ASTWIPExpenses where WIPID = ?", wipID);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
                {
                    expense = ds.Tables[0].Rows[0];
                }
            }
            object result = serverSQL.SelectScalar("tsp_PELNELIN_EXP_ADD ?@WIPID@?@ClientID@?@JobID@?@ChargeAcID@?@ChargeTypeID@?@StageID@?@PostedByStaffID@?@StaffID@?@Date@?@TSDay@?@PostingDate@?@Detail@?@RateType@?@ParentWIPID@?@StartDateTime@?@WIPStatusID@?@WIPRejectionID@?@WIPStatusAssignedToID@" +
                "?@Units@?@ExpenseRate@?@ExpenseID@?@CountryID@?@ProvinceID@?@CurrencyID@?@CurrencyAmount@?@ExpenseCurrencyID@?@ExpenseAmount@?@ExpenseGross@?@ExpenseTax1@?@ExpenseTax2@?@ExpenseNet@" +
                "?@HomeRate@?@HomeAmount@?@HomeGross@?@HomeTax1@?@HomeTax2@?@HomeNet@?@FunctionalRate@?@FunctionalAmount@?@GrossAmount@?@Tax1@?@Tax2@?@NetAmount@?@MarkupAmount@?@RepaidAdjust@?@WipAmount@?@ExpenseWIP@" +
                "?@TaxType1@?@TaxType2@?@NetExpense@?@FunctionalTaxPaid@?@FunctionalRecapture@?@Reference@?@Supplier@?@ReceiptFile@?@GLCodeID@?@ExpenseAnalysisItemID@?@GL_Dimension1ID@?@GL_Dimension2ID@?@PerDiemIDList@?@RouteID@?@CalculatedUnits@?@Submitted@",
                new object[] { operation == "insert" ? 0 : wipID, dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], user.LoginStaffID, user.TSStaffID,
                    dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], dr["tt_ParentWIPID"], dr["tt_StartDateTime"], Value(dr, "tt_WIPStatusID", 0), Value(dr, "tt_WIPRejectionID", 0), Value(dr, "tt_WIPStatusAssignedToID", 0),
                    Value(expense, "Units", dr["tt_Units"]), Value(expense, "ExpenseRate", dr["tt_Rate"]), Value(expense, "ExpenseID", 0), Value(expense, "CountryID", 0), Value(expense, "ProvinceID", 0), Value(expense, "CurrencyID", 0), Value(expense, "CurrencyAmount", 0), Value(expense, "ExpenseCurrencyID", 0),
                    Value(expense, "ExpenseAmount", 0), Value(expense, "ExpenseGross", 0), Value(expense, "ExpenseTax1", 0), Value(expense, "ExpenseTax2", 0), Value(expense, "ExpenseNet", 0),
                    Value(expense, "HomeRate", 1), Value(expense, "HomeAmount", 0), Value(expense, "HomeGross", 0), Value(expense, "HomeTax1", 0), Value(expense, "HomeTax2", 0), Value(expense, "HomeNet", 0),
                    Value(expense, "FunctionalRate", 1), Value(expense, "FunctionalAmount", 0), Value(expense, "GrossAmount", 0), Value(expense, "Tax1", 0), Value(expense, "Tax2", 0), Value(expense, "NetAmount", 0), Value(expense, "MarkupAmount", 0), Value(expense, "RepaidAdjust", 0), Value(expense, "WipAmount", 0), Value(expense, "ExpenseWIP", 0),
                    Value(expense, "TaxType1", 0), Value(expense, "TaxType2", 0), Value(expense, "NetExpense", 0), Value(expense, "FunctionalTaxPaid", 0), Value(expense, "FunctionalRecapture", 0), Value(expense, "Reference", ""), Value(expense, "Supplier", ""), Value(expense, "ReceiptFile", ""),
                    Value(expense, "GLCodeID", 0), Value(expense, "ExpenseAnalysisItemID", 0), Value(expense, "GL_Dimension1ID", 0), Value(expense, "GL_Dimension2ID", 0), LocalPerDiemIDList(localSQL, wipID), Value(expense, "RouteID", 0), Value(expense, "CalculatedUnits", 0), Value(dr, "tt_Submitted", 0) });
            int serverWIPID = 0;
            try
            {
                serverWIPID = result == null ? 0 : Convert.ToInt32(result);
            }
            catch
            {
                serverWIPID = 0;
            }
            if (serverWIPID <= 0)
            {
                return null;
            }
            if (operation == "insert")
            {
                if (localSQL != null && PELNELINGlobal.hasLocalDatabase && serverWIPID != wipID)
                {
                    localSQL.ExecuteNonQuery("UPDATE ASTWIPExpenses SET WIPID = ? WHERE WIPID = ?", serverWIPID, wipID);
                    localSQL.ExecuteNonQuery("UPDATE ASTWIPExpensePerDiem SET WIPID = ? WHERE WIPID = ?", serverWIPID, wipID);
                    localSQL.ExecuteNonQuery("UPDATE PELNELINReceipts SET WipID = ?, OriginalWipID = ? WHERE WipID = ?", serverWIPID, wipID, wipID);
                }
                return serverWIPID;
            }
            // The replaced row is in step with the server. The sync only clears these flags itself
            // for a plain update, not for one that recalled a submission first.
            if (localSQL != null && PELNELINGlobal.hasLocalDatabase)
            {
                localSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0 WHERE tt_WIPID = ?", wipID);
            }
            return "OK";
        }

        /// <summary>
        /// Deletes the timesheet line and expense of a WIPID on the server; "OK" when done.
        /// </summary>
        public static object DeleteServerWipExpense(int wipID, PmsServerIO serverSQL)
        {
            return serverSQL.SelectScalar("tsp_PELNELIN_EXP_DELETE ?@WIPID@", wipID);
        }

        /// <summary>
        /// Removes the local expense, per diem and receipt rows of a WIPID; the caller removes its
        /// timesheet line.
        /// </summary>
        public static void DeleteLocalWipExpenses(int wipID, PmsSqliteIO localSQL, int staffID, int localDBID)
        {
            localSQL.ExecuteNonQuery("DELETE FROM ASTWIPExpenses WHERE WIPID = ?", wipID);
            localSQL.ExecuteNonQuery("DELETE FROM ASTWIPExpensePerDiem WHERE WIPID = ?", wipID);
            localSQL.ExecuteNonQuery("DELETE FROM PELNELINReceipts WHERE WipID = ?", wipID);
        }

        /// <summary>
        /// Stores the expense row that belongs to a saved timesheet row (its "wipexpenses" row)
        /// under the WIPID, with its per diem choices. Returns the number of expense rows written.
        /// </summary>
        public static int UpdateLocalDBWipExpenses(int wipID, DataRow tsxRow, PmsSqliteIO localSQL, int staffID, int localDBID)
        {
            DataTable wipExpenses = null;
            if (tsxRow.Table.DataSet != null && tsxRow.Table.DataSet.Tables.Contains("wipexpenses"))
            {
                wipExpenses = tsxRow.Table.DataSet.Tables["wipexpenses"];
            }
            DataRow expense = FindExpenseRow(tsxRow, wipExpenses);
            if (expense == null)
            {
                return 0;
            }
            SetValue(expense, "WIPID", wipID);
            StringBuilder columns = new StringBuilder("WIPID");
            StringBuilder places = new StringBuilder("?");
            List<object> values = new List<object>() { wipID };
            foreach (string column in wipExpenseColumns)
            {
                if (expense.Table.Columns.Contains(column))
                {
                    columns.Append(", [" + column + "]");
                    places.Append(",?");
                    values.Add(expense[column]);
                }
            }
            localSQL.ExecuteNonQuery("DELETE FROM ASTWIPExpenses WHERE WIPID = ?", wipID);
            int rows = localSQL.ExecuteNonQuery(string.Format("INSERT INTO ASTWIPExpenses ({0}) VALUES ({1})", columns, places), values.ToArray());
            if (expense.Table.Columns.Contains("PerDiemIDList"))
            {
                localSQL.ExecuteNonQuery("DELETE FROM ASTWIPExpensePerDiem WHERE WIPID = ?", wipID);
                foreach (string perDiemID in Convert.ToString(expense["PerDiemIDList"]).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    localSQL.ExecuteNonQuery("INSERT INTO ASTWIPExpensePerDiem (WIPID, PerDiemID) VALUES (?,?)", wipID, Convert.ToInt32(perDiemID));
                }
            }
            return rows;
        }

        #endregion

        #region Properties

        public int ExpenseID
        {
            get { return expenseID; }
            set
            {
                expenseID = value;
                LoadExpenseType();
                expenseCurrencyID = CountryCurrencyID();
                expenseCurrency = new PELNELINCurrency(expenseCurrencyID);
                if (IsUnitRate)
                {
                    expenseRate = UnitRate();
                }
                Calculate();
            }
        }

        public int CountryID
        {
            get { return countryID; }
            set
            {
                countryID = value;
                expenseCurrencyID = CountryCurrencyID();
                expenseCurrency = new PELNELINCurrency(expenseCurrencyID);
                if (IsUnitRate)
                {
                    expenseRate = UnitRate();
                }
                Calculate();
            }
        }

        public int ProvinceID
        {
            get { return provinceID; }
            set
            {
                provinceID = value;
                Calculate();
            }
        }

        public int ExpenseCurrencyID
        {
            get { return expenseCurrencyID; }
            set
            {
                expenseCurrencyID = value;
                expenseCurrency = new PELNELINCurrency(expenseCurrencyID);
                Calculate();
            }
        }

        public int HomeCurrencyID { get { return homeCurrencyID; } }

        public string Reference
        {
            get { return reference; }
            set { reference = value ?? ""; }
        }

        public bool IsUnitRate { get { return IntValue(expenseTypeRow, "IsUnitRate") == 1; } }

        public decimal Units
        {
            get { return units; }
            set
            {
                units = value;
                Calculate();
            }
        }

        /// <summary>
        /// The unit rate of a unit rate type, else the amount of the expense.
        /// </summary>
        public decimal ExpenseRate
        {
            get { return expenseRate; }
            set
            {
                expenseRate = value;
                Calculate();
            }
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public DateTime IncurredDate
        {
            get { return incurredDate; }
            set
            {
                incurredDate = value.Date;
                Calculate();
            }
        }

        public int WIPID { get { return wipID; } }

        public decimal Tax1 { get { return tax1; } }

        /// <summary>
        /// The amount repaid to the user, in the home currency.
        /// </summary>
        public decimal CurrencyAmount
        {
            get { return currencyAmount; }
            set
            {
                currencyAmount = value;
                repaidEdited = value != 0;
                CalculateTotals(functionalRate == 0 ? 0 : Math.Round(functionalRecapture / functionalRate, Decimals(expenseCurrency), MidpointRounding.AwayFromZero));
            }
        }

        public decimal Tax2 { get { return tax2; } }

        public decimal GrossAmount { get { return grossAmount; } }

        public int NetExpense { get { return netExpense; } }

        public decimal ExpenseAmount { get { return expenseAmount; } }

        public decimal ExpenseGross { get { return expenseGross; } }

        /// <summary>
        /// Setting the first tax keeps it as given and works the other figures out again.
        /// </summary>
        public decimal ExpenseTax1
        {
            get { return expenseTax1; }
            set
            {
                expenseTax1 = value;
                CalculateTotals(functionalRate == 0 ? 0 : Math.Round(functionalRecapture / functionalRate, Decimals(expenseCurrency), MidpointRounding.AwayFromZero));
            }
        }

        public decimal ExpenseTax2 { get { return expenseTax2; } }

        public decimal ExpenseNet { get { return expenseNet; } }

        public decimal HomeRate { get { return homeRate; } }

        public decimal HomeAmount { get { return homeAmount; } }

        public decimal HomeGross { get { return homeGross; } }

        public decimal HomeTax1 { get { return homeTax1; } }

        public decimal HomeTax2 { get { return homeTax2; } }

        public decimal HomeNet { get { return homeNet; } }

        public decimal FunctionalAmount { get { return functionalAmount; } }

        public decimal NetAmount { get { return netAmount; } }

        public decimal MarkupAmount { get { return markupAmount; } }

        public decimal RepaidAdjust { get { return repaidAdjust; } }

        public int ClaimPeriodID { get { return claimPeriodID; } }

        public int ClaimApprovedByID { get { return claimApprovedByID; } }

        public int ErrorStatus { get { return errorStatus; } }

        public string ErrorMessage { get { return errorMessage; } }

        public bool IsNewExpense { get { return isNewExpense; } }

        public bool IsApproved { get { return IntValue(timeRow, "tt_Approved") == 1 || IntValue(timeRow, "tsx_tran_status") == 19; } }

        public bool IsProvinceAllowed { get { return IsCanadianTax; } }

        public string ExpenseCurrencyName { get { return expenseCurrency.CurrencyName; } }

        public string ExpenseCurrencySymbol { get { return expenseCurrency.CurrencySymbol; } }

        public string HomeCurrencyName { get { return homeCurrency.CurrencyName; } }

        public string HomeCurrencySymbol { get { return homeCurrency.CurrencySymbol; } }

        public string FunctionalCurrencyName { get { return functionalCurrency.CurrencyName; } }

        public string FunctionalCurrencySymbol { get { return functionalCurrency.CurrencySymbol; } }

        /// <summary>
        /// The screens' texts for the expense: the format strings of its amounts (the currency
        /// symbol and decimals, "{0:N2}" style) and the labels of its rows, which name the taxes
        /// of its country or province. A second tax label of a single space means there is none.
        /// </summary>
        public string this[string labelName]
        {
            get
            {
                switch (labelName)
                {
                    case "formatExpenseCurrencyUsing":
                        return CurrencyFormat(expenseCurrency, Decimals(expenseCurrency));
                    case "formatHomeCurrencyUsing":
                        return CurrencyFormat(homeCurrency, Decimals(homeCurrency));
                    case "formatUnitRateUsing":
                        int overrideDecimals = IntValue(expenseTypeRow, "OverrideDP");
                        return CurrencyFormat(expenseCurrency, overrideDecimals > 0 ? overrideDecimals : Decimals(expenseCurrency));
                    case "lblExpense:":
                        return "Expense:";
                    case "lblRepaid:":
                        return "Repaid:";
                    case "lblGross:":
                        return "Gross:";
                    case "lblNet:":
                        return "Net:";
                    case "lblTax1:":
                        if (IsCanadianTax)
                        {
                            return ProvinceSalesTaxRule() == SalesTaxRules.HST ? "HST:" : "GST:";
                        }
                        return "Tax:";
                    case "lblTax2:":
                        if (IsCanadianTax)
                        {
                            SalesTaxRules rule = ProvinceSalesTaxRule();
                            if (rule == SalesTaxRules.GSTPST || rule == SalesTaxRules.GSTPSTStacked)
                            {
                                return "PST:";
                            }
                        }
                        return " ";
                    case "lblProvince:":
                        return "Province:";
                    case "lblSTPaid:":
                        return "Sales Tax Paid:";
                    case "lblRecapture:":
                        return "Recapture:";
                    default:
                        return labelName;
                }
            }
        }

        private static string CurrencyFormat(PELNELINCurrency currency, int decimals)
        {
            return currency.CurrencySymbol + "{0:N" + decimals.ToString() + "}";
        }

        public bool IsUpdateable { get { return !IsApproved && claimPeriodID == 0; } }

        /// <summary>
        /// The sales taxes of Canadian expenses (by province) apply when the Canadian expense
        /// style is on or the country has tax rules of its own.
        /// </summary>
        public bool IsCanadianTax
        {
            get
            {
                if (Timesheets.CurrentUser != null && Timesheets.CurrentUser.CanadianExpensesStyle > 0)
                {
                    return true;
                }
                return IntValue(CountryRow(), "TaxRules") > 0;
            }
        }

        public int TranType { get { return IntValue(timeRow, "tsx_tran_type", jobID > 0 ? 1 : 0); } }

        public bool EditUnitRate { get { return IntValue(expenseTypeRow, "EditUnitRate") == 1; } }

        public bool IsCreditCardExpense { get { return IntValue(timeRow, "tt_CCImportID") > 0; } }

        public bool IsFactoredExpense { get { return IntValue(expenseTypeRow, "TaxFactoringApplies") == 1; } }

        public bool IsNonChargeable { get { return chargeTypeID == Timesheets.NON_CHARGEABLE || IntValue(expenseTypeRow, "NonChargeable") == 1; } }

        public int GLCodeID
        {
            get { return glCodeID; }
            set { glCodeID = value; }
        }

        public bool DisableTaxEditing { get { return IntValue(expenseTypeRow, "DisableTaxEditing") == 1; } }

        /// <summary>
        /// The sales tax paid, in the functional currency. A factored expense works it out itself.
        /// </summary>
        public decimal FunctionalTaxPaid
        {
            get { return functionalTaxPaid; }
            set
            {
                functionalTaxPaid = value;
                Calculate();
            }
        }

        public decimal FunctionalRecapture { get { return functionalRecapture; } }

        public string ReceiptFile
        {
            get { return receiptFile; }
            set { receiptFile = value ?? ""; }
        }

        public int GL_Dimension1ID
        {
            get { return glDimension1ID; }
            set { glDimension1ID = value; }
        }

        public int GL_Dimension2ID
        {
            get { return glDimension2ID; }
            set { glDimension2ID = value; }
        }

        public int ExpenseAnalysisID { get { return IntValue(expenseTypeRow, "ExpenseAnalysisID"); } }

        public int ExpenseAnalysisItemID
        {
            get { return expenseAnalysisItemID; }
            set { expenseAnalysisItemID = value; }
        }

        public int Lvl1ID { get { return IntValue(expenseTypeRow, "Lvl1ID"); } }

        public int Lvl2ID { get { return IntValue(expenseTypeRow, "Lvl2ID"); } }

        public int Lvl3ID { get { return IntValue(expenseTypeRow, "Lvl3ID"); } }

        public int Lvl4ID { get { return IntValue(expenseTypeRow, "Lvl4ID"); } }

        public int Lvl5ID { get { return IntValue(expenseTypeRow, "Lvl5ID"); } }

        public bool PerDiemExpense { get { return IntValue(expenseTypeRow, "PerDiemExpense") == 1; } }

        public bool UseMaps { get { return IntValue(expenseTypeRow, "UseMaps") == 1; } }

        /// <summary>
        /// The chosen per diem allowances, as a comma-separated list of their IDs.
        /// </summary>
        public string PerDiemIDList
        {
            get { return perDiemIDList; }
            set { perDiemIDList = value ?? ""; }
        }

        public int PerDiemOPtionsCount()
        {
            LoadPerDiemOptions();
            return perDiemOptions == null ? 0 : perDiemOptions.Rows.Count;
        }

        public string PD_LabelText(int index)
        {
            LoadPerDiemOptions();
            return StringValue(perDiemOptions.Rows[index], "LabelText");
        }

        public decimal PD_Value(int index)
        {
            LoadPerDiemOptions();
            return DecimalValue(perDiemOptions.Rows[index], "Value");
        }

        public int PD_PerDiemID(int index)
        {
            LoadPerDiemOptions();
            return IntValue(perDiemOptions.Rows[index], "PerDiemID");
        }

        public int RouteID
        {
            get { return routeID; }
            set { routeID = value; }
        }

        public decimal CalculatedUnits
        {
            get { return calculatedUnits; }
            set { calculatedUnits = value; }
        }

        /// <summary>
        /// Called on every change of job, so that what depends on the job and on its charge type
        /// (the markup of a chargeable expense) follows the row.
        /// </summary>
        public void ChangeJobs()
        {
            ReadJobColumns();
            Calculate();
        }

        #endregion
    }
}
