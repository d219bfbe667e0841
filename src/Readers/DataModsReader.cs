/*
 * Loads a spreadsheet model workbook into an existing DBRep by matching each sheet's rows with the
 * representations already held in db. Process opens the workbook through NPOIHelper and calls the
 * sheet readers in a fixed order: SRs and feature datasets, then tables with annotations, fields
 * and subtypes, then relationships, the GN rule sheets, the optional sheets gated by
 * readArcFMProperties, and finally indexes. The order matters because later readers look up
 * objects the earlier ones created. Most readers share one pattern: find an item by
 * case-insensitive name or create it, pass the row to Utils.ReadAbstractFields, update properties
 * with an isValid flag, then set IsMissingFromTarget on items that db holds but the sheet no
 * longer lists.
 */
using NPOI.SS.Format;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.SSSchema;
using SelviTix.Modeler.Core.Framework;
using SelviTix.Modeler.Core.Properties;
using SelviTix.Modeler.Core.Mappings;
using SelviTix.Modeler.Core.Utilities;
using System.IO;

namespace SelviTix.Modeler.Core.Readers
{
	/// <summary>
	/// Holds only static methods and no fields; all state travels in the DBRep, ILogger and
	/// IWorkbook passed in. A reader can therefore be called on its own, provided the objects it
	/// looks up were loaded first.
	/// </summary>
	public class DataModsReader
	{
		/// <summary>
		/// Runs the full import. ReadTableSchema checks feature dataset names against
		/// db.FeatureDatasets, which ReadFDS fills. ReadGNProperties and ReadArcFMProperties walk
		/// the tables, subtypes and field subtypes that ReadTableSchema creates, and ReadIndexes
		/// matches against AllTablesAndAnnos. readArcFMProperties gates the extra sheets and is
		/// also forwarded to ReadTableSchema, where it controls the display-field and field-subtype
		/// columns.
		/// </summary>
		public static void Process(ILogger logger, ref DBRep db, string excelPath, bool readArcFMProperties)
		{
			IWorkbook workbook = NPOIHelper.GetWorkbook(excelPath);
			// The path is stored before any sheet is read, so it is set even if a later reader
			// throws partway through.
			db.ModelFileName = excelPath;

			// read sr's
			ReadSRs(db, logger, workbook);

			// datasets
			ReadFDS(db, logger, workbook);

			// tables
			ReadTableSchema(db, logger, workbook, readArcFMProperties);

			// relationships
			ReadRelationships(db, logger, workbook);

			// GN stuff, this update the GN objects properties but do not use the same logic as base database because we handle all the logic at the end
			// of this file
			ReadGNProperties(db, logger, workbook);

			// ArcFM Properites (models names, events)
			if (readArcFMProperties)
				ReadArcFMProperties(db, logger, workbook);

			// Table indexes
			ReadIndexes(db, logger, workbook);
		}

		/// <summary>
		/// Matches the index sheet against the indexes of tables and annotations. Indexes are
		/// matched by field list rather than by name. Renaming an index in the sheet therefore
		/// updates the existing IndexRep, while changing its field list creates a new IndexRep and
		/// leaves the old one to be flagged as missing. When the sheet is absent nothing happens,
		/// not even the missing-index pass.
		/// </summary>
		public static void ReadIndexes(DBRep db, ILogger logger, IWorkbook workbook)
		{
			// indexes by table
			ISheet sheet = workbook.GetSheet(new SSIndexes().SheetName);
			if (sheet != null)
			{
				// Unknown table names are stored once each, upper-cased. A table named on many
				// rows therefore appears only once in the single warning logged after the loop.
				List<string> missingTables = new List<string>();
				for (int i = 1; i <= sheet.LastRowNum; i++)
				{
					// read
					string table = Utils.GetCellValue(sheet, i, "Table", false, false);
					string indexName = Utils.GetCellValue(sheet, i, "Index Name", false, false);
					string fieldNames = Utils.GetCellValue(sheet, i, "Field Names", false, false);
					bool? isUnique = Utils.GetCellBoolValue(sheet, i, "Is Unique");
					bool? isAscending = Utils.GetCellBoolValue(sheet, i, "Is Ascending");

					// Rows lacking a table, an index name or a field list are skipped without any
					// message.
					if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(indexName) || string.IsNullOrEmpty(fieldNames))
						continue;

					// Table names are compared by upper-casing both sides, so 'Poles' and 'POLES'
					// match the same table or annotation.
					BaseTableRep tableRep = db.AllTablesAndAnnos.FirstOrDefault(w => w.Name.ToUpper() == table.ToUpper());
					if (tableRep == null)
					{
						if (!missingTables.Contains(table.ToUpper()))
						{
							missingTables.Add(table.ToUpper());
						}
						continue;
					}

					// The match is on the whole field-list string, ignoring case. A row with
					// 'objectid,name' reuses an index whose Fields is 'OBJECTID,NAME', but
					// 'name,objectid' or extra spaces count as a different index.
					IndexRep indexRep = tableRep.Indexes.FirstOrDefault(w => w.Fields.ToUpper() == fieldNames.ToUpper());
					bool isNew = false;
					if (indexRep == null)
					{
						isNew = true;
						indexRep = new IndexRep(fieldNames);
						tableRep.Indexes.Add(indexRep);
					}

					// Read marks this index as seen in this pass. The step after the loop flags
					// every index still unread.
					indexRep.Read = true;

					Utils.ReadAbstractFields(sheet, i, indexRep, isNew);
					// isValid is taken after ReadAbstractFields has handled the row, so it uses
					// IsNew and IsMarkedForDeletion as they stand after that call. The same order
					// is used in each reader below.
					bool isValid = !indexRep.IsNew && !indexRep.IsMarkedForDeletion;

					// new values
					indexRep.Name = indexName;
					// The boolean columns are applied only when the cell yields a value, so a
					// blank cell keeps the current setting.
					if (isAscending.HasValue)
						indexRep.IsAscending.UpdateValue(isValid, isAscending.Value);
					if (isUnique.HasValue)
						indexRep.IsUnique.UpdateValue(isValid, isUnique.Value);
				}

				if (missingTables.Count > 0)
				{
					// One warning covers all unknown tables, joined with ', ', for example 'POLES,
					// WIRES'.
					logger.AddWarning(string.Format(Resources.ERR_SS_FIELDS_TABLE_NOTFOUND, string.Join(", ", missingTables.ToArray())));
				}

				// get features not coming or that should be deleted
				IEnumerable<IndexRep> missings = db.AllTablesAndAnnos.SelectMany(w => w.Indexes).Where(w => !w.Read);
				// This covers the indexes of every table and annotation. Indexes of tables that no
				// row named, and of rows whose table was unknown, are flagged as well.
				missings.ForEach(x => x.IsMissingFromTarget = true);
			}
		}

