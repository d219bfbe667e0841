/*
 * Applies the changes recorded in a schema model (DBRep) to a geodatabase workspace. Each concrete
 * schema operation is delegated to the abstract members that a subclass implements. ProcessChanges
 * sets the order of work: domains (their deletions are put off), relationship drops, feature
 * datasets, then tables with their fields and subtypes, then the put-off domain deletions,
 * annotations and finally relationship creation. Each table's schema steps share one ref lock
 * flag, passed to GetSchemaLock before every step and to ReleaseSchemaLock at the end. Steps that
 * cannot be automated are written to the logger as instructions for the user.
 */
using ESRI.ArcGIS.Geodatabase;
using System;
using System.Collections.Generic;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Representations;
using System.Linq;
using SelviTix.Modeler.Core.Config;
using SelviTix.Modeler.Core.Properties;
using SelviTix.Modeler.Core.API;

namespace SelviTix.Modeler.Core.Processors
{
    /// <summary>
    /// Base for schema updaters: it holds the model, workspace, settings and logger, and every
    /// change is decided from the IsNew, IsDeletedAnyWay and Changed flags on the model's items.
    /// </summary>
    public abstract class BaseGeodatabaseUpdator
    {

        /// <summary>
        /// Taken from the project's connection; ProcessAnnotation casts it to IFeatureWorkspace,
        /// which throws if the workspace does not support that interface.
        /// </summary>
        protected IWorkspace _workspace;
        /// <summary>
        /// Target model whose tables, fields, domains, subtypes, relationships and annotations
        /// carry the change flags read throughout.
        /// </summary>
        protected DBRep _db;
        /// <summary>
        /// Supplies the settings, including the four editor-tracking field names.
        /// </summary>
        protected GDMEnvironment _environment;
        /// <summary>
        /// Receives progress (SetMaximum/SetValue), messages, errors and user instructions for
        /// steps that are not automated.
        /// </summary>
        protected ILogger logger;
        /// <summary>
        /// Its Owner filters which tables and annotations are touched; an empty owner lets every
        /// item through.
        /// </summary>
        protected GDMProject _project = null;

        /// <summary>
        /// Passed to every ShouldDelete call together with _considerMissing; nothing in this class
        /// changes either value.
        /// </summary>
        private bool _considerMarkedDeletes = true;
        private bool _considerMissing = false;

        /// <summary>
        /// Changed only through IncrementChangeCount and read through ChangeCount; nothing in this
        /// class calls the increment, so subclasses must.
        /// </summary>
        int _changeCount = 0;

        /// <summary>
        /// Reads project.DatabaseConnection at once, so a null project throws here.
        /// </summary>
        public BaseGeodatabaseUpdator(DBRep db, GDMProject project, GDMEnvironment environment, ILogger log)
        {
            logger = log;

            _changeCount = 0;
            _workspace = project.DatabaseConnection;
            _db = db;
            _environment = environment;
            _project = project;
        }

        /// <summary>
        /// The amount defaults to 1, and any value the caller passes is added unchecked.
        /// </summary>
        protected void IncrementChangeCount(int amount = 1)
        {
            _changeCount += amount;
        }

        /// <summary>
        /// Turns on editor tracking for existing tables and annotations whose EditorTracking flag
        /// was switched to true in the model. A switch to false is not acted on. Tables must
        /// already have all four tracking fields, while annotations get any missing ones created
        /// first.
        /// </summary>
        public void EnableEditorTracking(string owner)
        {
            // The field names come from the settings; the two user fields are strings of length 30
            // and the two timestamp fields are dates.
            var requireFields = new EditorTrackingField[] {

                new EditorTrackingField()
                {
                  Name=_environment.Settings.CreatorField,Alias="Create User",Type=ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString,Length=30
                },
                new EditorTrackingField()
                {
                  Name=_environment.Settings.CreateDateField,Alias="Create Date",Type=ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDate
                },
                new EditorTrackingField()
                {
                  Name=_environment.Settings.EditorField,Alias="Update User",Type=ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString,Length=30
                },
                new EditorTrackingField()
                {
                  Name=_environment.Settings.EditDateField,Alias="Update Date",Type=ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDate
                },
            };

            foreach (var table in _db.Tables)
            {
                // Only tables that already exist and are not being removed qualify.
                if (table.IsDeletedAnyWay || table.IsNew)
                    continue;

                // Both conditions are required, so a table that was already tracked and was not
                // toggled is left alone.
                if (table.EditorTracking.Value == true && table.EditorTracking.Changed)
                {
                    var good = true;
                    foreach (var requiredField in requireFields)
                    {
                        // Names match case-insensitively, and a field that is only new in the
                        // model does not count, because it may not exist in the geodatabase yet.
                        var f = table.Fields.FirstOrDefault(w => w.Name.ToUpper() == requiredField.Name.ToUpper() && w.IsDeletedAnyWay == false && !w.IsNew);
                        if (f == null)
                        {
                            // Every missing field is reported before the table is skipped, so one
                            // table can log up to four errors.
                            logger.AddError(string.Format(Resources.ERR_ET_NOREQUIREDFIELDS, table.Name, requiredField.Name));
                            good = false;
                        }
                    }

                    if (!good)
                        continue;

                    // The lock flag is shared by GetSchemaLock and ReleaseSchemaLock, and the
                    // finally block releases the lock even when enabling throws.
                    var alreadyLocked = false;
                    try
                    {
                        GetSchemaLock(table.Name, ref alreadyLocked);


                        EnableEditorTracking(table.Name, _environment.Settings);

                        logger.AddMessage(string.Format(Resources.MSG_ET_EDITORTRACKINGENABLED, table.Name));

                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and the loop moves on to the next table, so one
                        // table cannot stop the others.
                        logger.AddError(string.Format(Resources.ERR_ET_UNABLETOENABLE, table.Name, Utils.GetExceptionMessage(ex, null)), ex);

                    }
                    finally
                    {
                        ReleaseSchemaLock(table.Name, ref alreadyLocked);
                    }

                }
            }

            foreach (var anno in _db.Annotations)
            {
                if (anno.IsDeletedAnyWay || anno.IsNew)
                    continue;

                if (anno.EditorTracking.Value == true && anno.EditorTracking.Changed)
                {
                    var alreadyLocked = false;
                    try
                    {
                        GetSchemaLock(anno.Name, ref alreadyLocked);

                        foreach (var requiredField in requireFields)
                        {

                            // Unlike tables, annotations search AllFields and accept new fields.
                            // Missing fields are created inside the lock before tracking is
                            // enabled.
                            if (!anno.AllFields.Any(w => w.Name.ToUpper() == requiredField.Name.ToUpper() && w.IsDeletedAnyWay == false))
                            {
                                CreateEditorTrackingField(anno.Name, requiredField);
                            }
                        }

                        EnableEditorTracking(anno.Name, _environment.Settings);

                        logger.AddMessage(string.Format(Resources.MSG_ET_EDITORTRACKINGENABLED, anno.Name));

                    }
                    catch (Exception ex)
                    {
                        logger.AddError(string.Format(Resources.ERR_ET_UNABLETOENABLE, anno.Name, Utils.GetExceptionMessage(ex, null)), ex);
                    }
                    finally
                    {
                        ReleaseSchemaLock(anno.Name, ref alreadyLocked);
                    }

                }
            }
        }

