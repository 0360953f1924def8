/*
 * Describes one expense record loaded from a data row. Its amounts, taxes and rates are carried in
 * three currencies (expense, home and functional), alongside flags for its type and state. Loading
 * and saving return an int, and ErrorStatus and ErrorMessage carry the error state. Most amounts
 * are read-only, so only settable members such as Units, ExpenseRate, CurrencyAmount and
 * ExpenseTax1 can be changed before SaveExpenseData.
 */
using System;
using System.Data;

namespace GarraLix.Interfaces
{
	/// <summary>
	/// Expense Interface From Various Defs
	/// </summary>
    public interface IFxExpense
	{
        int LoadExpenseData(DataRow tblWipExpenseRow, DataTable wipExpenses);
        int SaveExpenseData();

        int ExpenseID { get; set; }
        int CountryID { get; set; }
        int ProvinceID { get; set; }

        int ExpenseCurrencyID { get; set; }
        /// <summary>
        /// Read-only, unlike ExpenseCurrencyID, so callers pick the expense currency but not the
        /// home currency.
        /// </summary>
        int HomeCurrencyID { get; }

        string Reference { get; set; }

        bool IsUnitRate{ get; }
        decimal Units { get; set; }
        decimal ExpenseRate { get; set; }

        string Text { get; set; }
        DateTime IncurredDate { get; set; }

        int WIPID { get; }

        decimal Tax1 { get; }
        decimal CurrencyAmount { get; set; }

        decimal Tax2 { get; }
        decimal GrossAmount { get; }

        int NetExpense { get; }

        decimal ExpenseAmount { get; }
        decimal ExpenseGross { get; }

        decimal ExpenseTax1 { get; set; }
        decimal ExpenseTax2 { get; }
        decimal ExpenseNet { get; }

        decimal HomeRate { get; }
        decimal HomeAmount { get; }

        decimal HomeGross { get; }
        decimal HomeTax1 { get; }

        decimal HomeTax2 { get; }
        decimal HomeNet { get; }

        decimal FunctionalAmount { get; }
        decimal NetAmount { get; }
        decimal MarkupAmount { get; }
        decimal RepaidAdjust { get; }

        int ClaimPeriodID { get; }
        int ClaimApprovedByID { get; }

        int ErrorStatus { get; }
        string ErrorMessage { get; }

        bool IsNewExpense { get; }
        bool IsApproved { get; }
        bool IsProvinceAllowed { get; }

        string ExpenseCurrencyName { get; }
        string ExpenseCurrencySymbol { get; }
        string HomeCurrencyName { get; }
        string HomeCurrencySymbol { get; }
        string FunctionalCurrencyName { get; }
        string FunctionalCurrencySymbol { get; }

        /// <summary>
        /// Indexed by a label name string rather than by position.
        /// </summary>
        string this[string labelName] { get; }

        bool IsUpdateable { get; }
        bool IsCanadianTax { get; }
        int TranType { get; }
        bool EditUnitRate { get; }
        bool IsCreditCardExpense { get; }
        bool IsFactoredExpense { get; }
        bool IsNonChargeable { get; }

        int GLCodeID                                { get; set; }
	}
}