		/// <summary>
		/// Reads the tables sheet, then, only if the annotation sheet exists, the annotations,
		/// fields, table subtypes, field subtypes and annotation classes. tableFields and
		/// tableSubtypes, keyed by upper-case table name, record what each sheet listed and drive
		/// the passes that flag fields and subtypes the sheets dropped. Duplicates are handled
		/// differently by sheet: a repeated table only logs an error, while repeated annotations,
		/// fields or subtype codes throw and stop the import.
		/// </summary>
		public static void ReadTableSchema(DBRep db, ILogger logger, IWorkbook workbook, bool readArcFMProperties)
		{
			// These are db's own lists, so items added to them go straight into db.
			List<TableRep> tables = db.Tables;
			List<DomainRep> domains = db.Domains;
			List<AnnoRep> annotations = db.Annotations;

			// bs classes
			Dictionary<string, List<string>> tableFields = new Dictionary<string, List<string>>();
			// The tables loop gives each table an empty list, which the field and subtype loops
			// then fill. A table with no rows on those sheets keeps an empty list, so all of its
			// fields and its non -1 subtypes get flagged as missing.
			Dictionary<string, List<int>> tableSubtypes = new Dictionary<string, List<int>>();

			// if pro stops working here
			List<string> processedTables = new List<string>();

			// Tables first in order to know what tables are really there, keep in mind this procedure in all tables not only objectclasses
			//						,because maybe someone added an objectclass and created a unexisted table, the next block is for that reason
			ISheet sheet = workbook.GetSheet(new SSTables().SheetName);
			SSTables ssTables = new SSTables();
			// The tables sheet is used without a null check, so the workbook must contain it. Rows
			// start at 1, and cells are found by heading name.
			for (int i = 1; i <= sheet.LastRowNum; i++)
			{
				// read
				string featureDS = Utils.GetCellValue(sheet, i, "Feature Dataset", false, false);
				string featureClass = Utils.GetCellValue(sheet, i, "Name", false, false);

				// A blank name ends the row before any other cell is read.
				if (featureClass == "") continue;

				string fcAlias = Utils.GetCellValue(sheet, i, "Alias", false, false);
				string fcType = Utils.GetCellValue(sheet, i, "Type", false, false);
				string fcGeometryType = Utils.GetCellValue(sheet, i, "Geometry Type", false, false);
				string fcSR = Utils.GetCellValue(sheet, i, "Spatial Reference", true, false);
				// A blank geometry type, or 'none' in any case with surrounding spaces, is stored
				// as 'N/A'; for example ' None ' becomes 'N/A'.
				if (string.IsNullOrEmpty(fcGeometryType) || fcGeometryType.Trim().ToUpper() == "NONE") fcGeometryType = "N/A";
				bool? hasM = Utils.GetCellBoolValue(sheet, i, "Has M Values");
				bool? hasZ = Utils.GetCellBoolValue(sheet, i, "Has Z Values");
				bool? isVersioned = Utils.GetCellBoolValue(sheet, i, "Versioned");
				string versionedViewName = Utils.GetCellValue(sheet, i, "Versioned View Name", true, false);
				bool? isArchived = Utils.GetCellBoolValue(sheet, i, "Archived");
				bool? hasAttachments = Utils.GetCellBoolValue(sheet, i, "Attachments Enabled");
				bool? isArcFM = Utils.GetCellBoolValue(sheet, i, "ArcFM Object");
				bool? isEditorTracking = Utils.GetCellBoolValue(sheet, i, "Editor Tracking");
				bool? isGdbTable = Utils.GetCellBoolValue(sheet, i, "Geodatabase Table");
				string sheetSubtypeField = Utils.GetCellValue(sheet, i, "Subtype Field", false, false);
				// This stays null when the flag is off, and the only place it is written back is
				// guarded by the same flag.
				string fmDisplayField = null;
				if (readArcFMProperties)
					fmDisplayField = Utils.GetCellValue(sheet, i, "ArcFM Display Field", false, false);
				string geometricNetwork = Utils.GetCellValue(sheet, i, "Geometric Network", true, false);
				string networkRole = Utils.GetCellValue(sheet, i, "Network Role", true, false);
				string ancillaryRole = Utils.GetCellValue(sheet, i, "Ancillary Role", true, false);
				string globalIDField = Utils.GetCellValue(sheet, i, "Global ID Field", true, false);

				// set
				TableRep fc = tables.FirstOrDefault(w => w.Name.ToUpper() == featureClass.ToUpper());
				bool isnew = false;
				// A new table is added to db.Tables at once. A second row with the same name
				// therefore finds and reuses this object instead of creating another.
				if (fc == null)
				{
					fc = new TableRep(featureClass);
					isnew = true;
					tables.Add(fc);
				}

				Utils.ReadAbstractFields(sheet, i, fc, isnew);
				bool isValid = !fc.IsNew && !fc.IsMarkedForDeletion;

				// The exact text 'None' means no dataset and is stored as an empty string.
				if (featureDS == "None") featureDS = "";
				if (featureDS != "")
				{
					// The dataset name must match exactly one feature dataset, compared
					// case-sensitively, unlike the table lookup. A mismatch logs an error, but the
					// row is still applied. Rows marked for deletion skip this check.
					if (db.FeatureDatasets.Count(w => w.Name == featureDS) != 1 && !fc.IsMarkedForDeletion)
					{
						logger.AddError(string.Format(Resources.ERR_SS_FDS_NOTFOUND, featureDS), null);
					}
				}

				// The spatial reference changes only for a non-empty cell. The dataset, alias,
				// type, geometry type and subtype field are written even when blank.
				if (!string.IsNullOrEmpty(fcSR))
					fc.SpatialReference.UpdateValue(isValid, fcSR);
				fc.FeatureDataset.UpdateValue(isValid, featureDS);
				fc.Alias.UpdateValue(isValid, fcAlias);
				fc.Type.UpdateValue(isValid, fcType);
				if (isVersioned.HasValue)
					fc.IsVersioned.UpdateValue(isValid, isVersioned);

				if (!string.IsNullOrEmpty(versionedViewName))
				{
					fc.VersionedViewName.UpdateValue(isValid, versionedViewName);
				}
				if (hasAttachments.HasValue)
					fc.HasAttachments.UpdateValue(isValid, hasAttachments.Value);
				if (isArchived.HasValue)
					fc.IsArchived.UpdateValue(isValid, isArchived);
				if (isArcFM.HasValue)
					fc.IsArcFM.UpdateValue(isValid, isArcFM.Value);
				// When the flag is on, the display field is written even if the cell is empty or
				// null.
				if (readArcFMProperties)
					fc.FMDisplayField.UpdateValue(isValid, fmDisplayField);
				if (isGdbTable.HasValue)
					fc.IsGeodatabase.UpdateValue(isValid, isGdbTable.Value);
				if (isEditorTracking.HasValue)
					fc.EditorTracking.UpdateValue(isValid, isEditorTracking.Value);
				fc.GeometryType.UpdateValue(isValid, fcGeometryType);
				if (hasM.HasValue)
					fc.MValues.UpdateValue(isValid, hasM.Value);
				if (hasZ.HasValue)
					fc.ZValues.UpdateValue(isValid, hasZ.Value);
				fc.SubtypeField.UpdateValue(isValid, sheetSubtypeField);
				// These four columns are read with the third GetCellValue argument set to true. A
				// null result keeps the current value.
				if (globalIDField != null)
					fc.GlobalIDField.UpdateValue(isValid, globalIDField);
				if (geometricNetwork != null)
					fc.GeometricNetwork.UpdateValue(isValid, geometricNetwork);
				if (networkRole != null)
					fc.NetworkRole.UpdateValue(isValid, networkRole);
				if (ancillaryRole != null)
					fc.AncillaryRole.UpdateValue(isValid, ancillaryRole);

				// subtypes of the table, read later

				processedTables.Add(featureClass);
				// A repeated name, compared ignoring case, logs a duplicate error. By this point
				// its values have already overwritten the first row's values on the same TableRep,
				// and the lists created for the first row are kept.
				if (tableFields.ContainsKey(featureClass.ToUpper()))
				{
					logger.AddError(string.Format(Resources.ERR_SS_TABLE_DUPLICATED, featureClass, new SSTables().SheetName), null);
				}
				else
				{
					tableFields.Add(featureClass.ToUpper(), new List<string>());
					tableSubtypes.Add(featureClass.ToUpper(), new List<int>());
				}

			} // end for of tables

			// handle error in pro
			IEnumerable<string> deletions = tables.Select(w => w.Name.ToUpper()).Except(processedTables.Select(w => w.ToUpper()));
			// Tables held in db but named on no row are flagged as missing, unless already marked
			// for deletion. For example, model tables A, B and C with sheet rows 'A' and 'c' flag
			// only B.
			foreach (string deletedTable in deletions)
			{
				TableRep delTable = tables.First(w => w.Name.ToUpper() == deletedTable.ToUpper());
				if (!delTable.IsMarkedForDeletion)
					delTable.IsMissingFromTarget = true;
			}


			// ANNOTATION FC
			ISheet annosheet = workbook.GetSheet(new SSAnnos().SheetName);
			// All remaining work in this method, including the fields, subtypes, field subtypes
			// and annotation-class sheets, runs only when the annotation sheet exists.
			if (annosheet != null)
			{
				// Keyed by upper-case annotation name. It collects the class names read from the
				// class sheet and drives the class-removal pass at the end.
				Dictionary<string, List<string>> annoClasses = new Dictionary<string, List<string>>(); // keep control of classes at the end of this code

				// if pro stops working here
				List<string> processedAnnoTables = new List<string>();

				// first read annotation tables
				for (int i = 1; i <= annosheet.LastRowNum; i++)
				{
					// if pro stops working here
					IRow row = annosheet.GetRow(i);
					// Absent rows are skipped before any cell lookup.
					if (row == null) continue;

					// read
					string featureDS = Utils.GetCellValue(annosheet, i, "Feature Dataset", false, false);
					string name = Utils.GetCellValue(annosheet, i, "Name", false, false);
					string alias = Utils.GetCellValue(annosheet, i, "Alias", false, false);
					string fcName = Utils.GetCellValue(annosheet, i, "Feature Class", false, false);
					string symbolIds = Utils.GetCellValue(annosheet, i, "Symbol IDs", false, false);
					bool? requireToBeSelected = Utils.GetCellBoolValue(annosheet, i, "Require Symbol ID to be selected", false);
					bool? createWhenFeaturesAdded = Utils.GetCellBoolValue(annosheet, i, "Create when features added", false);
					bool? updateWhenShapeAdded = Utils.GetCellBoolValue(annosheet, i, "Update when shape is added", false);
					bool isNull;
					double? refScale = Utils.GetCellDoubleNullValue(row, "Reference Scale", out isNull);
					bool? isEditorTracking = Utils.GetCellBoolValue(annosheet, i, "Editor Tracking");
					bool? isVersioned = Utils.GetCellBoolValue(annosheet, i, "Versioned");
					string versionedViewName = Utils.GetCellValue(annosheet, i, "Versioned View Name", true, false);
					bool? isArchived = Utils.GetCellBoolValue(annosheet, i, "Archived");
					bool? hasAttachments = Utils.GetCellBoolValue(annosheet, i, "Attachments Enabled");
					bool? isArcFM = Utils.GetCellBoolValue(annosheet, i, "ArcFM Object");
					bool? hasGlobalID = Utils.GetCellBoolValue(annosheet, i, "Global ID", true);
					string globalIDField = Utils.GetCellValue(annosheet, i, "Global ID Field", true, false);
					string annoSR = Utils.GetCellValue(annosheet, i, "Spatial Reference", true, false);

					// The name is checked only after every cell has been read, and rows with a
					// blank name are skipped.
					if (string.IsNullOrEmpty(name))
						continue;

					// check
					if (!(featureDS == "" || featureDS == "None"))
					{
						// Unlike on the tables sheet, this check also runs for rows marked for
						// deletion.
						if (db.FeatureDatasets.Count(w => w.Name == featureDS) != 1)
						{
							logger.AddError(string.Format(Resources.ERR_SS_FDS_NOTFOUND, featureDS), null);
						}
					}

					// set
					AnnoRep fc = annotations.FirstOrDefault(w => w.Name.ToUpper() == name.ToUpper());
					bool isnew = false;
					if (fc == null)
					{
						fc = new AnnoRep(name);
						isnew = true;

						// Symbols are seeded only when the annotation is new; for existing
						// annotations the Symbol IDs column is ignored. The text is split on
						// commas, empty pieces are dropped, and each piece goes through
						// Convert.ToInt32. For example, '1,,3' gives [1, 3], while a non-numeric
						// piece throws.
						int[] symbols = symbolIds.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(n => Convert.ToInt32(n)).ToArray();
						fc.AddSymbols(symbols, false);
					}

					Utils.ReadAbstractFields(annosheet, i, fc, isnew);
					bool isValid = !fc.IsNew && !fc.IsMarkedForDeletion;

					// set props
					fc.FeatureDataset.UpdateValue(isValid, featureDS);
					fc.FeatureClass.UpdateValue(isValid, fcName);
					fc.Alias.UpdateValue(isValid, alias);
					if (!string.IsNullOrEmpty(annoSR))
						fc.SpatialReference.UpdateValue(isValid, annoSR);
					if (requireToBeSelected.HasValue)
						fc.RequireSymbolToBeSelected.UpdateValue(isValid, requireToBeSelected.Value);
					if (refScale.HasValue)
						fc.ReferenceScale.UpdateValue(isValid, refScale.Value);
					if (updateWhenShapeAdded.HasValue)
						fc.UpdateWhenShapeModified.UpdateValue(isValid, updateWhenShapeAdded.Value);
					if (createWhenFeaturesAdded.HasValue)
						fc.CreateWhenFeaturesAdded.UpdateValue(isValid, createWhenFeaturesAdded.Value);
					if (isVersioned.HasValue)
						fc.IsVersioned.UpdateValue(isValid, isVersioned);
					if (!string.IsNullOrEmpty(versionedViewName))
					{
						fc.VersionedViewName.UpdateValue(isValid, versionedViewName);
					}
					if (hasAttachments.HasValue)
						fc.HasAttachments.UpdateValue(isValid, hasAttachments.Value);
					if (isArchived.HasValue)
						fc.IsArchived.UpdateValue(isValid, isArchived);
					if (isArcFM.HasValue)
						fc.IsArcFM.UpdateValue(isValid, isArcFM.Value);

					// The Global ID flag column takes priority over the Global ID Field column. If
					// the flag is true and no field is set, 'GLOBALID' is written. If the flag is
					// false and a field is set, the field is cleared. Otherwise nothing changes.
					// The field-name column is used only when the flag cell yields no value.
					if (hasGlobalID.HasValue)
					{
						if (string.IsNullOrEmpty(fc.GlobalIDField.Value) && hasGlobalID.Value)
						{
							fc.GlobalIDField.UpdateValue(isValid, "GLOBALID");
						}
						else if (!string.IsNullOrEmpty(fc.GlobalIDField.Value) && !hasGlobalID.Value)
						{
							fc.GlobalIDField.UpdateValue(isValid, null);
						}
					}
					else if (globalIDField != null)
					{
						fc.GlobalIDField.UpdateValue(isValid, globalIDField);
					}

					if (isEditorTracking.HasValue)
						fc.EditorTracking.UpdateValue(isValid, isEditorTracking.Value);

					// Registering the annotation here lets the fields sheet attach fields to it
					// and lets the field-removal pass cover it. Annotations get no entry in
					// tableSubtypes.
					if (!tableFields.ContainsKey(name.ToUpper()))
					{
						tableFields.Add(name.ToUpper(), new List<string>());
					}

					// handle duplicated
					if (!processedAnnoTables.Contains(name, StringComparer.OrdinalIgnoreCase))
					{
						// A name already processed, compared ignoring case, reaches the else
						// branch, which throws and stops the whole import. That row's values have
						// already been applied to the AnnoRep by then.
						processedAnnoTables.Add(name);
						annoClasses.Add(name.ToUpper(), new List<string>());
					}
					else throw new Exception(name + " already is duplicated in the sheet " + new SSAnnos().SheetName);


					// A new annotation joins db only after the duplicate check passes. New tables,
					// by contrast, are added as soon as they are created.
					if (isnew) annotations.Add(fc);

				} // end annotations

				// now read deletions
				IEnumerable<string> deletions2 = annotations.Select(w => w.Name.ToUpper()).Except(processedAnnoTables.Select(w => w.ToUpper()));
				// Annotations held in db but absent from the sheet are flagged in the same way as
				// tables, unless marked for deletion.
				foreach (string deletedAnnoTable in deletions2)
				{
					AnnoRep delTable = annotations.First(w => w.Name.ToUpper() == deletedAnnoTable.ToUpper());
					if (!delTable.IsMarkedForDeletion)
						delTable.IsMissingFromTarget = true;
				}

				// fields
				ISheet fieldSheet = workbook.GetSheet(new SSFields().SheetName);
				// One sheet holds the fields of both tables and annotations, and it is read
				// without a null check.
				List<string> missingTables = new List<string>();
				for (int i = 1; i <= fieldSheet.LastRowNum; i++)
				{
					IRow row = fieldSheet.GetRow(i);
					if (row == null) continue;

					string tableName = Utils.GetCellValue(row, "Table", false);
					string fieldName = Utils.GetCellValue(row, "Field Name", false);
					string fieldAlias = Utils.GetCellValue(row, "Alias", false);
					string fieldType = Utils.GetCellValue(row, "Type", false);
					string fieldLength = Utils.GetCellValue(row, "Length", false);
					string fieldPrecisionScale = Utils.GetCellValue(row, "Precision/Scale", true);
					bool? allowNulls = Utils.GetCellBoolValue(row, "Allow Nulls", true);
					string defaultValue = Utils.GetCellValue(row, "Default Value", false);
					string domain = Utils.GetCellValue(row, "Domain", false);

					// fieldName is trimmed before the test, so a name made only of spaces also
					// skips the row.
					if (string.IsNullOrEmpty(fieldName.Trim())) continue;

					// additional check
					if (fieldType == "")
						fieldType = "Unknown";
					// An empty type becomes 'Unknown' so that the TEXT test and the Type update
					// still get a value. length stays 0 when the Length cell is not an integer,
					// and 0 skips the length update later on.
					int length = 0;
					if (int.TryParse(fieldLength, out length)) ;

					BaseTableRep fc = db.AllTablesAndAnnos.FirstOrDefault(w => w.Name.ToUpper() == tableName.ToUpper());
					// Rows naming an unknown table are skipped. The name is recorded for the
					// warning only when the row is marked for delete, so other rows for unknown
					// tables are dropped without a message.
					if (fc == null)
					{
						if (Utils.IsMarkedForDelete(row))
						{
							if (!missingTables.Contains(tableName.ToUpper()))
							{
								missingTables.Add(tableName.ToUpper());
							}
						}
						continue;
					}
					// The lookup searches AllFields, but a new field is appended to fc.Fields only
					// at the end of the row.
					FieldRep field = fc.AllFields.FirstOrDefault(w => w.Name.ToUpper() == fieldName.ToUpper());
					bool idnew = false;
					if (field == null)
					{
						field = new FieldRep(fc, fieldName);
						idnew = true;

						// A new field name longer than 30 characters is reported to both the
						// logger and db.Errors, but the field is still created.
						if (fieldName.Length > 30)
						{
							logger.AddError(string.Format(Resources.ERR_SS_FIELDNAME_TOOLONG, fieldName, tableName), null);
							db.Errors.Add(string.Format(Resources.ERR_SS_FIELDNAME_TOOLONG, fieldName, tableName));
						}

						// add the table's subtype codes to the new field, which already holds its -1
						if (fc is TableRep)
						{
							// Only a TableRep exposes Subtypes, so fields of annotations get no
							// extra subtype records here.
							foreach (TableSubtypeRep subtypeRep in (fc as TableRep).Subtypes.Where(w => w.SubtypeCode != -1))
							{
								field.SubtypeProperties.Add(new FieldSubtypeRep(field, subtypeRep));
							}
						}
					}

					Utils.ReadAbstractFields(row, field, idnew);

					// add again so deletions can find this table
					if (tableFields.ContainsKey(tableName.ToUpper()))
					{
						// Every table and annotation read earlier has a key here. A second row for
						// the same field name throws. A field whose table exists in db but was not
						// on the table sheets only logs a warning.
						if (!tableFields[tableName.ToUpper()].Contains(fieldName.ToUpper()))
							tableFields[tableName.ToUpper()].Add(fieldName.ToUpper());
						else throw new Exception(tableName.ToUpper() + ", " + fieldName.ToUpper() + " already is duplicated in the sheet " + new SSFields().SheetName);
					}
					else AddWarning(db, logger, "Field for " + fieldName + " do not have a table record");


					bool isValid = !field.IsNew && !field.IsMarkedForDeletion;

					// new values
					field.Alias.UpdateValue(isValid, fieldAlias);
					if (allowNulls.HasValue)
						field.AllowNulls.UpdateValue(false, allowNulls.Value);

					// try to keep -1 values in sync
					FieldSubtypeRep minus1 = field.SubtypeProperties.First(w => w.SubtypeCode == -1);
					if (!string.IsNullOrEmpty(domain) && domain != null)
					{
						// A domain not found in db.Domains, compared ignoring case, only logs a
						// warning; the name is stored anyway.
						if (domains.FirstOrDefault(w => w.Name.ToUpper() == domain.ToUpper()) == null)
							AddWarning(db, logger, string.Format("Domain {0} referenced in table {1}, field {2}, subtype {3} does not exist", domain, fc.Name, field.Name, minus1.SubtypeCode));
					}
					minus1.Domain.UpdateValue(isValid, domain == null ? "" : domain);
					minus1.DefaultValue.UpdateValue(isValid, defaultValue == null ? "" : defaultValue);

					// now update the field
					field.Type.UpdateValue(isValid, fieldType);
					Utils.SetChildProperties(fc, field);

					// data type is text
					if (fieldType.ToUpper() == "TEXT" && length > 0)
					{
						// Length is set only for TEXT fields whose parsed length is positive. For
						// example, TEXT with '50' stores 50, while 'abc' or '0' leaves Length as
						// it was.
						field.Length.UpdateValue(isValid, length);
					}

					// odbc values
					int prec, scale;
					// The Precision/Scale text is stored as written, but only when
					// GetPrecisionScale accepts it for this field type.
					if (Utils.GetPrecisionScale(fieldPrecisionScale, fieldType, out prec, out scale))
					{
						field.PrecisionScale.UpdateValue(isValid, fieldPrecisionScale);
					}

					// event handlers are done after this for loop because the program table page could be not set yet.
					// see 'ReadArcFMProperties'

					if (idnew)
					{
						// The field is added only after all its updates, so it enters fc.Fields
						// fully set.
						fc.Fields.Add(field);
					}
				} // end field table

				// now read deletions
				// added handling for fields for tables not present
				if (missingTables.Count > 0)
				{
					logger.AddWarning(string.Format(Resources.ERR_SS_FIELDS_TABLE_NOTFOUND, string.Join(", ", missingTables.ToArray())));
				}

				foreach (string tableName in tableFields.Keys)
				{
					// For each table or annotation seen on the table sheets, fields in its Fields
					// list that the sheet did not name are flagged, unless marked for deletion.
					// The Union followed by Except yields exactly those names. For example, sheet
					// names A and B with table fields A, B and C give C.
					BaseTableRep table = db.AllTablesAndAnnos.FirstOrDefault(w => w.Name.ToUpper() == tableName.ToUpper());
					List<string> fields = tableFields[tableName.ToUpper()];

					// handle mi errors
					IEnumerable<string> deletions3 = fields.Union(table.Fields.Select(w => w.Name.ToUpper())).Except(fields);
					foreach (string fn in deletions3)
					{
						FieldRep delField = table.Fields.FirstOrDefault(w => w.Name.ToUpper() == fn);
						if (delField != null && !delField.IsMarkedForDeletion)
							delField.IsMissingFromTarget = true;
					}

					// the glob ID is gonig to be compared with the sheet value, so for new tables sould be setted here.
					if (!table.GlobalIDField.WasCompared && !table.IsNew)
					{
						// If GlobalIDField has not yet been compared for an existing table, it is
						// taken from the first field whose type is 'GLOBAL ID', or set to null
						// when there is none.
						FieldRep guid = table.AllFields.FirstOrDefault(w => w.Type.Value.ToUpper() == "GLOBAL ID");
						if (guid != null)
							table.GlobalIDField.UpdateValue(true, guid.Name);
						else
							table.GlobalIDField.UpdateValue(true, null);
					}
				}

				// table subtypes
				ISheet subtypesheet = workbook.GetSheet(new SSTableSubtypes().SheetName);
				// if pro do not work here, added a rule for table not found in this sheet
				for (int i = 1; i <= subtypesheet.LastRowNum; i++)
				{
					// Subtype rows need a table name; rows without one, or absent rows, are
					// skipped.
					IRow row = subtypesheet.GetRow(i);
					if (row == null) continue;

					string tableName = Utils.GetCellValue(row, "Table Name", false);
					if (string.IsNullOrEmpty(tableName)) continue;

					string subtypecode = Utils.GetCellValue(row, "Subtype Code", false);
					string subtypedesc = Utils.GetCellValue(row, "Description", false);

					// Convert.ToInt32 throws on a blank or non-numeric code, which stops the
					// import. Subtypes are looked up only among tables, not annotations.
					int code = Convert.ToInt32(subtypecode);
					TableRep table = tables.FirstOrDefault(w => w.Name.ToUpper() == tableName.ToUpper());
					if (table == null)
					{
						AddWarning(db, logger, "Subtype " + code.ToString() + " cannot find source table " + tableName);
						continue;
					}
					TableSubtypeRep subtype = table.Subtypes.FirstOrDefault(w => w.SubtypeCode == code);
					bool isnew = false;
					// A new subtype gets a FieldSubtypeRep on each field in table.Fields, so that
					// later field-subtype rows find a record for it.
					if (subtype == null)
					{
						subtype = new TableSubtypeRep(table.Name, code);
						isnew = true;

						// add minus one subtype to the new subtype
						foreach (FieldRep f in table.Fields)
						{
							f.SubtypeProperties.Add(new FieldSubtypeRep(f, subtype));
						}
					}

					Utils.ReadAbstractFields(row, subtype, isnew);

					// add again so deletions can find this table
					if (tableSubtypes.ContainsKey(tableName.ToUpper()))
					{
						// A repeated code for the same table throws. A table known to db but
						// missing from the tables sheet only logs a warning.
						if (!tableSubtypes[tableName.ToUpper()].Contains(code))
							tableSubtypes[tableName.ToUpper()].Add(code);
						else throw new Exception(tableName.ToUpper() + ", " + code.ToString() + " already is duplicated in the sheet " + new SSTableSubtypes().SheetName);
					}
					else
					{
						AddWarning(db, logger, "Field for " + tableName + " do not have a table record");
					}

					bool isValid = !subtype.IsNew && !subtype.IsMarkedForDeletion;

					subtype.Description.UpdateValue(isValid, subtypedesc);
					Utils.SetChildProperties(table, subtype);

					// A new subtype is added to the table only after its description and links are
					// set.
					if (isnew)
						table.Subtypes.Add(subtype);

				} // end for of subtype table

				// now read deletions of subtype tables
				foreach (string tableName in tableSubtypes.Keys)
				{
					// For each table on the tables sheet, subtypes the sheet omitted are flagged;
					// -1 is never flagged. For example, sheet codes 1 and 2 with table codes -1,
					// 1, 2 and 3 flag only 3.
					TableRep table = tables.FirstOrDefault(w => w.Name.ToUpper() == tableName.ToUpper());
					List<int> subtypes2 = tableSubtypes[tableName.ToUpper()];

					//handle M I errors
					IEnumerable<int> deletions3 = subtypes2.Union(table.Subtypes.Select(w => w.SubtypeCode)).Except(subtypes2);
					foreach (int stc in deletions3)
					{
						// minus one code
						TableSubtypeRep delField = table.Subtypes.FirstOrDefault(w => w.SubtypeCode == stc);
						if (delField != null && delField.SubtypeCode != -1 && !delField.IsMarkedForDeletion)
							delField.IsMissingFromTarget = true;
					}
				}


				// Subtype fields
				// we do not need to check for more code here
				// The values for the type==-1 will be copied by the main procedure
				ISheet fieldSubtypes = workbook.GetSheet(new SSFieldSubtypes().SheetName);
				// Field-subtype rows only update existing FieldSubtypeRep records and never create
				// them. A row whose table, subtype, field or record cannot be found logs a warning
				// and is skipped.
				for (int i = 1; i <= fieldSubtypes.LastRowNum; i++)
				{
					IRow row = fieldSubtypes.GetRow(i);
					if (row == null) continue;

					string tableName = Utils.GetCellValue(row, "Table Name", false);
					if (string.IsNullOrEmpty(tableName)) continue;

					string subtypecode = Utils.GetCellValue(row, "Subtype", false);
					string fieldName = Utils.GetCellValue(row, "Field", false);
					string domain = Utils.GetCellValue(row, "Domain", false);
					string defaultValue = Utils.GetCellValue(row, "Default Value", false);
					string fieldIndex = Utils.GetCellValue(row, "Index", true);
					bool? visible = Utils.GetCellBoolValue(row, "Visible", true);
					bool? editable = Utils.GetCellBoolValue(row, "Editable", true);
					bool? allowNulls = Utils.GetCellBoolValue(row, "Allow Nulls", true);
					bool? allowMassUpdate = Utils.GetCellBoolValue(row, "Allow Mass Update", true);
					bool? clearOnCreate = Utils.GetCellBoolValue(row, "Clear On Create", true);


					// default code only if not exists code
					if (subtypecode == "Default" || subtypecode == "")
						subtypecode = "-1";

					// A 'Default' or blank subtype cell has already been turned into -1, so that
					// row targets the field-level record. Any other non-numeric code throws.
					int code = Convert.ToInt32(subtypecode);


					// A table missing from the tables sheet logs a warning here, but the row still
					// continues to the lookups below.
					if (tableSubtypes.ContainsKey(tableName.ToUpper()))
						tableSubtypes[tableName.ToUpper()].Add(code);
					else
					{
						AddWarning(db, logger, "Subtype Field " + fieldName + " for " + tableName + " do not have a table record");
					}

					TableRep table = tables.FirstOrDefault(w => w.Name.ToUpper() == tableName.ToUpper());
					if (table == null)
					{
						AddWarning(db, logger, "Subtype " + code.ToString() + " cannot find source table " + tableName);
						continue;
					}
					TableSubtypeRep subtype = table.Subtypes.FirstOrDefault(w => w.SubtypeCode == code);
					if (subtype == null)
					{
						AddWarning(db, logger, "Cannot find subtype " + code.ToString() + " in source table " + tableName);
						continue;
					}
					FieldRep field = table.AllFields.FirstOrDefault(w => w.Name.ToUpper() == fieldName.ToUpper());
					if (field == null)
					{
						AddWarning(db, logger, "Cannot find field " + fieldName + " for subtype " + code.ToString() + " in source table " + tableName);
						continue;
					}
					FieldSubtypeRep subtypeField = field.SubtypeProperties.FirstOrDefault(w => w.SubtypeCode == code);
					if (subtypeField == null)
					{
						AddWarning(db, logger, "Cannot find subtype record for field " + field.Name + " for subtype " + code.ToString() + " in source table " + tableName);
						continue;
					}

					// read abstract, new values are never done in subtype fields
					Utils.ReadAbstractFields(row, subtypeField, false);

					// sometimes if code goes -1 here need to update +1 subtypes to -1
					if (subtypeField.DefaultValue.Value != defaultValue)
					{
						// For the -1 record, the fields-sheet value written earlier wins and a
						// mismatch only logs a warning. For real subtypes, this row's value
						// replaces the stored one, with null stored as ''. For example, a
						// fields-sheet default of 0 and a -1 row default of 5 warns and keeps 0.
						if (subtypeField.SubtypeCode == -1)
						{
							AddWarning(db, logger, string.Format("Inconsistent default value between fields page and field subtypes page for table {0}, field {1}, using field sheet value", table.Name, field.Name));
						}
						else
						{
							subtypeField.DefaultValue.UpdateValue(true, defaultValue == null ? "" : defaultValue);
						}
					}
					if (subtypeField.Domain.Value != domain)
					{
						if (subtypeField.SubtypeCode == -1)
						{
							AddWarning(db, logger, string.Format("Inconsistent domain between fields page and field subtypes page for table {0}, field {1}, using field sheet value", table.Name, field.Name));
						}
						else
						{
							subtypeField.Domain.UpdateValue(true, domain == null ? "" : domain);
						}
					}

					// These columns are applied only when the flag is on. Index is applied only
					// when it parses as an integer.
					if (readArcFMProperties)
					{
						int index;
						if (fieldIndex != null)
						{
							if (int.TryParse(fieldIndex, out index))
								subtypeField.Index.UpdateValue(true, index);
						}

						if (visible.HasValue)
							subtypeField.Visible.UpdateValue(true, visible.Value);
						if (editable.HasValue)
							subtypeField.Editable.UpdateValue(true, editable.Value);
						if (clearOnCreate.HasValue)
							subtypeField.ClearOnCreate.UpdateValue(true, clearOnCreate.Value);
						if (allowNulls.HasValue)
							subtypeField.AllowNulls.UpdateValue(true, allowNulls.Value);
						if (allowMassUpdate.HasValue)
							subtypeField.AllowMassUpdate.UpdateValue(true, allowMassUpdate.Value);
					}

					// SetChildProperties is called against the table, the subtype and the field,
					// in that order, with the same record.
					Utils.SetChildProperties(table, subtypeField);
					Utils.SetChildProperties(subtype, subtypeField);
					Utils.SetChildProperties(field, subtypeField);

				} // end for of field subtype

				// ANNOTATION CLASSES
				ISheet annoclassessheet = workbook.GetSheet(new SSAnnoClasses().SheetName);
				// Class rows name their annotation in the 'Feature Class' column, which is read
				// with two heading names. Rows with an empty annotation name are skipped.
				for (int i = 1; i <= annoclassessheet.LastRowNum; i++)
				{
					IRow row = annoclassessheet.GetRow(i);
					if (row == null) continue;

					// read
					string annoFCName = Utils.GetCellValue(row, "Feature Class", "Featureclass Name", false);
					string className = Utils.GetCellValue(row, "Class Name", false);
					if (annoFCName == "") continue;

					// Index and Symbol ID both go through Convert.ToInt32, so a blank or
					// non-numeric cell throws.
					int index = Convert.ToInt32(Utils.GetCellValue(row, "Index", false));
					string whereClause = Utils.GetCellValue(row, "Where Clause", false);
					string createUnplacedElements = Utils.GetCellValue(row, "Create Unplaced Elements", false);
					int symbolID = Convert.ToInt32(Utils.GetCellValue(row, "Symbol ID", false));
					string expression = Utils.GetCellValue(row, "Expression", false);
					string parser = Utils.GetCellValue(row, "Parser", true);
					if (string.IsNullOrEmpty(parser)) parser = null;
					string fontName = Utils.GetCellValue(row, "Font Name", false);
					double fontSize = Utils.GetCellDoubleValue(row, "Font Size");
					string fontColor = Utils.GetCellValue(row, "Font Color", false);
					double haloSize = Utils.GetCellDoubleValue(row, "Halo Size");
					bool usesMaplex = Utils.GetCellBoolValue(row, "Maplex");
					bool placeOverlappinglabels = Utils.GetCellBoolValue(row, "Place Overlapping");
					string changeType = Utils.GetCellValue(row, "Marked for Delete", "Change Type", false);

					if (string.IsNullOrEmpty(className.Trim())) continue;

					// Only the text 'true', in any case, counts as true. For example, 'TRUE' gives
					// true, while 'Yes' or '1' gives false.
					bool createUnplaced = createUnplacedElements.ToUpper() == Boolean.TrueString.ToUpper();

					// get the fc
					AnnoRep fc = annotations.FirstOrDefault(w => w.Name.ToUpper() == annoFCName.ToUpper());
					// Classes of an unknown annotation are skipped without a warning.
					if (fc == null)
					{
						continue;
					}

					// find the class
					AnnoClassRep fcClass = fc.Classes.FirstOrDefault(w => w.Name.ToUpper() == className.ToUpper());
					bool cnew = false;
					if (fcClass == null)
					{
						fcClass = new AnnoClassRep(className);
						cnew = true;
					}

					Utils.ReadAbstractFields(row, fcClass, cnew);

					// register in db, but anno fc 
					if (annoClasses.ContainsKey(annoFCName.ToUpper()))
					{
						// Every annotation read from the annotation sheet has a key here, so this
						// records the class for the removal pass below.
						annoClasses[annoFCName.ToUpper()].Add(className);
					}
					else
					{
						AddWarning(db, logger, "Anno Class for " + annoFCName + " do not have a table record");
					}

					// set
					bool isValid = !fcClass.IsNew && !fcClass.IsMarkedForDeletion;

					fcClass.WhereClause.UpdateValue(isValid, whereClause);
					fcClass.CreateUnplacedElements.UpdateValue(false, createUnplaced);
					fcClass.Expression.UpdateValue(isValid, expression);
					// An empty parser cell was turned into null above, so it keeps the stored
					// parser.
					if (parser != null)
						fcClass.Parser.UpdateValue(isValid, parser);
					fcClass.SymbolID.UpdateValue(isValid, symbolID);
					fcClass.FontName.UpdateValue(isValid, fontName);
					fcClass.FontSize.UpdateValue(isValid, fontSize);
					fcClass.FontColor.UpdateValue(isValid, fontColor);
					fcClass.HaloSize.UpdateValue(isValid, haloSize);
					fcClass.UsesMaplex.UpdateValue(isValid, usesMaplex);
					fcClass.PlaceOverlappingLabels.UpdateValue(isValid, placeOverlappinglabels);

					Utils.SetChildProperties(fc, fcClass);

					// A new class is added only after its properties and links are set.
					if (cnew)
						fc.Classes.Add(fcClass);

				} // end for anno classes


				// now with the main table of anno classes, do the removals
				foreach (string annoFCName in annoClasses.Keys)
				{
					// Classes of each annotation that the sheet did not list are flagged, compared
					// ignoring case, unless marked for deletion. An annotation with no class rows
					// has all of its classes flagged.
					AnnoRep fc = annotations.FirstOrDefault(w => w.Name.ToUpper() == annoFCName.ToUpper());
					List<string> fcClasses = annoClasses[annoFCName.ToUpper()];

					//handle M I errors
					IEnumerable<string> deletions3 = fcClasses.Select(w => w.ToUpper()).Union(
						fc.Classes.Select(w => w.Name.ToUpper())).Except(fcClasses.Select(w => w.ToUpper()));
					foreach (string deletedClass in deletions3)
					{
						// minus one code
						AnnoClassRep delClass = fc.Classes.FirstOrDefault(w => w.Name.ToUpper() == deletedClass.ToUpper());
						if (delClass != null && !delClass.IsMarkedForDeletion)
							delClass.IsMissingFromTarget = true;
					}
				}
			} // end of annotation procedure
		}

