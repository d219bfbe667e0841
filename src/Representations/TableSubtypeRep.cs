/*
 * Serializable metadata for one subtype of a table, keyed by a table name and subtype code pair,
 * with a description, a read flag and its own events object.
 */
#region namespaces

using System;
using SelviTix.Modeler.Core.Framework;
using System.Collections.Generic;
#endregion

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable]
    public class TableSubtypeRep : MetadataRep<KeyValuePair<string, int>>
    {
        private FMEventsRep _eventsRep = new FMEventsRep();
        public TableSubtypeRep(string table, int subtype) : base(new KeyValuePair<string,int>(table,subtype))
        {
          Description = new StringValue();
        }
      
        public bool AlreadyRead {get;set;}

        /// <summary>
        /// Taken from the Value half of the key pair, which is the subtype given to the
        /// constructor.
        /// </summary>
        public int SubtypeCode
        {
            get { return Id.Value; }
        }
        public StringValue Description { get;  private set; }
       
        public FMEventsRep Events
        {
            get { return _eventsRep; }
        }


    }
}
