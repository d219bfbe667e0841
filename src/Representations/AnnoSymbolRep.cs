/*
 * Represents one symbol by its integer id, and SymbolID returns the id given to the base class.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class AnnoSymbolRep : BaseRep<int>
    {
        public AnnoSymbolRep(int id)
            : base(id)
        {
        }

        public int SymbolID
        {
            get { return Id; }
        }
    }
}