		/// <summary>
		/// Matches feature datasets with their sheet when the sheet is present. A new dataset joins
		/// db.FeatureDatasets at once and gets its spatial reference from the row. Datasets absent
		/// from the sheet are not flagged here, and rows are not skipped for a blank name.
		/// </summary>
		public static void ReadFDS(DBRep db, ILogger logger, IWorkbook workbook)
		{
			ISheet sheet = workbook.GetSheet(new SSFeatureDatasets().SheetName);
			List<FeatureDatasetRep> fds = db.FeatureDatasets;
			if (sheet != null)
			{
				for (int i = 1; i <= sheet.LastRowNum; i++)
				{
					// read
					string name = Utils.GetCellValue(sheet, i, "Name", false, false);
					string sr = Utils.GetCellValue(sheet, i, "Spatial Reference", false, false);

					// set
					FeatureDatasetRep f = fds.FirstOrDefault(w => w.Name.ToUpper() == name.ToUpper());
					bool isnew = false;
					if (f == null)
					{
						f = new FeatureDatasetRep(name);
						isnew = true;
						fds.Add(f);
					}


					Utils.ReadAbstractFields(sheet, i, f, isnew);
					bool isValid = !f.IsNew && !f.IsMarkedForDeletion;

					f.SpatialReference.UpdateValue(isValid, sr);


				} // end for of tables
			}
		}

