using GarraLix.Services;
using Xunit;

public class ExpenseTests
{
    /// <summary>
    /// The sales tax paid on a Canadian expense is split into its two taxes by the province's
    /// rule: 5% GST with 7% PST (8% provincial HST) on a net amount of 100.00.
    /// </summary>
    [Fact]
    public void SalesTaxPaidIsSplitByTheProvinceRule()
    {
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
            Assert.Equal((c.rule, c.tax1, c.tax2), (c.rule, tax1, tax2));
        }
    }
}
