/*
 * Holds an untyped list of row objects, added one at a time or as a whole array and removed by
 * equality.
 */
using System;
using System.Collections;

namespace GarraLix.Database
{
    [Serializable()]
    public class ChildRowsCollection : CollectionBase
    {
        public ChildRowsCollection()
        {
        }

        //Use Addrange to handle an array of rows
        public void AddInfo(object[] rowdata)
        {
            // A null array throws. Elements are appended in array order, and duplicates are kept.
            InnerList.AddRange(rowdata);
        }

        public void Add(object rowdata)
        {
            InnerList.Add(rowdata);
        }

        public void Remove(object rowdata)
        {
            InnerList.Remove(rowdata);
        }
    }
}