		/// <summary>
		/// Follows the same steps as ReadFDS for spatial references: match by name ignoring case,
		/// create and add when absent, then update SRInfo from the Information column.
		/// </summary>
		public static void ReadSRs(DBRep db, ILogger logger, IWorkbook workbook)
		{
			ISheet sheet = workbook.GetSheet(new SSSRs().SheetName);
			List<SpatialReferenceRep> sr = db.SpatialReferences;
			if (sheet != null)
			{
				for (int i = 1; i <= sheet.LastRowNum; i++)
				{
					// read
					string name = Utils.GetCellValue(sheet, i, "Name", false, false);
					string info = Utils.GetCellValue(sheet, i, "Information", false, false);

					// set
					SpatialReferenceRep s = sr.FirstOrDefault(w => w.Name.ToUpper() == name.ToUpper());
					bool isnew = false;
					if (s == null)
					{
						isnew = true;
						s = new SpatialReferenceRep(name);
						sr.Add(s);
					}


					Utils.ReadAbstractFields(sheet, i, s, isnew);
					bool isValid = !s.IsNew && !s.IsMarkedForDeletion;

					s.SRInfo.UpdateValue(isValid, info);

				} // end for of tables
			}
		}

		/// <summary>
		/// Matches relationship classes with their sheet, which is read without a null check. A
		/// dataset name that does not match exactly one feature dataset logs an error, but the row
		/// still applies. A repeated relationship name throws.
		/// </summary>
		public static void ReadRelationships(DBRep db, ILogger logger, IWorkbook workbook)
		{
			// major table
			ISheet sheet = workbook.GetSheet(new SSRelClasses().SheetName);
			List<string> processedRels = new List<string>();
			List<RelationshipClassRep> rels = db.Relationships;
			for (int i = 1; i <= sheet.LastRowNum; i++)
			{
				// read
				string featureDS = Utils.GetCellValue(sheet, i, "Feature Dataset", 0, false);
				string name = Utils.GetCellValue(sheet, i, "Name", false, false);
				// Rows with a blank name are skipped before the other cells are read.
				if (name == "") continue;

				string originTable = Utils.GetCellValue(sheet, i, "Origin Table", false, false);
				string destTable = Utils.GetCellValue(sheet, i, "Destination Table", false, false);
				string type = Utils.GetCellValue(sheet, i, "Relationship Type", false, false);
				string forwardLabel = Utils.GetCellValue(sheet, i, "Forward Path Label", false, false);
				string backwardLabel = Utils.GetCellValue(sheet, i, "Backward Path Label", false, false);
				string direction = Utils.GetCellValue(sheet, i, "Message Direction", false, false);
				string cardinality = Utils.GetCellValue(sheet, i, "Cardinality", false, false);
				bool? attributed = Utils.GetCellBoolValue(sheet, i, "Attributed");
				string originPK = Utils.GetCellValue(sheet, i, "Origin Primary Key", false, false);
				string originFK = Utils.GetCellValue(sheet, i, "Origin Foreign Key", false, false);
				string destKeyPK = Utils.GetCellValue(sheet, i, "Destination Primary Key", false, false);
				string destFK = Utils.GetCellValue(sheet, i, "Destination Foreign Key", false, false);

				// check
				if (!(featureDS == "" || featureDS == "None"))
				{
					if (db.FeatureDatasets.Count(w => w.Name == featureDS) != 1)
					{
						logger.AddError(string.Format(Resources.ERR_SS_FDS_NOTFOUND, featureDS), null);
					}
				}

				// set
				RelationshipClassRep rel = rels.FirstOrDefault(w => w.Name.ToUpper() == name.ToUpper());
				bool isnew = false;
				if (rel == null)
				{
					rel = new RelationshipClassRep(name);
					isnew = true;
				}

				Utils.ReadAbstractFields(sheet, i, rel, isnew);
				bool isValid = !rel.IsNew && !rel.IsMarkedForDeletion;

				rel.FeatureDataset.UpdateValue(isValid, featureDS);
				rel.OriginTable.UpdateValue(isValid, originTable);
				rel.DestinationTable.UpdateValue(isValid, destTable);
				rel.RelationshipType.UpdateValue(isValid, type);
				rel.ForwardPathLabel.UpdateValue(isValid, forwardLabel);
				rel.BackwardPathLabel.UpdateValue(isValid, backwardLabel);
				rel.MessageDirection.UpdateValue(isValid, direction);
				rel.Cardinality.UpdateValue(isValid, cardinality);
				if (attributed.HasValue)
					rel.Attributed.UpdateValue(isValid, attributed.Value);
				rel.OriginPrimaryKey.UpdateValue(isValid, originPK);
				rel.OriginForeignKey.UpdateValue(isValid, originFK);
				rel.DestinationPrimaryKey.UpdateValue(isValid, destKeyPK);
				rel.DestinationForeignKey.UpdateValue(isValid, destFK);

				// ADD to validate deletions
				if (!processedRels.Contains(name.ToUpper()))
					processedRels.Add(name.ToUpper());
				else throw new Exception(name + " already is duplicated in the sheet " + new SSRelClasses().SheetName);

				// A new relationship is added only after the duplicate check, so a row that throws
				// never adds one.
				if (isnew) rels.Add(rel);
			}

			// handle M I errors
			IEnumerable<string> deletions = rels.Select(w => w.Name.ToUpper()).Except(processedRels);
			// processedRels already holds upper-case names, so the names from db are upper-cased
			// to match. Relationships not on the sheet are flagged unless marked for deletion.
			foreach (string deletedRelClass in deletions)
			{
				RelationshipClassRep delRel = rels.First(w => w.Name.ToUpper() == deletedRelClass.ToUpper());
				if (!delRel.IsMarkedForDeletion)
					delRel.IsMissingFromTarget = true;
			}
		}

