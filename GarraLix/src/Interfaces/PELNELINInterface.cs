using System;

namespace GarraLix.Interfaces
{
    /// <summary>
    /// The backing array is static, so every PELNELINInterface instance reads and writes the same slots;
    /// setting a value through one instance is seen by all.
    /// </summary>
    public class PELNELINInterface
    {

        // This class is used to provide common interfaces between standard code and platform specific code
        private static Object[] interfaceArray = new Object[Convert.ToInt32(InterfaceObject.GenericData) + 1];

        /// <summary>
        /// Each slot starts as null until platform code assigns it, so callers must cast and check
        /// before use.
        /// </summary>
        public Object LocalSQL
        {
            get { return interfaceArray[Convert.ToInt32(InterfaceObject.LocalSQL)]; }
            set { interfaceArray[Convert.ToInt32(InterfaceObject.LocalSQL)] = value; }
        }

        public Object ServerSQL
        {
            get { return interfaceArray[Convert.ToInt32(InterfaceObject.ServerSQL)]; }
            set { interfaceArray[Convert.ToInt32(InterfaceObject.ServerSQL)] = value; }
        }

        public Object TimesheetData
        {
            get { return interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetData)]; }
            set { interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetData)] = value; }
        }

        public Object TimesheetUser
        {
            get { return interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetUser)]; }
            set { interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetUser)] = value; }
        }

        public Object TimesheetUI
        {
            get { return interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetUI)]; }
            set { interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetUI)] = value; }
        }

        /// <summary>
        /// GenericData has a slot in the array but no property here.
        /// </summary>
        public Object TimesheetCaptions
        {
            get { return interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetCaptions)]; }
            set { interfaceArray[Convert.ToInt32(InterfaceObject.TimesheetCaptions)] = value; }
        }
        }
}
