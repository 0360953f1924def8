/*
 * Parameter holder for database calls. It has three string slots and three integer slots, filled
 * by whichever constructor overload matches the supplied values and readable or writable afterward
 * through properties. It also keeps a per-instance list for query results. Slots that a
 * constructor does not set keep their defaults: an empty string or zero.
 */
using System;
using System.Collections;

namespace GarraLix.Database
{
    [Serializable]
    public class PmsIOInfo : InfoBase
    {
        /// <summary>
        /// Strings start empty rather than null, so an untouched slot reads as "". Setters and
        /// constructors still accept null.
        /// </summary>
        private String _userString1 = "";
        private String _userString2 = "";
        private String _userString3 = "";
        /// <summary>
        /// Ints stay zero unless a constructor or setter assigns them.
        /// </summary>
        private int _userInt1;
        private int _userInt2;
        private int _userInt3;

        /// <summary>
        /// Each instance gets its own list. Clone copies only the reference, so a clone shares this
        /// list.
        /// </summary>
        private ArrayList _queryArray = new ArrayList();

        public PmsIOInfo()
        {
        }


        #region Reference Variables - Passed in

        public PmsIOInfo(String newString1)
        {
            _userString1 = newString1;
        }

        public PmsIOInfo(int newInt1)
        {
            _userInt1 = newInt1;
        }

        /// <summary>
        /// This overload and the next set the same two fields; only the argument order differs. For
        /// example, ("A", 5) and (5, "A") give equal slots.
        /// </summary>
        public PmsIOInfo(String newString1, int newInt1)
        {
            _userString1 = newString1;
            _userInt1 = newInt1;
        }

        public PmsIOInfo(int newInt1, String newString1)
        {
            _userString1 = newString1;
            _userInt1 = newInt1;
        }

        public PmsIOInfo(String newString1, String newString2)
        {
            _userString1 = newString1;
            _userString2 = newString2;
        }

        public PmsIOInfo(String newString1, String newString2, int newInt1)
        {
            _userInt1 = newInt1;
            _userString1 = newString1;
            _userString2 = newString2;
        }

        /// <summary>
        /// Within each type, arguments fill slots in the order they appear: the first string goes
        /// to UserString1, the second to UserString2, and the ints follow the same pattern.
        /// </summary>
        public PmsIOInfo(String newString1, String newString2, int newInt1, int newInt2)
        {
            _userInt1 = newInt1;
            _userInt2 = newInt2;

            _userString1 = newString1;
            _userString2 = newString2;
        }


        public PmsIOInfo(String newString1, String newString2, String newString3)
        {
            _userString1 = newString1;
            _userString2 = newString2;
            _userString3 = newString3;
        }

        public PmsIOInfo(int newInt1, int newInt2)
        {
            _userInt1 = newInt1;
            _userInt2 = newInt2;
        }

        public PmsIOInfo(int newInt1, int newInt2, String newString1)
        {
            _userInt1 = newInt1;
            _userInt2 = newInt2;
            _userString1 = newString1;
        }

        public PmsIOInfo(int newInt1, int newInt2, String newString1, String newString2)
        {
            _userInt1 = newInt1;
            _userInt2 = newInt2;
            _userString1 = newString1;
            _userString2 = newString2;
        }

        public PmsIOInfo(int newInt1, int newInt2, int newInt3)
        {
            _userInt1 = newInt1;
            _userInt2 = newInt2;
            _userInt3 = newInt3;
        }

        #endregion

        #region Query Variables - Returned

        public string UserString1
        {
            get { return _userString1; }
            set { _userString1 = value; }
        }

        public string UserString2
        {
            get { return _userString2; }
            set { _userString2 = value; }
        }

        public string UserString3
        {
            get { return _userString3; }
            set { _userString3 = value; }
        }

        public int UserInt1
        {
            get { return _userInt1; }
            set { _userInt1 = value; }
        }

        public int UserInt2
        {
            get { return _userInt2; }
            set { _userInt2 = value; }
        }

        public int UserInt3
        {
            get { return _userInt3; }
            set { _userInt3 = value; }
        }

        #endregion

        /// <summary>
        /// There is only a getter, so callers cannot replace the list, but they can add to it or
        /// clear it directly.
        /// </summary>
        public ArrayList QueryArray
        {
            get { return _queryArray; }
        }
    }
}
