/*
 * Base for record objects that carries a keys-frozen flag and an integer status. It prints its
 * public properties by reflection and makes shallow copies. FreezeKeys() sets the flag and resets
 * status to zero, while the bool overload changes only the flag.
 */
using System;
using System.Reflection;
using System.Text;

namespace GarraLix.Database
{
    [Serializable]
    public class InfoBase : ICloneable
    {
        protected bool PKset = false;
        protected int __modified = 0;

        public InfoBase()
        {
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            PropertyInfo[] propertyInfo = GetType().GetProperties();
            for (int i = 0; i < propertyInfo.Length; i++)
            {
                // Only public properties are listed, so the protected flag and status never
                // appear. Each entry is written as Name=value plus a newline.
                s.Append(String.Format("{0}={1}\n", propertyInfo[i].Name, propertyInfo[i].GetValue(this, null)));
            }

            return s.ToString();
        }

        public void FreezeKeys()
        {
            PKset = true;
            SetStatus(0);
        }

        public void FreezeKeys(bool val)
        {
            PKset = val;
        }

        public int GetStatus()
        {
            return __modified;
        }

        public void SetStatus(int val)
        {
            __modified = val;
        }

        /// <summary>
        /// Implements the ICloneable clone function using memberwiseclone
        /// </summary>
        public Object Clone()
        {
            // The copy is shallow: reference fields such as lists end up shared by the original
            // and the clone.
            return MemberwiseClone();
        }
    }
}