		/// <summary>
		/// Builds junction and edge rules for each network from two optional sheets. Rows are not
		/// matched to existing rules: each valid row makes a new rule object. After each sheet,
		/// every network named in the sheet or already in db is passed, through AddCollection, the
		/// rules read for it, which can be none.
		/// </summary>
		public static void ReadGNProperties(DBRep db, ILogger logger, IWorkbook workbook)
		{
			// my ssgn rules first
			ISheet junctionsheet = workbook.GetSheet(new SSJunctionRules().SheetName);
			if (junctionsheet != null)
			{
				List<JunctionRuleRep> reps = new List<JunctionRuleRep>();
				for (int i = 1; i <= junctionsheet.LastRowNum; i++)
				{
					// read
					IRow row = junctionsheet.GetRow(i);
					if (row == null) continue;
					string gName = Utils.GetCellValue(row, "Geometric Network", false);
					string junctionFC = Utils.GetCellValue(row, "Junction Feature Class", false);
					string junctionSubtype = Utils.GetCellValue(row, "Junction Subtype", false);
					string edgeFC = Utils.GetCellValue(row, "Edge Feature Class", false);
					string edgeSubtype = Utils.GetCellValue(row, "Edge Subtype", false);
					int minJunc = Utils.GetCellIntValue(row, "Minimum Junctions", -1);
					int maxJunc = Utils.GetCellIntValue(row, "Maximum Junctions", -1);
					int minEdge = Utils.GetCellIntValue(row, "Minimum Edges", -1);
					int maxEdge = Utils.GetCellIntValue(row, "Maximum Edges", -1);
					bool? def = Utils.GetCellBoolValue(row, "Default", true);

					// Rows without a network, a junction class or an edge class are skipped.
					if (string.IsNullOrEmpty(gName) || string.IsNullOrEmpty(junctionFC) || string.IsNullOrEmpty(edgeFC))
						continue;

					// Both classes are checked against the row's network. A failure only logs an
					// error and does not drop the rule.
					CheckGNDataset(logger, db, junctionFC, gName, "Junction Rules");
					CheckGNDataset(logger, db, edgeFC, gName, "Junction Rules");

					// If GetSubtypeCode returns -1 for either class, the rule is dropped. An error
					// is logged unless that class name ends with '_JUNCTIONS' in any case; for
					// example, 'Water_Junctions' with no subtype is dropped without a message.
					int junctionCode = Utils.GetSubtypeCode(db, junctionFC, junctionSubtype);
					int edgeCode = Utils.GetSubtypeCode(db, edgeFC, edgeSubtype);
					if (junctionCode == -1 || edgeCode == -1)
					{
						if (junctionCode == -1 && !junctionFC.ToUpper().EndsWith("_JUNCTIONS"))
						{
							logger.AddError(string.Format(Resources.ERR_SSGN_JUNC_FC_NOSUBTYPE, junctionFC, junctionSubtype), null);
						}
						if (edgeCode == -1 && !edgeFC.ToUpper().EndsWith("_JUNCTIONS"))
						{
							logger.AddError(string.Format(Resources.ERR_SSGN_JUNC_FC_NOSUBTYPE, edgeFC, edgeSubtype), null);
						}
					}
					else
					{
						// set
						JunctionRuleRep rule = new JunctionRuleRep(gName, junctionFC, junctionCode, edgeFC, edgeCode);
						rule.MinE.UpdateValue(false, minEdge);
						rule.MaxE.UpdateValue(false, maxEdge);
						rule.MinJ.UpdateValue(false, minJunc);
						rule.MaxJ.UpdateValue(false, maxJunc);
						if (def.HasValue)
							rule.Default.UpdateValue(false, def.Value);

						Utils.ReadAbstractFields(row, rule, false);

						reps.Add(rule);
					}
				} // end for, both rules read

				// handle deletions
				IEnumerable<string> diffs = reps.Select(w => w.GeometricNetwork.ToUpper()).Union(
							db.GNJunctionRules.Select(w => w.GeometricNetwork)).Distinct(StringComparer.OrdinalIgnoreCase);
				// Network names from the sheet, upper-cased, and from db rules are merged ignoring
				// case, and the sheet's spelling comes first, so it is the one kept. For example,
				// sheet NET_A with db NET_A and NET_B passes NET_A with its rules and NET_B with
				// an empty set.
				foreach (string gnName in diffs)
				{
					IEnumerable<JunctionRuleRep> col = reps.Where(w => w.GeometricNetwork.ToUpper() == gnName.ToUpper());
					db.GNJunctionRules.AddCollection(true, gnName, col);
				}
			} // end ssgn junc rules

			// ssgn edge rules
			ISheet edgesheet = workbook.GetSheet(new SSEdgeRules().SheetName);
			if (edgesheet != null)
			{
				List<EdgeRuleRep> reps = new List<EdgeRuleRep>();
				for (int i = 1; i <= edgesheet.LastRowNum; i++)
				{
					IRow row = edgesheet.GetRow(i);
					if (row == null) continue;

					string gName = Utils.GetCellValue(row, "Geometric Network", false);
					string fromFC = Utils.GetCellValue(row, "From Edge Feature Class", false);
					string fromSubtype = Utils.GetCellValue(row, "From Edge Subtype", false);
					string junctionFC = Utils.GetCellValue(row, "Junction Feature Class", false);
					string junctionSubtype = Utils.GetCellValue(row, "Junction Subtype", false);
					string toFC = Utils.GetCellValue(row, "To Edge Feature Class", false);
					string toSubtype = Utils.GetCellValue(row, "To Edge Subtype", false);
					bool? def = Utils.GetCellBoolValue(row, "Default", true);
					// A blank Default cell counts as false for edge rules, whereas junction rules
					// leave Default as it is.
					if (!def.HasValue)
						def = false;

					if (string.IsNullOrEmpty(gName) || string.IsNullOrEmpty(junctionFC) || string.IsNullOrEmpty(fromFC) || string.IsNullOrEmpty(toFC))
						continue;

					CheckGNDataset(logger, db, junctionFC, gName, "Edge Rules");
					CheckGNDataset(logger, db, fromFC, gName, "Edge Rules");
					CheckGNDataset(logger, db, toFC, gName, "Edge Rules");

					int junctionCode = Utils.GetSubtypeCode(db, junctionFC, junctionSubtype);
					int fromCode = Utils.GetSubtypeCode(db, fromFC, fromSubtype);
					int toCode = Utils.GetSubtypeCode(db, toFC, toSubtype);

					// All three subtype codes must resolve. Each class that fails and does not end
					// with '_JUNCTIONS' logs its own error.
					if (junctionCode == -1 || fromCode == -1 || toCode == -1)
					{
						if (junctionCode == -1 && !junctionFC.ToUpper().EndsWith("_JUNCTIONS"))
						{
							logger.AddError(string.Format(Resources.ERR_SSGN_EDGE_FC_NOSUBTYPE, junctionFC, junctionSubtype), null);
						}
						if (fromCode == -1 && !fromFC.ToUpper().EndsWith("_JUNCTIONS"))
						{
							logger.AddError(string.Format(Resources.ERR_SSGN_EDGE_FC_NOSUBTYPE, fromFC, fromSubtype), null);
						}
						if (toCode == -1 && !toFC.ToUpper().EndsWith("_JUNCTIONS"))
						{
							logger.AddError(string.Format(Resources.ERR_SSGN_EDGE_FC_NOSUBTYPE, toFC, toSubtype), null);
						}
					}
					else
					{
						// set
						EdgeRuleRep rule = new EdgeRuleRep(gName, fromFC, fromCode, toFC, toCode, junctionFC, junctionCode);
						Utils.ReadAbstractFields(row, rule, false);
						rule.Default.UpdateValue(false, def.Value);
						reps.Add(rule);
					}
				} // end for, both rules read

				// handle deletions
				IEnumerable<string> diffs = reps.Select(w => w.GeometricNetwork.ToUpper()).Union(
							db.GNEdgeRules.Select(w => w.GeometricNetwork)).Distinct(StringComparer.OrdinalIgnoreCase);
				// Same merging and hand-over as for junction rules, using db.GNEdgeRules.
				foreach (string gnName in diffs)
				{
					IEnumerable<EdgeRuleRep> col = reps.Where(w => w.GeometricNetwork.ToUpper() == gnName.ToUpper());
					db.GNEdgeRules.AddCollection(true, gnName, col);
				}
			} // end ssgn edge rules
		}

