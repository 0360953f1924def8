/*
 * Marks a currency as UnKnown (-1), Functional (0) or InDatabase (1).
 */
using GarraLix.Database;
using GarraLix.Interfaces;

namespace GarraLix.Services
{
    public enum CurrencyType
    {
        UnKnown = -1,
        Functional = 0,

        InDatabase = 1
    }
}
