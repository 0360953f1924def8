/*
 * Declares an empty Expenses type: a default constructor and no behaviour.
 */
using GarraLix.Database;
using GarraLix.Interfaces;
using Newtonsoft.Json;

namespace GarraLix.Services
{
	class Expenses
	{
  	    public Expenses()
		{
		}
	}
}
