/*
 * Tests two parts of the expense code. The first is the split of a Canadian sales tax paid into
 * its two taxes. The second is an offline save of a new expense into a local database seeded by
 * hand. That test rebuilds the local database, inserts a user, system, currency, country, expense
 * type and VAT rate, and logs in offline. It then saves through ExpNewEntryView and reads back the
 * rows it wrote.
 */
using System;
using System.Data;
using System.IO;
using GarraLix.Database;
using GarraLix.Services;
using GarraLix.ViewModels;
using Xunit;

[Collection("Timesheets")]
public class ExpenseTests
{
    /// <summary>
    /// The sales tax paid on a Canadian expense is split into its two taxes by the province's
    /// rule: 5% GST with 7% PST (8% provincial HST) on a net amount of 100.00.
    /// </summary>
    [Fact]
    public void SalesTaxPaidIsSplitByTheProvinceRule()
    {
        // Worked on a net of 100.00. GST 5.00 with PST 7.00 gives 12.00 paid. Stacked, PST is
        // taken on 105.00, so it is 7.35 and 12.35 is paid. GST alone is 5.00. HST puts 5% + 8% =
        // 13.00 all in the first tax.
        var cases = new (SalesTaxRules rule, decimal paid, decimal rate2, decimal tax1, decimal tax2)[]
        {
            (SalesTaxRules.GSTPST, 12.00m, 7m, 5.00m, 7.00m),
            (SalesTaxRules.GSTPSTStacked, 12.35m, 7m, 5.00m, 7.35m),
            (SalesTaxRules.GST, 5.00m, 7m, 5.00m, 0m),
            (SalesTaxRules.HST, 13.00m, 8m, 13.00m, 0m),
        };
        foreach (var c in cases)
        {
            PELNELINFxExpense.SplitSalesTax(c.rule, c.paid, 5m, c.rate2, 2, out decimal tax1, out decimal tax2);
            // The rule is part of both tuples so that a failing case names itself in the message.
            Assert.Equal((c.rule, c.tax1, c.tax2), (c.rule, tax1, tax2));
        }
    }

    /// <summary>
    /// A new expense of 120.00 with 20% VAT, entered offline, is stored with its amounts: the
    /// timesheet line (one unit at 120.00 on the type's charge account) and its expense row.
    /// </summary>
    [Fact]
    public void NewExpenseIsSavedWithItsAmounts()
    {
        // HOME is redirected only when no database connection is set yet. Otherwise the database
        // already open in this process is reused and erased below.
        if (PmsSqliteDB.localConnect == "")
        {
            string folder = Path.Combine(Path.GetTempPath(), "expensetests" + Guid.NewGuid().ToString("N"));
            // On Linux the Personal folder, where the database lives, is $HOME/Documents.
            Directory.CreateDirectory(Path.Combine(folder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", folder);
        }
        // The erase flag is raised only around this construction, so no later Timesheets
        // construction wipes the seeded rows.
        Timesheets.EraseLocalDatabase = true;
        new Timesheets();
        Timesheets.EraseLocalDatabase = false;
        PmsSqliteIO local = Timesheets.PELNELINLocalSQL;
        local.ExecuteNonQuery("insert into logindata (PELNELINLogin, StaffID, [Password], TSCapplies, PrivPostExpense) values (?,?,?,?,?)", "EXPTEST", 9701, "", 0, 1);
        local.ExecuteNonQuery("insert into PELNELINUserDetails (StaffID, HomeCurrencyID, HomeCountryID) values (?,?,?)", 9701, 1, 44);
        local.ExecuteNonQuery("delete from PELNELINSystem");
        local.ExecuteNonQuery("insert into PELNELINSystem (FirmID, EnableExpenses) values (?,?)", 1, 1);
        local.ExecuteNonQuery("insert into PELNELINCurrency (CurrencyID, CurrencyName, CurrencySymbol, FloatingRate, DecimalPlaces) values (?,?,?,?,?)", 1, "Pound", "£", 0, 2);
        local.ExecuteNonQuery("insert into PELNELINCountries (CountryID, CountryName, TaxRules, DefaultCurrencyID, Hide) values (?,?,?,?,?)", 44, "United Kingdom", 0, 1, 0);
        // This is a hotel type with charge account 9703 and tax type 9704; the next row makes 9704
        // a 20% VAT rate for country 44.
        local.ExecuteNonQuery("insert into PELNELINExpenses (ExpenseID, ExpenseDesc, ExpenseRate, IsUnitRate, ChargeAcID, TaxType1, NonChargeable, Markup) values (?,?,?,?,?,?,?,?)", 9702, "Hotel", 0, 0, 9703, 9704, 0, 0);
        local.ExecuteNonQuery("insert into ASTVAT (VATID, [Desc], Rate, ProvinceID, CountryID, DefaultRate) values (?,?,?,?,?,?)", 9704, "Standard", 20, 0, 44, 1);
        PmsServerIO._AccessKey.AccessToken = "expense-test";
        Timesheets.CurrentUser.Login("EXPTEST", "", "offline");

        ExpNewEntryView entry = new ExpNewEntryView(9701, DateTime.Today, DateTime.Today.AddDays(6), 0, "0", "0");
        entry.EXP.ExpenseID = 9702;
        entry.EXP.ExpenseRate = 120m;
        entry.SaveData();

        DataRow line = local.SelectDataSet("select * from PELNELINTimeTrans where tt_StaffID = ?", 9701).Tables[0].Rows[0];
        Assert.Equal((1m, 120m, 9703), (Convert.ToDecimal(line["tt_Units"]), Convert.ToDecimal(line["tt_Rate"]), Convert.ToInt32(line["tt_ChargeAcID"])));
        DataRow expense = local.SelectDataSet("select * from ASTWIPExpenses where WIPID = ?", line["tt_WIPID"]).Tables[0].Rows[0];
        // The 120.00 entered is gross with VAT inside: net = 120 / 1.20 = 100.00 and tax is 20.00.
        // In the user's home currency the gross and currency amounts both stay 120.00.
        Assert.Equal((120m, 20m, 100m, 120m, 120m), (Convert.ToDecimal(expense["ExpenseGross"]), Convert.ToDecimal(expense["ExpenseTax1"]), Convert.ToDecimal(expense["ExpenseNet"]), Convert.ToDecimal(expense["GrossAmount"]), Convert.ToDecimal(expense["CurrencyAmount"])));
    }
}
