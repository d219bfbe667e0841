/*
 * Serializable model of a table or feature class that extends BaseTableRep. The constructor
 * creates a value holder for the table type, geometry, M and Z support, editor tracking, subtype
 * field, network membership and the roles. The two global-ID properties read the base
 * GlobalIDField.
 */
#region namespaces

using SelviTix.Modeler.Core.Framework;
using System;

#endregion 

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable]
    public class TableRep : BaseTableRep
    {
        public TableRep(string name) : base(name)
        {
            Type = new StringNoCaseValue();
            SubtypeField = new StringNoCaseValue("");
            GeometryType = new StringNoCaseValue();

            EditorTracking = new BoolValue();
            IsGeodatabase = new BoolValue();

            SubtypeField = new StringNoCaseValue();

            GeometricNetwork = new StringNoCaseValue();
            NetworkRole = new StringNoCaseValue();
            AncillaryRole = new StringNoCaseValue();
            TraceWeight = new StringNoCaseValue();

            MValues = new BoolValue();
            ZValues = new BoolValue();
        }
        /// <summary>
        /// True when GlobalIDField's previous value was non-empty. Comparing it with HasGlobalID
        /// tells whether the table's global ID field has appeared or disappeared.
        /// </summary>
        public bool HadGlobalID
        {
            get
            {
                return !String.IsNullOrEmpty(GlobalIDField.OldValue);
            }
        }
        public bool HasGlobalID
        {
            get
            {
                return !String.IsNullOrEmpty(GlobalIDField.Value);
            }
        }
      /// <summary>
      /// A plain string, unlike the tracked value holders below.
      /// </summary>
      public string Owner { get; set; }
     

        public StringNoCaseValue Type { get; private set; }
        public StringNoCaseValue GeometryType { get; private set; }
        public BoolValue MValues { get; private set; }
        public BoolValue ZValues { get; private set; }
        public BoolValue EditorTracking { get; private set; }
        public BoolValue IsGeodatabase { get; private set; }
        public StringNoCaseValue SubtypeField { get; private set; }
        public StringNoCaseValue GeometricNetwork { get; private set; }
        public StringNoCaseValue NetworkRole { get; private set; }
        public StringNoCaseValue AncillaryRole { get; private set; }
        public StringNoCaseValue TraceWeight { get; private set; }
    }
}
