/*
 * Four sales tax schemes, numbered 0 to 3 in declared order.
 */
namespace GarraLix.Services
{
    public enum SalesTaxRules
    {
        GSTPST,
        GSTPSTStacked,
        GST,
        HST,
    }
}
