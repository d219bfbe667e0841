/*
 * Identifies a program by its type, class ID and name, combines all three into the key for the
 * base class, and exposes them read-only.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class ProgramRep :
    BaseRep<ProgramRepKey>
    {
        private string _clsid;
        private FMEventsRep.ProgramType _programType;
        private string _name;
        /// <summary>
        /// Two ProgramReps share a key only when type, class ID and name all match.
        /// </summary>
        public ProgramRep(FMEventsRep.ProgramType programType, string clsid, string name) :
            base(new ProgramRepKey() { ProgramType = programType, ClassID = clsid, ProgramName = name })
        {
            _name = name;
            _clsid = clsid;
            _programType = programType;
        }

        public FMEventsRep.ProgramType ProgramType { get { return _programType; } }
        public string ClassID { get { return _clsid; } }
        public string Name { get { return _name; } }
    }


}
