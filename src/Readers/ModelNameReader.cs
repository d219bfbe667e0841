/*
 * Reads an XML file of model names and attaches them to tables and fields already held in the
 * DBRep. For each MODELNAMES element, the first non-empty OBJECTCLASSNAME is unqualified against
 * the workspace and matched to a table without regard to case. Its CLASSNAMES/MODELNAME values go
 * to that table. The FIELDNAMES children are then walked in order, where each NAME sets the
 * current field for the MODELNAME elements that follow it. Field model names are gathered per
 * field first and then added with one call per field, with baseRead passed through unchanged.
 */
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.Representations;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace SelviTix.Modeler.Core.Readers
{
    public class ModelNameReader
    {
        public ModelNameReader()
        {
        }

        /// <summary>
        /// The workspace is used only to unqualify class names; the changes go to the tables and
        /// fields inside db.
        /// </summary>
        public static void Process(IWorkspace ws, ref DBRep db, bool baseRead, string modelNameXML)
        {
            XDocument doc = XDocument.Load(modelNameXML);
            // Descendants matches MODELNAMES at any depth, so nested elements are processed too.
            var root = doc.Descendants("MODELNAMES");
            foreach (XElement modelName in root)
            {
                var featureClass = modelName.Descendants("OBJECTCLASSNAME")
                    .FirstOrDefault(w => !string.IsNullOrEmpty(w.Value));
                if (featureClass != null)
                {
                    string objectName = Utils.UnqualifyName(ws, featureClass.Value);
                    var modelNames = modelName.Descendants("CLASSNAMES").Descendants("MODELNAME")
                        .Where(w => !string.IsNullOrEmpty(w.Value));
                    var tab = db.Tables.FirstOrDefault(w => w.Name.ToUpper() == objectName.ToUpper());
                    if (tab != null)
                    {
                        tab.AddModelNames(modelNames.Select(w => w.Value), baseRead);

                        // look for fields
                        var modelFields = modelName.Descendants("FIELDNAMES")
                            .FirstOrDefault();

                        // Only the first FIELDNAMES element found under this MODELNAMES is read.
                        if (modelFields != null)
                        {
                            Dictionary<string, List<string>> fieldValues = new Dictionary<string, List<string>>();
                            // Starts empty, so a MODELNAME that comes before any NAME is skipped.
                            // For example, NAME A, MODELNAME x, NAME B, MODELNAME y gives A→[x],
                            // B→[y].
                            string fieldName = "";

                            foreach (var modelField in modelFields.Elements())
                            {
                                // Only element children are walked, so a comment or processing
                                // instruction in FIELDNAMES is passed over.
                                if (modelField.Name.LocalName == "NAME")
                                {
                                    fieldName = modelField.Value;
                                }

                                if (modelField.Name.LocalName == "MODELNAME" && fieldName != ""
                                    && !string.IsNullOrEmpty(modelField.Value))
                                {
                                    var fld = tab.Fields.FirstOrDefault(w => w.Name.ToUpper() == fieldName.ToUpper());
                                    if (fld != null)
                                    {
                                        // Keyed by the table field's own name, so NAME entries
                                        // that differ only in case share one list. Repeated model
                                        // names are kept.
                                        if (!fieldValues.ContainsKey(fld.Name))
                                        {
                                            // new entry
                                            fieldValues.Add(fld.Name, new List<string>());
                                        }

                                        fieldValues[fld.Name].Add(modelField.Value);
                                    }
                                    else { continue; }                                    
                                }
                            }

                            // add to field model names
                            foreach (var kv in fieldValues.Keys)
                            {
                                var names = fieldValues[kv];
                                // The field is looked up again because the dictionary holds only
                                // its name.
                                var fld = tab.Fields.FirstOrDefault(w => w.Name.ToUpper() == kv.ToUpper());

                                if (fld != null)
                                {
                                    fld.AddModelNames(names, baseRead);
                                }
                            }
                        }
                        else { continue; }                       
                    }
                    else { continue; }
                }
            }
        }
    }
}