		/// <summary>
		/// Reads four optional sheets: table model names, field model names, table programs and
		/// field programs. Each first builds a lookup keyed case-insensitively by table name, then
		/// walks db.Tables, leaving annotations out. Each table, field or subtype reached is given
		/// its list through AddCollection, or an empty list when the sheet has nothing for it. It
		/// must run after ReadTableSchema so that fields and subtypes exist.
		/// </summary>
		public static void ReadArcFMProperties(DBRep db, ILogger logger, IWorkbook workbook)
		{
			// models names
			ISheet sheet = workbook.GetSheet(new SSModelNames().SheetName);
			if (sheet != null)
			{
				// Keys ignore case, so rows for 'Poles' and 'POLES' collect into the same list.
				Dictionary<string, List<ModelNameRep>> list = new Dictionary<string, List<ModelNameRep>>(StringComparer.OrdinalIgnoreCase);
				for (int i = 1; i <= sheet.LastRowNum; i++)
				{
					// read
					string tableName = Utils.GetCellValue(sheet, i, "Table Name", false, false);
					string modelName = Utils.GetCellValue(sheet, i, "Model Name", false, false);
					if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(modelName))
						continue;

					// Repeated model names for one table are kept as separate entries.
					if (!list.ContainsKey(tableName)) list[tableName] = new List<ModelNameRep>();
					ModelNameRep rep = new ModelNameRep(modelName);
					list[tableName].Add(rep);
				}

				// set
				foreach (TableRep t in db.Tables)
				{
					// Every table is passed a list, so one missing from the sheet receives an
					// empty list.
					List<ModelNameRep> reps = new List<ModelNameRep>();
					if (list.ContainsKey(t.Name))
					{
						reps.AddRange(list[t.Name]);
					}
					t.ModelNames.AddCollection(true, reps);
				}
			}

