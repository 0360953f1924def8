/*
 * Serializable class with no fields or behavior beyond a default constructor.
 */
using System;

namespace GarraLix.Database
{
    [Serializable]
    public class SerializedNullPmsInfo
    {
        public SerializedNullPmsInfo()
        {
            
        }
    }
}
