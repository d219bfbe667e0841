// Stand-in for the ArcFM object reader (SelviTix.MMInterfaces): reads the ArcFM properties and model
// names that the ArcObjects stand-in keeps per class in its store file (Store.cs).
//
// Model names: the modelNames="A,B" attribute of a table/featureClass (class model names) and of a
// field (field model names). ArcFM properties: an <arcfm> element in a table/featureClass:
//   <arcfm displayField="NAME">
//     <subtype code="1">                     code -1 (the default when absent): the whole class
//       <program type="FeatureCreateExecuted" name="Set Defaults" uid="{...}"/>
//       <field name="MATERIAL" [visible=true] [editable=true] [allowNulls=true]
//              [allowMassUpdate=true|false] [clearOnCreate=false]>
//         <program type="FieldCheckFieldExecuted" name=".." uid=".."/>
//       </field>
//     </subtype>
//   </arcfm>
// and in a relationshipClass:  <arcfm> <program type="RelationshipCreateExecuted" .../> </arcfm>
// Fields are given in the order listed; allowMassUpdate left out is unknown (null). Program types
// are the DAProgram.ProgramType names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.MMInterfaces
{
    public class DAProgram
    {
        public enum ProgramType
        {
            FeatureCreateExecuted, FeatureUpdateExecuted, FeatureDeleteExecuted, AbandonExecuted,
            FieldCheckCustomExecuted, FieldCheckFieldExecuted, FieldCheckValidationExecuted, EditTaskUpdateExecuted,
            RelationshipCreateExecuted, RelationshipExecuted, RelationshipDeleteExecuted, RelationshipCreateBackwardExecuted,
            MobileFeatureUpdate, MobileFeatureDelete
        }

        internal DAProgram(ProgramType type, string uid, string name) { Type = type; UID = uid; Name = name; }
        public ProgramType Type { get; }
        public string UID { get; }
        public string Name { get; }
    }

    public class DAField
    {
        internal DAField() { }
        public string Name { get; internal set; }
        public bool Visible { get; internal set; }
        public bool Editable { get; internal set; }
        public bool AllowNulls { get; internal set; }
        public bool? AllowMassUpdate { get; internal set; }
        public bool ClearOnCreate { get; internal set; }
        public IEnumerable<DAProgram> Programs { get; internal set; }
    }

    public class DASubtype
    {
        internal DASubtype() { }
        public int Code { get; internal set; }
        public IEnumerable<DAField> Fields { get; internal set; }
        public IEnumerable<DAProgram> Programs { get; internal set; }
    }

    public class DAObjectClass
    {
        internal DAObjectClass() { }
        public string DisplayField { get; internal set; }
        public IEnumerable<DASubtype> Subtypes { get; internal set; }
    }

    public class DARelationshipClass
    {
        internal DARelationshipClass() { }
        public IEnumerable<DAProgram> Programs { get; internal set; }
    }

    public class MMPropertiesHelper
    {
        public DAObjectClass GetProperties(IObjectClass oc)
        {
            var x = Class(oc).ArcFM;
            return new DAObjectClass
            {
                DisplayField = x?.Attribute("displayField")?.Value ?? "",
                Subtypes = (x?.Elements() ?? Enumerable.Empty<XElement>()).Select(Subtype).ToList(),
            };
        }

        public DARelationshipClass GetProperties(IRelationshipClass rc)
        {
            if (!(rc is RelationshipClass r)) throw new ArgumentException("not a relationship class of the geodatabase stand-in");
            return new DARelationshipClass { Programs = Programs(r.Data.ArcFM) };
        }

        /// <summary>
        /// Only classes of this in-memory geodatabase (ObjectClassBase) are accepted, and any other
        /// IObjectClass throws ArgumentException; ArcFM reads the properties of classes of any
        /// geodatabase.
        /// </summary>
        internal static ClassData Class(IObjectClass oc) =>
            (oc as ObjectClassBase)?.Data ?? throw new ArgumentException("not a class of the geodatabase stand-in");

        static DASubtype Subtype(XElement x)
        {
            if (x.Name.LocalName != "subtype") throw Bad("<" + x.Name.LocalName + "> cannot be in <arcfm> of a class");
            return new DASubtype
            {
                Code = Int(x, "code", -1),
                Programs = Programs(x),
                Fields = x.Elements("field").Select(f => new DAField
                {
                    Name = f.Attribute("name")?.Value ?? throw Bad("an ArcFM <field> needs a name"),
                    Visible = Bool(f, "visible") ?? true,
                    Editable = Bool(f, "editable") ?? true,
                    AllowNulls = Bool(f, "allowNulls") ?? true,
                    AllowMassUpdate = Bool(f, "allowMassUpdate"),
                    ClearOnCreate = Bool(f, "clearOnCreate") ?? false,
                    Programs = Programs(f),
                }).ToList(),
            };
        }

        static List<DAProgram> Programs(XElement x) =>
            (x?.Elements("program") ?? Enumerable.Empty<XElement>()).Select(p =>
            {
                string type = p.Attribute("type")?.Value ?? throw Bad("an ArcFM <program> needs a type");
                if (!Enum.TryParse(type.Trim(), true, out DAProgram.ProgramType t) || int.TryParse(type.Trim(), out _))
                    throw Bad("unknown ArcFM program type '" + type + "'");
                return new DAProgram(t, p.Attribute("uid")?.Value ?? "", p.Attribute("name")?.Value ?? "");
            }).ToList();

        static bool? Bool(XElement x, string name)
        {
            string v = x.Attribute(name)?.Value;
            if (v == null) return null;
            switch (v.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes": return true;
                case "false": case "0": case "no": return false;
                default: throw Bad("ArcFM " + name + "='" + v + "' is not true or false");
            }
        }

        static int Int(XElement x, string name, int def)
        {
            string v = x.Attribute(name)?.Value;
            if (v == null) return def;
            return int.TryParse(v.Trim(), out int r) ? r : throw Bad("ArcFM " + name + "='" + v + "' is not a whole number");
        }

        static Exception Bad(string message) => new FormatException("stand-in object reader: " + message);
    }

    public class MMModelNameHelper
    {
        public IEnumerable<string> GetModelNames(IObjectClass oc) => MMPropertiesHelper.Class(oc).ModelNames.ToList();

        public IEnumerable<string> GetFieldModelNames(IObjectClass oc, IField f) =>
            MMPropertiesHelper.Class(oc).Field(f.Name)?.ModelNames.ToList() ?? new List<string>();
    }
}
