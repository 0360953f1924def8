/*
 * Record base that owns a child-row collection, created empty for each instance and exposed
 * read-only, though its contents stay mutable.
 */
using System;

namespace GarraLix.Database
{
    [Serializable()]
    public class InfoBaseParent : InfoBase
    {
        protected ChildRowsCollection _childRows;

        public InfoBaseParent()
        {
            _childRows = new ChildRowsCollection();
        }

        public ChildRowsCollection ChildRecords
        {
            get { return _childRows; }
        }
    }
}
