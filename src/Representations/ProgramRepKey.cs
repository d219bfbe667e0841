using System;

using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Representations
{
    /// <summary>
    /// Identifies a program by its type plus either its class ID or its program name. GetHashCode
    /// returns a constant, so hashed lookups fall back to calling Equals.
    /// </summary>
    [System.Serializable]
    public class ProgramRepKey : IEquatable<ProgramRepKey>
    {
        public FMEventsRep.ProgramType ProgramType
        {
            get;
            set;
        }

        public string ClassID
        {
            get;
            set;
        }

        public string ProgramName
        {
            get;
            set;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ProgramRepKey)) return false;
            ProgramRepKey other = (ProgramRepKey) obj;
            if (Equals(other))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return 1;
        }

        /// <summary>
        /// The typed Equals requires a matching non-empty class ID, or an equal program name when
        /// either class ID is empty, or an equal class ID when either name is empty. The object
        /// overload hands on to it.
        /// </summary>
        public bool Equals(ProgramRepKey other)
        {
            if (other.ProgramType == this.ProgramType && ((other.ClassID == this.ClassID && !String.IsNullOrEmpty(other.ClassID)) ||
                ((String.IsNullOrEmpty(other.ClassID) || String.IsNullOrEmpty(this.ClassID)) && other.ProgramName == this.ProgramName) ||
                ((String.IsNullOrEmpty(other.ProgramName) || String.IsNullOrEmpty(this.ProgramName)) && other.ClassID == this.ClassID)))
                return true;
            return false;
        }
    }
}