        /// <summary>
        /// Applies all pending model changes. Names in ignoreds, compared case-insensitively, are
        /// skipped for tables and annotations. The order matters: domains must exist before fields
        /// reference them, changed relationships are dropped before their tables change and
        /// recreated at the end, and deleted domains are removed only after the table pass.
        /// </summary>
        public void ProcessChanges(IEnumerable<string> ignoreds)
        {
            //iterate the new or changed domains.
            var domainsToRemove = new List<string>();

            // Each phase resets the logger's maximum to its own item count and reports the
            // zero-based index before it handles each item.
            logger.SetMaximum(_db.Domains.Count);
            int i = 0;
            foreach (var domain in _db.Domains)
            {
                logger.SetValue(i);
                i++;
                var recreateValues = false;
                // A new domain is created only if it is not also marked deleted. A range domain
                // reads MinValue.Value.Value and MaxValue.Value.Value, so both bounds must hold
                // values.
                if (domain.IsNew == true)
                {
                    if (domain.IsDeletedAnyWay == false)
                    {
                        if (domain.IsCodedValue.Value == true)
                            AddCodedValueDomain(domain);
                        else
                            AddRangeDomain(domain.Name, domain.Type.Value, domain.MinValue.Value.Value, domain.MaxValue.Value.Value, domain.Description.Value);

                        recreateValues = true;
                    }
                }
                else
                {
                    // The continue also skips the value sync below, so a domain due for deletion
                    // gets no value edits.
                    if (domain.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                    {
                        //clean it up later, can't delete unless no references...
                        domainsToRemove.Add(domain.Name);
                        continue;
                    }

                    //we have to recreate the domain... unfortunately.
                    if (domain.Type.Changed || domain.IsCodedValue.Changed)
                    {
                        // A type change or a switch between coded and range cannot be altered in
                        // place, so references are removed and the domain is deleted and added
                        // back. If DeleteDomain returns false, nothing is recreated.
                        RemoveDomainReferences(domain.Name);

                        if (DeleteDomain(domain.Name))
                        {
                            if (domain.IsCodedValue.Value == true)
                                AddCodedValueDomain(domain);
                            else
                                AddRangeDomain(domain.Name, domain.Type.Value, domain.MinValue.Value.Value, domain.MaxValue.Value.Value, domain.Description.Value);


                            recreateValues = true;
                        }

                    }
                    else
                    {
                        // For an unchanged kind, the description and the range bounds are altered
                        // in place, and the bounds only for range domains.
                        if (domain.Description.Changed)
                        {
                            ChangeDomainDescription(domain.Name, domain.Description.Value);
                        }
                        if (domain.IsCodedValue.Value == false)
                        {
                            if (domain.MinValue.Changed || domain.MaxValue.Changed)
                            {
                                ChangeRangeDomain(domain.Name, domain.MinValue.Value.Value, domain.MaxValue.Value.Value, domain.Description.Value);
                            }
                        }

                    }
                }

                // Value sync runs only for existing domains whose type and kind are unchanged; new
                // and recreated domains do not reach it.
                if (domain.IsNew == false && domain.Type.Changed == false && domain.IsCodedValue.Changed == false)
                {

                    foreach (var cv in domain.Values)
                    {
                        // New codes are added unless they are deleted or blank after trimming. A
                        // code with a changed description is deleted and added again rather than
                        // edited.
                        if (cv.IsNew || recreateValues)
                        {
                            if (cv.IsDeletedAnyWay == false && cv.Value.Trim() != "")
                                AddDomainValue(domain.Name, cv);
                        }

                        else if (cv.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                        {
                            DeleteDomainValue(domain.Name, cv.Value);
                        }
                        else if (cv.Description.Changed == true)
                        {
                            DeleteDomainValue(domain.Name, cv.Value);
                            AddDomainValue(domain.Name, cv);

                        }
                    }

                    // Sorting by domain.Sort happens after all value edits, so newly added codes
                    // take part in the order.
                    if (domain.IsDeletedAnyWay == false)
                    {
                        SortDomain(domain.Name, domain.Sort);
                    }
                }
            }


            //iterate through new or changed relationships
            logger.SetMaximum(_db.Relationships.Count);
            i = 0;
            // First relationship pass: it drops deleted classes that ShouldDelete selects, and
            // changed classes that are not many-to-many ("M-M" as the old cardinality) and not
            // attributed. ProcessRelationshipAdds(true) recreates the changed ones at the end.
            foreach (var relClass in _db.Relationships)
            {
                logger.SetValue(i);
                i++;
                if (relClass.IsDeletedAnyWay == true)
                {


                    if (relClass.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                    {
                        DeleteRelationshipClass(relClass.Name);
                    }
                }
                else if (relClass.IsNew == false)
                {
                    if (relClass.HasChanges())
                    {
                        // OldValue is the cardinality before the change, so a class that was
                        // many-to-many is never dropped here even if its cardinality changed.
                        if (relClass.Cardinality.OldValue != "M-M" && relClass.Attributed.Value == false)
                        {
                            DeleteRelationshipClass(relClass.Name);
                        }
                    }
                }
            }

            //iterate through new Feature Datasets to be added.
            logger.SetValue(0);
            // New feature datasets are created before tables so tables can be placed in them.
            // Deletions only produce an instruction for the user.
            foreach (var fds in _db.FeatureDatasets)
            {
                if (fds.IsNew)
                {
                    CreateFeatureDataset(fds);
                }
                else if (fds.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                {
                    logger.AddInstruction<string>(string.Format(Resources.INST_PLEASEDELETEFDS, fds.Name), fds);
                }
            }

            //iterate through new tables to be added.
            logger.SetMaximum(_db.Tables.Count);
            i = 0;
            // In this loop the counter is incremented before SetValue, so progress runs from 1 to
            // Count.
            foreach (var table in _db.Tables)
            {
                i++;
                logger.SetValue(i);

                // The ignore list is uppercased again for each table, so matching ignores case.
                if (ignoreds.Select(w => w.ToUpper()).Contains(table.Name.ToUpper()))
                    continue;
                if (table.IsDeletedAnyWay == true)
                {
                    if (table.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                    {
                        // A deletion instruction is logged only when no project owner is set or
                        // the table's owner matches it, ignoring case.
                        if (string.IsNullOrEmpty(this._project.Owner) || table.Owner.ToUpper() == this._project.Owner.ToUpper())
                            logger.AddInstruction<string>(string.Format(Resources.INST_PLEASEDELETETABLE, table.Name), table);
                    }
                }
                else
                {
                    // Tables owned by another user are left untouched; an empty project owner means
                    // every table qualifies.
                    if (!string.IsNullOrEmpty(table.Owner) && !string.IsNullOrEmpty(this._project.Owner) && this._project.Owner.ToUpper() != table.Owner.ToUpper())
                        continue;

                    // A non-geodatabase table is skipped with a message. One whose IsGeodatabase
                    // flag changed to true is logged as an error and skipped, because registering
                    // it is not done here.
                    if (table.IsGeodatabase.Value == false)
                    {
                        logger.AddMessage(string.Format(Resources.MSG_U_SKIPPINGTABLENOTGDB, table.Name));
                        continue;
                    }
                    else if (table.IsGeodatabase.Changed == true)
                    {
                        logger.AddError(string.Format(Resources.ERR_U_TABLE_NOTREG, table.Name));
                        continue;

                    }


                    // A creation failure is logged and the table is skipped. A table that is both
                    // new and deleted is skipped silently.
                    if (table.IsNew == true)
                    {
                        if (table.IsDeletedAnyWay == false)
                        {

                            try
                            {
                                CreateTable(table);
                            }
                            catch (Exception ex)
                            {
                                logger.AddError(string.Format(Resources.ERR_U_TABLE_ADD, table.Name, Utils.GetExceptionMessage(ex, null)), ex);
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }


                    }

                    //feature classes...MAYBE tables being added to new/existing feature datasets
                    if (table.FeatureDataset.Changed == true)
                    {
                        // A failed move returns from ProcessChanges itself, so the remaining
                        // tables, the put-off domain deletions, annotations and relationship
                        // creation do not run.
                        if (!ChangeFeatureDataset(table.Name, table.FeatureDataset.OldValue, table.FeatureDataset.Value)) return;
                    }


                    // A table type change is only reported, never applied.
                    if (table.Type.Changed == true)
                    {
                        logger.AddMessage(string.Format(Resources.MSG_U_CHANGETABLETYPE, table.Name, table.Type));
                    }

                    if (table.Alias.Changed == true)
                    {
                        ChangeTableAlias(table.Name, table.Alias.Value);
                    }


                    // The check is repeated through IsGDBTable, which asks the subclass, after
                    // creation, the dataset move and the alias change.
                    if (table.IsGeodatabase.Value == false || IsGDBTable(table) == false)
                    {
                        logger.AddMessage(string.Format(Resources.MSG_U_SKIPPINGTABLENOTGDB, table.Name));
                        continue;
                    }

                    // This flag is shared by every schema step of this table and released once at
                    // the end. New tables skip the field-by-field update.
                    bool lockedAlready = false;
                    if (!table.IsNew)
                        UpdateFields(table, ref lockedAlready);


                    // A GlobalID field is added when it was newly set on a table that had none, or
                    // when a new table is marked HadGlobalID but none of its fields has the Global
                    // ID type. Removing one is left to the user as an instruction.
                    if ((table.GlobalIDField.Changed && !table.HadGlobalID) || (table.IsNew == true && table.HadGlobalID == true && !table.Fields.Any(w => IsGlobalID(w.Type.Value))))
                    {
                        GetSchemaLock(table.Name, ref lockedAlready);
                        AddGlobalIDField(table.Name, table.GlobalIDField.Value);
                    }
                    else
                        if (table.GlobalIDField.Changed && table.HadGlobalID == true)
                        logger.AddInstruction(string.Format(Resources.INST_GLOBALID_PLEASEDELETE, table.Name));

                    // The subtype field is set when it changed or the table is new, and only when
                    // it is non-empty. A failure is logged and processing of this table continues.
                    if ((table.SubtypeField.Changed || table.IsNew) && !string.IsNullOrEmpty(table.SubtypeField.Value))
                    {
                        try
                        {
                            GetSchemaLock(table.Name, ref lockedAlready);

                            logger.AddMessage(string.Format(Resources.MSG_U_SUBTYPEFIELD_SET, table.SubtypeField, table.Name));
                            SetSubtypeFieldName(table.Name, table.SubtypeField.Value);
                        }
                        catch (Exception ex)
                        {
                            logger.AddError(string.Format(Resources.ERR_U_SUBTYPEFIELD_SET, table.SubtypeField, table.Name, ex.Message), ex);

                        }

                    }

                    // Each subtype is added, deleted or gets its description changed; the lock is
                    // taken before each change.
                    foreach (var fst in table.Subtypes)
                    {
                        if (fst.IsNew)
                        {
                            GetSchemaLock(table.Name, ref lockedAlready);
                            AddSubtype(table.Name, fst.SubtypeCode, fst.Description.Value);
                        }
                        else if (fst.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                        {
                            GetSchemaLock(table.Name, ref lockedAlready);
                            DeleteSubtype(table.Name, fst.SubtypeCode);
                        }
                        else if (fst.Description.Changed == true)
                        {
                            GetSchemaLock(table.Name, ref lockedAlready);
                            ChangeSubtypeDescription(table.Name, fst.SubtypeCode, fst.Description.Value);
                        }

                    }


                    // The subtype field itself gets the table's default subtype. Every other
                    // non-required, non-deleted field gets per-subtype domains and default values.
                    foreach (var fld in table.Fields)
                    {
                        if (fld.Name.ToUpper() == table.SubtypeField.Value.ToUpper())
                        {
                            // The default is parsed with Convert.ToInt32, so "3" sets subtype 3,
                            // while a non-numeric value throws and nothing here catches it.
                            if ((table.IsNew || fld.IsNew || table.SubtypeField.Changed || fld.DefaultSubtype.DefaultValue.Changed) && !string.IsNullOrEmpty(fld.DefaultSubtype.DefaultValue.Value))
                            {
                                SetDefaultSubtype(table, Convert.ToInt32(fld.DefaultSubtype.DefaultValue.Value));
                            }
                        }
                        else
                        {
                            //because default sutype field cannot be the subtype field
                            if (!fld.IsRequired && !fld.IsDeletedAnyWay)
                            {
                                //domain sep for each subtypes
                                var domainToSubtypes = new Dictionary<int, string>();
                                // Both maps are keyed by subtype code. One collects the domain
                                // names and the other the default values, so they can be grouped
                                // into shared calls below.
                                var demainDefaultToSubtypes = new Dictionary<int, string>();

                                // Code -1 is the field-wide entry that UpdateFields applies. An
                                // existing table leaves it out, and a new table includes every
                                // entry.
                                var subTypesToConsider = fld.SubtypeProperties.Where(w => w.SubtypeCode != -1);

                                //if the table is new, there are no changes, we need everything.
                                if (table.IsNew)
                                    subTypesToConsider = fld.SubtypeProperties.Where(w => true);

                                foreach (var sp in subTypesToConsider)
                                {
                                    var ts = table.Subtypes.FirstOrDefault(w => w.SubtypeCode == sp.SubtypeCode);
                                    if (ts.IsDeletedAnyWay) continue;
                                    // A domain is queued when the field, table or subtype is new
                                    // or the field was recreated and a domain is set, or when the
                                    // domain changed, which includes being cleared. The default
                                    // value is queued under the same condition.
                                    if (((fld.Recreated || fld.IsNew || table.IsNew || sp.IsNew) && string.IsNullOrEmpty(sp.Domain.Value) == false) || sp.Domain.Changed == true)
                                    {
                                        var addTo = !string.IsNullOrEmpty(sp.Domain.Value) || sp.Domain.Changed;
                                        var addDefaultTo = !string.IsNullOrEmpty(sp.DefaultValue.Value) || sp.DefaultValue.Changed;

                                        if (addTo) domainToSubtypes.Add(sp.SubtypeCode, sp.Domain.Value);
                                        if (addDefaultTo) demainDefaultToSubtypes.Add(sp.SubtypeCode, sp.DefaultValue.Value);
                                    }

                                    // Defaults are also queued on their own when only the default
                                    // changed. The ContainsKey check prevents a duplicate key when
                                    // the block above already added the same code.
                                    if (((fld.Recreated || fld.IsNew || table.IsNew || sp.IsNew) && string.IsNullOrEmpty(sp.DefaultValue.Value) == false) || sp.DefaultValue.Changed == true)
                                    {
                                        // The value is skipped only when it is empty and
                                        // unchanged, so a default cleared to empty is still sent.
                                        if (!(string.IsNullOrEmpty(sp.DefaultValue.Value) && sp.DefaultValue.Changed == false) && !demainDefaultToSubtypes.ContainsKey(sp.SubtypeCode))
                                            demainDefaultToSubtypes.Add(sp.SubtypeCode, sp.DefaultValue.Value);
                                    }
                                }

                                // Subtypes are grouped by domain name so each distinct domain
                                // takes one call. For example, {1:"A", 2:"A", 3:"B"} leads to
                                // calls for [1,2] with "A" and [3] with "B", with domainChange
                                // true and defaultChange false.
                                var domainGroups = (from w in domainToSubtypes
                                                            group w by w.Value
                                                           into gByDomain select gByDomain);
                                if (domainGroups.Count() > 0)
                                {
                                    foreach (var f in domainGroups)
                                    {
                                        ChangeSubtypeDomainDefault(table.Name, fld.Name, f.Select(w => w.Key), f.Key, null, true, false);
                                    }
                                }

                                // Defaults are grouped the same way, one ChangeSubtypeDefaultValue
                                // call per distinct value.
                                var defaultValGroups = (from w in demainDefaultToSubtypes
                                                        group w by w.Value
                                                       into gByDefault
                                                        select gByDefault);

                                if (defaultValGroups.Count() > 0)
                                {
                                    foreach (var f in defaultValGroups)
                                    {
                                        ChangeSubtypeDefaultValue(table.Name, fld.Name, f.Select(w => w.Key), f.Key);
                                    }
                                }
                            }
                        }


                    }

                    // There is a single release per table. Tables that left the loop earlier with
                    // continue never took the lock in this method.
                    ReleaseSchemaLock(table.Name, ref lockedAlready);
                }
            }

            //cleanup deleted domains
            foreach (var domainname in domainsToRemove)
            {
                // Put-off deletions run after the table pass so fields have already dropped or
                // changed their domain references. The result of DeleteDomain is not checked.
                DeleteDomain(domainname);
            }

            logger.SetValue(0);
            // Annotations run after tables. Relationships are created last with AlreadyDeleted
            // true, because the first relationship pass already dropped the changed classes.
            ProcessAnnotation(ignoreds);

            ProcessRelationshipAdds(true);
        }

        /// <summary>
        /// Codes are copied to a list before any is deleted, because deleting while reading by
        /// index would shift later positions. The emptied domain is then written back through
        /// AlterDomain. Range domains are left unchanged.
        /// </summary>
        private void ClearDomain(IWorkspace ws, IDomain domain)
        {
            if (domain is ICodedValueDomain)
            {
                ICodedValueDomain currDomain = (ICodedValueDomain)domain;
                var delVals = new List<Object>();
                for (int i = 0; i < currDomain.CodeCount; i++)
                {
                    delVals.Add(currDomain.get_Value(i));
                }

                foreach (var d in delVals)
                {
                    currDomain.DeleteCode(d);
                }
                IWorkspaceDomains2 doms = (IWorkspaceDomains2)ws;
                doms.AlterDomain(domain);

            }
        }

        /// <summary>
        /// Drops every relationship class that exists in the source, limited to the given owner
        /// when one is given. Many-to-many or attributed classes get an instruction instead of
        /// being dropped.
        /// </summary>
        public void DropRelationships(string owner, IEnumerable<string> ignoreds)
        {
            //iterate through new or changed relationships
            logger.SetMaximum(_db.Relationships.Count);
            int i = 0;
            foreach (var relClass in _db.Relationships)
            {
                logger.SetValue(i);
                i++;
                if (relClass.ExistsInSource)
                {

                    if (string.IsNullOrEmpty(owner) || relClass.Owner.ToUpper() == owner.ToUpper())
                    {
                        if (relClass.Cardinality.OldValue != "M-M" && relClass.Attributed.Value == false)
                            DeleteRelationshipClass(relClass.Name);
                        else
                        {
                            logger.AddInstruction(string.Format(Resources.INST_RELNOTDROPPEDM2M, relClass.Name));
                        }
                    }
                }
            }
        }

        public int ChangeCount
        {
            get
            {
                return _changeCount;
            }
        }

        /// <summary>
        /// New classes are created unless they are also deleted. Changed existing classes still
        /// present in the target are dropped (unless AlreadyDeleted says the first pass did that)
        /// and recreated, but only if not many-to-many and not attributed; the others get an
        /// instruction.
        /// </summary>
        public void ProcessRelationshipAdds(bool AlreadyDeleted = false)
        {

            //iterate through new or changed relationships
            logger.SetMaximum(_db.Relationships.Count);
            var i = 0;
            foreach (var relClass in _db.Relationships)
            {
                logger.SetValue(i);
                i++;

                if (relClass.IsNew == true)
                {
                    // A new class that is also marked deleted is not created.
                    if (!relClass.IsDeletedAnyWay)
                        CreateRelationshipClass(relClass);
                }
                else
                {
                    if (relClass.HasChanges() && !relClass.IsMissingFromTarget)
                    {
                        if (relClass.Cardinality.OldValue != "M-M" && relClass.Attributed.Value == false)
                        {
                            if (!AlreadyDeleted)
                                DeleteRelationshipClass(relClass.Name);

                            if (!relClass.IsDeletedAnyWay)
                                CreateRelationshipClass(relClass);
                        }
                        else
                            logger.AddInstruction(string.Format(Resources.INST_RELNOTUPDATEDM2M, relClass.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Maps the model's display type names to esri field types, ignoring case, so "long
        /// integer" gives esriFieldTypeInteger. Any unknown name throws.
        /// </summary>
        protected esriFieldType GetFieldType(string fieldType)
        {

            switch (fieldType.ToUpper())
            {
                case "BLOB":
                    return esriFieldType.esriFieldTypeBlob;
                case "DATE":
                    return esriFieldType.esriFieldTypeDate;
                case "DOUBLE":
                    return esriFieldType.esriFieldTypeDouble;
                case "GEOMETRY":
                    return esriFieldType.esriFieldTypeGeometry;
                case "GLOBAL ID":
                    return esriFieldType.esriFieldTypeGlobalID;
                case "GUID":
                    return esriFieldType.esriFieldTypeGUID;
                case "LONG INTEGER":
                    return esriFieldType.esriFieldTypeInteger;
                case "OBJECT ID":
                    return esriFieldType.esriFieldTypeOID;
                case "RASTER":
                    return esriFieldType.esriFieldTypeRaster;
                case "FLOAT":
                    return esriFieldType.esriFieldTypeSingle;
                case "SHORT INTEGER":
                    return esriFieldType.esriFieldTypeSmallInteger;
                case "TEXT":
                    return esriFieldType.esriFieldTypeString;
                case "XML":
                    return esriFieldType.esriFieldTypeXML;
            }

            throw new Exception("Unknown Field Type");
        }


        /// <summary>
        /// Treats shape length and area fields (dotted or underscored names), SHAPE, and any OID,
        /// geometry or GlobalID field as system fields. The type lookup throws for unknown type
        /// names.
        /// </summary>
        protected bool RequiredField(FieldRep field)
        {
            switch (field.Name.ToUpper())
            {
                case "SHAPE.LENGTH":
                case "SHAPE.LEN":
                case "SHAPE.AREA":
                case "SHAPE_LENGTH":
                case "SHAPE_LEN":
                case "SHAPE_AREA":
                case "SHAPE":
                    return true;
                default:
                    var t = GetFieldType(field.Type.Value);
                    if (t == esriFieldType.esriFieldTypeOID || t == esriFieldType.esriFieldTypeGeometry || t == esriFieldType.esriFieldTypeGlobalID)
                        return true;
                    return false;
            }

        }

        /// <summary>
        /// Matching is case-sensitive and only "Feet" and "Meters" are recognized; anything else
        /// throws.
        /// </summary>
        public static ESRI.ArcGIS.esriSystem.esriUnits GetUnits(string units)
        {
            switch (units)
            {
                case "Feet":
                    return ESRI.ArcGIS.esriSystem.esriUnits.esriFeet;

                case "Meters":
                    return ESRI.ArcGIS.esriSystem.esriUnits.esriMeters;

            }

            throw new Exception("Unknown Unit type");

        }


        /// <summary>
        /// Counts rows where the named column is not null; the name goes into the where clause as
        /// given.
        /// </summary>
        bool HasNonNullData(ITable table, string fromName)
        {

            IQueryFilter q = new QueryFilterClass();
            q.WhereClause = fromName + " IS NOT NULL";

            return table.RowCount(q) > 0;
        }

        /// <summary>
        /// Applies changes to annotation feature classes with the same ignore, delete and owner
        /// rules as tables. Only existing classes get field, GlobalID, alias, creation-property and
        /// annotation-class updates.
        /// </summary>
        public void ProcessAnnotation(IEnumerable<string> ignoreds)
        {
            IFeatureWorkspace fws = (IFeatureWorkspace)this._workspace;

            //iterate new or existing featureclasses
            foreach (var anno in _db.Annotations)
            {
                if (ignoreds.Select(w => w.ToUpper()).Contains(anno.Name.ToUpper()))
                    continue;

                // A deleted annotation only produces an instruction, and the item is always
                // skipped afterward.
                if (anno.IsDeletedAnyWay == true)
                {
                    if (anno.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                        logger.AddInstruction<string>(string.Format(Resources.INST_TABLE_PLEASEDELETE, anno.Name), anno);
                    continue;
                }
                else
                {
                    if (!string.IsNullOrEmpty(anno.Owner) && !string.IsNullOrEmpty(this._project.Owner) && this._project.Owner.ToUpper() != anno.Owner.ToUpper())
                        continue;

                    Console.WriteLine();

                    // A new annotation class is created with its own lock flag, and nothing else
                    // is applied to it in this pass.
                    if (anno.IsNew)
                    {
                        if (!anno.IsDeletedAnyWay)
                        {
                            bool locked = false;
                            CreateAnnotationFC(anno, ref locked);
                        }
                        else
                        { continue; }
                    }
                    else
                    {
                        //feature dataset
                        if (anno.FeatureDataset.Changed == true)
                        {
                            // A failed move returns from this method, skipping the remaining
                            // annotations, although ProcessChanges still goes on to relationship
                            // creation.
                            if (!ChangeFeatureDataset(anno.Name, anno.FeatureDataset.OldValue, anno.FeatureDataset.Value)) return;
                        }

                        var alreadyLocked = false;

                        // The field updates share the lock flag with the GlobalID step that
                        // follows, and the lock is released once at the end.
                        UpdateFields(anno, ref alreadyLocked);

                        // Unlike tables, HadGlobalID is not checked here: a change to a non-empty
                        // name adds the field, and a change to empty gives an instruction.
                        if (anno.GlobalIDField.Changed == true)
                        {
                            if (!string.IsNullOrEmpty(anno.GlobalIDField.Value))
                            {

                                GetSchemaLock(anno.Name, ref alreadyLocked);
                                AddGlobalIDField(anno.Name, anno.GlobalIDField.Value);
                            }
                            else
                                logger.AddInstruction(string.Format(Resources.INST_GLOBALID_PLEASEDELETE, anno.Name));
                        }

                        if (anno.Alias.Changed == true)
                        {
                            ChangeTableAlias(anno.Name, anno.Alias.Value);
                        }

                        // All three creation settings are sent together whenever any one of them
                        // changed.
                        if (anno.CreateWhenFeaturesAdded.Changed == true || anno.RequireSymbolToBeSelected.Changed == true || anno.UpdateWhenShapeModified.Changed == true)
                        {
                            ChangeCreationProperties(anno.Name, anno.CreateWhenFeaturesAdded.Value, anno.RequireSymbolToBeSelected.Value, anno.UpdateWhenShapeModified.Value);
                        }

                        //iterate new or existing annotation classes
                        foreach (var annoClass in anno.Classes)
                        {

                            // New annotation classes are created. Deleted ones are reported as
                            // errors rather than removed.
                            if (annoClass.IsNew == true)
                            {
                                CreateAnnotationClass(anno, annoClass);
                                continue;
                            }

                            else if (annoClass.IsDeletedAnyWay == true)
                            {
                                if (annoClass.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                                    logger.AddError(string.Format(Resources.ERR_SSGN_FCNOTEXIST, annoClass.AnnoClassID, anno.Name));
                                continue;
                            }

                            // Font, halo and expression updates are independent, so one class can
                            // receive all three calls.
                            if (annoClass.FontName.Changed == true || annoClass.FontSize.Changed == true || annoClass.FontColor.Changed == true)
                            {
                                UpdateFont(anno, annoClass);
                            }

                            if (annoClass.HaloSize.Changed == true)
                            {
                                UpdateHalo(anno, annoClass);
                            }

                            if (annoClass.WhereClause.Changed == true || annoClass.Expression.Changed == true || annoClass.Parser.Changed == true)
                            {
                                UpdateExpressionProps(anno, annoClass);

                            }


                        }

                        ReleaseSchemaLock(anno.Name, ref alreadyLocked);

                    }



                }
            }
        }

        protected bool IsGlobalID(string fieldType)
        {
            return fieldType.ToUpper() == "GLOBAL ID";
        }

        /// <summary>
        /// Compares each field against the model and applies additions, deletions, recreation and
        /// alias, domain and default changes. Fields flagged IsRequired only get alias changes.
        /// Setting Recreated forces the alias, domain and default to be applied again, and
        /// ProcessChanges reads the same flag for subtype settings.
        /// </summary>
        protected void UpdateFields(BaseTableRep table, ref bool locked)
        {
            foreach (var fld in table.Fields)
            {
                if (!fld.IsRequired)
                {
                    if (fld.IsNew || table.IsNew)
                    {
                        if (!fld.IsDeletedAnyWay)
                        {
                            // System fields are not added through AddField: Global ID fields use
                            // AddGlobalIDField, and other system fields such as SHAPE or OID are
                            // not added.
                            if (!RequiredField(fld))
                            {
                                GetSchemaLock(table.Name, ref locked);
                                AddField(table.Name, fld);


                            }
                            else
                                if (IsGlobalID(fld.Type.Value))
                            {
                                GetSchemaLock(table.Name, ref locked);
                                AddGlobalIDField(table.Name, fld.Name);

                            }

                        }
                        else { continue; }
                    }
                    else if (fld.ShouldDelete(_considerMarkedDeletes, _considerMissing))
                    {
                        GetSchemaLock(table.Name, ref locked);
                        DeleteField(table.Name, fld.Name);
                        continue;
                    }

                    // Existing deleted fields that ShouldDelete did not select are left untouched.
                    if (fld.IsDeletedAnyWay)
                        continue;

                    // A length, type or precision change cannot be altered in place, so the field
                    // is recreated and marked so that later steps treat it as fresh.
                    if (fld.Length.Changed || fld.Type.Changed || fld.PrecisionScale.Changed)
                    {
                        GetSchemaLock(table.Name, ref locked);
                        RecreateField(table.Name, fld.Name, fld);

                        fld.Recreated = true;
                    }

                    if (fld.Recreated || fld.Alias.Changed)
                    {
                        GetSchemaLock(table.Name, ref locked);
                        ChangeFieldAlias(table.Name, fld.Name, fld.Alias.Value);
                    }

                    // The -1 entry holds the field-wide domain and default, as opposed to
                    // per-subtype ones.
                    var sp = fld.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1);
                    // The domain is applied when the field was recreated, when a new field or
                    // table has a domain, or when the domain changed, which includes being
                    // cleared.
                    if (fld.Recreated || ((fld.IsNew || table.IsNew) && string.IsNullOrEmpty(sp.Domain.Value) == false) || sp.Domain.Changed == true)
                    {
                        GetSchemaLock(table.Name, ref locked);
                        ChangeDomain(table.Name, fld.Name, sp.Domain.Value);
                    }

                    if (fld.Recreated || ((fld.IsNew || table.IsNew) && string.IsNullOrEmpty(sp.DefaultValue.Value) == false) || sp.DefaultValue.Changed == true)
                    {
                        GetSchemaLock(table.Name, ref locked);
                        ChangeDefaultValue(table.Name, fld.Name, fld.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == -1).DefaultValue.Value);
                    }


                }
                else
                {
                    if (fld.Alias.Changed)
                    {
                        GetSchemaLock(table.Name, ref locked);
                        ChangeFieldAlias(table.Name, fld.Name, fld.Alias.Value);
                    }

                }
            }
        }





        /// <summary>
        /// Returns false only when the trimmed expression starts with a FindLabel function
        /// definition in either supported syntax, ignoring case. Any other text, including an empty
        /// string, counts as simple.
        /// </summary>
        public static bool AnnoExpressionSimple(string expression)
        {

            if (expression.Trim().StartsWith("Function FindLabel", StringComparison.CurrentCultureIgnoreCase)) return false;
            if (expression.Trim().StartsWith("def FindLabel", StringComparison.CurrentCultureIgnoreCase)) return false;

            return true;
        }

        #region "Abstracted Methods"
        /// <summary>
        /// Callers call GetSchemaLock with the same ref flag before every step, often many times
        /// per table, and ReleaseSchemaLock once at the end, so implementations can use the flag to
        /// tell whether the lock is already held.
        /// </summary>
        protected abstract void ReleaseSchemaLock(string tableName, ref bool alreadyLocked);

        protected abstract void GetSchemaLock(string tableName, ref bool alreadyLocked);

        protected abstract void EnableEditorTracking(string tableName, GDMSettings settings);

        protected abstract void SetDefaultSubtype(TableRep tableRep, int subtype);

        /// <summary>
        /// Consulted after a table is created or moved; false makes ProcessChanges skip the rest of
        /// that table.
        /// </summary>
        protected abstract bool IsGDBTable(TableRep table);

        protected abstract void SetSubtypeFieldName(string tableName, string fieldName);

        protected abstract void SortDomain(string domainName, string sortType);

        /// <summary>
        /// Returning false makes the caller return at once, ending the remaining table or
        /// annotation processing.
        /// </summary>
        protected abstract bool ChangeFeatureDataset(string tableName, string oldFDS, string newFDS);

        protected abstract void RemoveDomainReferences(string domainName);

        protected abstract void ChangeFieldAlias(string tableName, string fieldName, string newAlias);

        protected abstract void ChangeDefaultValue(string tableName, string fieldName, string defaultValue);

        /// <summary>
        /// ProcessChanges calls this only for domain changes: a null default, domainChange true and
        /// defaultChange false.
        /// </summary>
        protected abstract void ChangeSubtypeDomainDefault(string tableName, string fieldName, IEnumerable<int> subtypes, string domainName, string defaultVal, bool domainChange, bool defaultChange);

        protected abstract void ChangeDomainDescription(string domainName, string description);

        protected abstract void ChangeDomain(string tableName, string fieldName, string domainName);

        protected abstract void ChangeSubtypeDefaultValue(string tableName, string fieldName, IEnumerable<int> subtypes, string defaultValue);

        protected abstract void DeleteRelationshipClass(string name);

        protected abstract void CreateFeatureDataset(FeatureDatasetRep fds);

        protected abstract void CreateTable(TableRep tableRep);

        protected abstract void CreateRelationshipClass(RelationshipClassRep relClassRep);

        protected abstract void RecreateField(string tableName, string fieldName, FieldRep newProps);

        protected abstract void AddCodedValueDomain(DomainRep domain);

        protected abstract void ChangeRangeDomain(string domainName, double minValue, double maxValue, string domainDesc);

        protected abstract void AddRangeDomain(string domainName, string domainType, double minValue, double maxValue, string domainDesc);

        /// <summary>
        /// ProcessChanges recreates a domain only when this returns true.
        /// </summary>
        protected abstract bool DeleteDomain(string domainName);

        protected abstract void AddDomainValue(string domainName, DomainValueRep domainValue);

        protected abstract void DeleteDomainValue(string domainName, string code);

        protected abstract void AddSubtype(string tableName, int subtypeCode, string description);

        protected abstract void ChangeSubtypeDescription(string tableName, int subtypeCode, string description);

        protected abstract void DeleteSubtype(string tableName, int subtypeCode);

        protected abstract void ChangeTableAlias(string tableName, string alias);

        protected abstract void AddGlobalIDField(string tableName, string globalidFieldName);

        protected abstract void AddField(string tableName, FieldRep props);

        protected abstract void DeleteField(string tableName, string fieldName);

        protected abstract void CreateEditorTrackingField(string tableName, EditorTrackingField props);

        protected abstract void UpdateHalo(AnnoRep annoRep, AnnoClassRep annoClassRep);
        protected abstract void UpdateFont(AnnoRep annoRep, AnnoClassRep annoClassRep);


        protected abstract void UpdateExpressionProps(AnnoRep annoRep, AnnoClassRep annoClassRep);
        protected abstract void ChangeCreationProperties(string tableName, bool createFeatures, bool requireSymbol, bool updateShape);

        protected abstract void CreateAnnotationClass(AnnoRep annoRep, AnnoClassRep annoClassRep);

        protected abstract void CreateAnnotationFC(AnnoRep annoRep, ref bool locked);

        #endregion
    }
}
