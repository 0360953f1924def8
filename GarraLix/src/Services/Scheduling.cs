/*
 * Declares an empty Scheduling type with only a default constructor.
 */
using GarraLix.Database;
using GarraLix.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace GarraLix.Services
{
    class Scheduling
    {
        public Scheduling()
        {
        }

    }
}