			// field model names
			ISheet fieldSheet = workbook.GetSheet(new SSFieldModelNames().SheetName);
			if (fieldSheet != null)
			{
				Dictionary<string, Dictionary<string, List<ModelNameRep>>> list = new Dictionary<string, Dictionary<string, List<ModelNameRep>>>(StringComparer.OrdinalIgnoreCase);
				for (int i = 1; i <= fieldSheet.LastRowNum; i++)
				{
					// read
					string tableName = Utils.GetCellValue(fieldSheet, i, "Table Name", false, false);
					string fieldName = Utils.GetCellValue(fieldSheet, i, "Field Name", false, false);
					string modelName = Utils.GetCellValue(fieldSheet, i, "Model Name", false, false);
					if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(modelName) || string.IsNullOrEmpty(fieldName))
						continue;

					if (!list.ContainsKey(tableName)) list[tableName] = new Dictionary<string, List<ModelNameRep>>(StringComparer.OrdinalIgnoreCase);
					if (!list[tableName].ContainsKey(fieldName))
					{
						list[tableName][fieldName] = new List<ModelNameRep>();
					}
					ModelNameRep rep = new ModelNameRep(modelName);
					list[tableName][fieldName].Add(rep);
				}

				// set
				foreach (TableRep t in db.Tables)
				{
					// Tables and fields where IsDeletedAnyWay is true are skipped and get no
					// AddCollection call, unlike in the table model-name step above.
					if (t.IsDeletedAnyWay)
						continue;

					foreach (FieldRep f in t.Fields)
					{
						if (f.IsDeletedAnyWay)
							continue;

						List<ModelNameRep> reps = new List<ModelNameRep>();
						if (list.ContainsKey(t.Name))
						{
							if (list[t.Name].ContainsKey(f.Name))
								reps.AddRange(list[t.Name][f.Name]);
						}
						f.ModelNames.AddCollection(true, reps);
					}
				}
			}

			// program events for table
			ISheet progsheet = workbook.GetSheet(new SSTablePrograms().SheetName);
			if (progsheet != null)
			{
				// Keyed by table name ignoring case, then by subtype code.
				Dictionary<string, Dictionary<int, List<ProgramRep>>> list = new Dictionary<string, Dictionary<int, List<ProgramRep>>>(StringComparer.OrdinalIgnoreCase);
				TableProgramTypeMap map = new TableProgramTypeMap();
				for (int i = 1; i <= progsheet.LastRowNum; i++)
				{
					// read
					IRow row = progsheet.GetRow(i);
					if (row == null) continue;
					// ReadRow may return null. Rows lacking a table, a program type or a program
					// name are skipped.
					SSTableProgramRow r = SSTablePrograms.ReadRow(row);

					if (r == null || string.IsNullOrEmpty(r.TableName) || string.IsNullOrEmpty(r.ProgramType) || string.IsNullOrEmpty(r.ProgramName))
						continue;

					if (!list.ContainsKey(r.TableName)) list[r.TableName] = new Dictionary<int, List<ProgramRep>>();
					if (!list[r.TableName].ContainsKey(r.SubtypeCode))
					{
						list[r.TableName][r.SubtypeCode] = new List<ProgramRep>();
					}

					string name = r.ProgramName;
					string unkw = "";
					// A name of the form 'Unknown - X' is stored as 'Unknown' with X as the extra
					// text. For example, 'Unknown - CustomTask' gives 'Unknown' and 'CustomTask'.
					// Other names keep an empty extra text.
					if (name.StartsWith("Unknown - "))
					{
						name = "Unknown";
						unkw = r.ProgramName.Substring("Unknown - ".Length);

					}
					// The program type text is turned into a value through
					// TableProgramTypeMap.StringToValue.
					ProgramRep prog = new ProgramRep(map.StringToValue(r.ProgramType), unkw, name);
					list[r.TableName][r.SubtypeCode].Add(prog);
				}

				// set
				foreach (TableRep t in db.Tables)
				{
					// Every subtype of every table, -1 included, is passed a list, which is empty
					// when the sheet has none for it.
					foreach (TableSubtypeRep s in t.Subtypes)
					{
						List<ProgramRep> reps = new List<ProgramRep>();
						if (list.ContainsKey(t.Name) && list[t.Name].ContainsKey(s.SubtypeCode))
							reps.AddRange(list[t.Name][s.SubtypeCode]);
						s.Events.AddCollection(true, reps);
					}
				}
			}

			// field program events
			ISheet progfieldsheet = workbook.GetSheet(new SSFieldPrograms().SheetName);
			if (progfieldsheet != null)
			{
				// Keyed by table and then field name, both ignoring case, then by subtype code.
				Dictionary<string, Dictionary<string, Dictionary<int, List<ProgramRep>>>> list = new Dictionary<string, Dictionary<string,
					Dictionary<int, List<ProgramRep>>>>(StringComparer.OrdinalIgnoreCase);
				FieldProgramTypeMap map = new FieldProgramTypeMap();
				for (int i = 1; i <= progfieldsheet.LastRowNum; i++)
				{
					// read
					IRow row = progfieldsheet.GetRow(i);
					if (row == null) continue;
					SSFieldProgramRow r = SSFieldPrograms.ReadRow(row);

					if (r == null || string.IsNullOrEmpty(r.TableName) ||
						string.IsNullOrEmpty(r.ProgramType) ||
						string.IsNullOrEmpty(r.ProgramName))
						continue;

					if (!list.ContainsKey(r.TableName)) list[r.TableName] = new Dictionary<string, Dictionary<int, List<ProgramRep>>>(StringComparer.OrdinalIgnoreCase);
					if (!list[r.TableName].ContainsKey(r.FieldName))
					{
						list[r.TableName][r.FieldName] = new Dictionary<int, List<ProgramRep>>();
					}
					if (!list[r.TableName][r.FieldName].ContainsKey(r.SubtypeCode))
					{
						list[r.TableName][r.FieldName][r.SubtypeCode] = new List<ProgramRep>();
					}

					string name = r.ProgramName;
					string unkw = "";
					if (name.StartsWith("Unknown - "))
					{
						name = "Unknown";
						unkw = r.ProgramName.Substring("Unknown - ".Length);

					}
					// Field programs use FieldProgramTypeMap for the type and the same 'Unknown -
					// ' split as table programs.
					ProgramRep prog = new ProgramRep(map.StringToValue(r.ProgramType), unkw, name);
					list[r.TableName][r.FieldName][r.SubtypeCode].Add(prog);
				}

				// set
				foreach (TableRep t in db.Tables)
				{
					foreach (FieldRep f in t.Fields)
					{
						// Every field subtype record, -1 included, is passed a list, which is
						// empty when the sheet has nothing for that table, field and code.
						foreach (FieldSubtypeRep s in f.SubtypeProperties)
						{
							List<ProgramRep> reps = new List<ProgramRep>();
							if (list.ContainsKey(t.Name) && list[t.Name].ContainsKey(f.Name) && list[t.Name][f.Name].ContainsKey(s.SubtypeCode))
								reps.AddRange(list[t.Name][f.Name][s.SubtypeCode]);
							s.Events.AddCollection(true, reps);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores the message in db.Errors and logs it as a warning, so warnings sent through here
		/// also appear in db.Errors; other messages in this class go straight to the logger.
		/// </summary>
		private static void AddWarning(DBRep db, ILogger logger, string message)
		{
			db.Errors.Add(message);
			logger.AddWarning(message);
		}

		/// <summary>
		/// Logs an error when a rule's feature class is not in db.Tables, unless its name ends with
		/// '_JUNCTIONS', or when it belongs to a different network, compared ignoring case. A table
		/// with no network value passes. Annotations are not searched.
		/// </summary>
		public static void CheckGNDataset(ILogger logger, DBRep db, string featureclass, string gn, string prefix)
		{
			TableRep table = db.Tables.FirstOrDefault(w => w.Name.ToUpper() == featureclass.ToUpper());
			if (table == null)
			{
				if (!featureclass.ToUpper().EndsWith("_JUNCTIONS")) logger.AddError(string.Format(Resources.ERR_SSGN_FCNOTEXIST, prefix, featureclass), null);
			}
			else if (table.GeometricNetwork.Value != null && table.GeometricNetwork.Value.ToUpper() != gn.ToUpper())
			{
				logger.AddError(string.Format(Resources.ERR_SSGN_FCNOTASSIGNED, prefix, featureclass, gn), null);
			}
		}
	}
}
