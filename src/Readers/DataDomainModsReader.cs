/*
 * Merges domain definitions from two sheets of an Excel workbook, loaded with NPOI, into the
 * domain list of a DBRep. Process first reads the domains sheet, creating or updating each
 * DomainRep and recording every name in sheetEntries. Domains in the model but absent from the
 * sheet are flagged IsMissingFromTarget. It then reads the coded-values sheet, matching codes to
 * stored values with ValueMatches so numeric domains compare by number, and finally flags stored
 * values the sheet no longer lists. A duplicate name or code in a sheet stops processing with an
 * exception, while unknown domains and blank codes are logged and skipped.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.Representations;
using NPOI.SS.UserModel;
using SelviTix.Modeler.Core.Properties;
using SelviTix.Modeler.Core.Framework;
using System.Linq;
using System.Collections.Generic;

namespace SelviTix.Modeler.Core.Readers
{
    public class DataDomainModsReader
    {
        /// <summary>
        /// Treats two codes as equal under the domain's type rules, so the set operation in Process
        /// matches "1" and "1.0" in a numeric domain.
        /// </summary>
        class DomainValueEqualityComparer : IEqualityComparer<string>
        {
            string _domainType;
            public DomainValueEqualityComparer(string domainType)
            {
                _domainType = domainType;
            }
            public bool Equals(string x, string y)
            {
                return ValueMatches(x, y, _domainType);
            }

            /// <summary>
            /// Every string gets the same hash, so Except cannot sort values into buckets and must
            /// call Equals for each pair. A normal string hash would keep "1" and "1.0" apart
            /// before Equals ever ran.
            /// </summary>
            public int GetHashCode(string obj)
            {
                return 0;
            }
        }



        /// <summary>
        /// For the four numeric domain types, with the type name compared ignoring case, both
        /// values are parsed as doubles and compared numerically: "5" and "5.00" match for "Long
        /// Integer". If either value fails to parse, or the type is anything else, the strings are
        /// compared exactly, so "abc" and "ABC" differ.
        /// </summary>
        static bool ValueMatches(string val1, string val2, string domainType)
        {
            switch (domainType.ToUpper())
            {
                case "DOUBLE":
                case "LONG INTEGER":
                case "FLOAT":
                case "SHORT INTEGER":
                    double v1;
                    double v2;
                    if (double.TryParse(val1, out v1) && double.TryParse(val2, out v2))
                    {
                        return v1 == v2;
                    }
                    break;
            }


            return val1 == val2;

        }

        public static void Process(ILogger logger, ref DBRep db, string excelPath, string domainsSheetName, string domainValSheetName)
        {
            IWorkbook wkbk = NPOIHelper.GetWorkbook(excelPath);


            // Keys are upper-cased domain names from the domains sheet. Each list collects the
            // codes that the values sheet gives for that domain; the lists serve the duplicate
            // check and the search for stored values the sheet dropped.
            Dictionary<string, List<string>> sheetEntries = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            ISheet sheetDomain = wkbk.GetSheet(domainsSheetName);
            List<DomainRep> domainList = db.Domains;

            // Row 0 is the header, so data starts at row 1. Empty rows and rows without a domain
            // name are skipped.
            for (int j = 1; j <= sheetDomain.LastRowNum; j++)
            {
                IRow row = sheetDomain.GetRow(j);
                if (row == null)
                {
                    continue;
                }

                string domainName = Utils.GetCellValue(row, "Domain Name", false);
                if (String.IsNullOrEmpty(domainName))
                {
                    continue;
                }

                string fieldType = Utils.GetCellValue(row, "Field Type", "Domain Type", false);
                string type = Utils.GetCellValue(row, "Type", true);

                string domainDesc = Utils.GetCellValue(row, "Domain Description", true);
                string sort = Utils.GetCellValue(row, "Sort", true);

                // Domains are matched by name ignoring case. An unmatched name creates a new
                // DomainRep, which is added to the list only after its row is fully read.
                DomainRep domain = domainList.FirstOrDefault(w => w.Name.ToUpper() == domainName.ToUpper());
                bool isNew = false;
                if (domain == null)
                {
                    domain = new DomainRep(domainName);
                    isNew = true;
                }
                Utils.ReadAbstractFields(sheetDomain, j, domain, isNew);
                // True only for a domain that is not new and not marked for deletion, read after
                // ReadAbstractFields. It is the first argument to every UpdateValue call for this
                // row.
                bool changed = domain.IsNew == false && domain.IsMarkedForDeletion == false;

                domain.Type.UpdateValue(changed, fieldType);
                if (domainDesc != null)
                    domain.Description.UpdateValue(changed, domainDesc);

                bool isCodedValue;
                // A blank Type cell keeps the domain's current kind. Otherwise only the exact text
                // "Range" makes it a range domain, and any other text, including "range", makes it
                // coded.
                if (type == null)
                {
                    isCodedValue = domain.IsCodedValue.Value;
                }
                else
                {
                    isCodedValue = type == "Range" ? false : true;
                    domain.IsCodedValue.UpdateValue(changed, isCodedValue);
                }


                if (!String.IsNullOrEmpty(sort))
                    domain.Sort = sort;

                if (!isCodedValue)
                {
                    // Min and max are written only when GetCellDoubleNullValue sets its flag for
                    // that cell, so an unflagged cell leaves the stored bound as it was.
                    bool minValueFlag;
                    double? minValue = Utils.GetCellDoubleNullValue(row, "Min Value", out minValueFlag);
                    bool maxValueFlag;
                    double? maxValue = Utils.GetCellDoubleNullValue(row, "Max Value", out maxValueFlag);
                    if (minValueFlag) domain.MinValue.UpdateValue(changed, minValue);
                    if (maxValueFlag) domain.MaxValue.UpdateValue(changed, maxValue);

                }

                // A second row naming the same domain, in any letter case, aborts the whole
                // import.
                if (!sheetEntries.ContainsKey(domain.Name.ToUpper()))
                    sheetEntries.Add(domain.Name.ToUpper(), new List<string>());
                else
                {
                    throw new System.Exception(domain.Name + " already is duplicated in the sheet " + domainsSheetName);
                }

                if (isNew)
                    domainList.Add(domain);
            }

            // Domains already in the model whose upper-cased name never appeared in the sheet are
            // flagged IsMissingFromTarget, unless they are already marked for deletion.
            var deletedDomains = domainList.Select(w => w.Name.ToUpper()).Except(sheetEntries.Keys);
            foreach (var deletedDomain in deletedDomains)
            {
                DomainRep domain = domainList.First(w => w.Name.ToUpper() == deletedDomain.ToUpper());
                if (domain.IsMarkedForDeletion == false)
                    domain.IsMissingFromTarget = true;
            }

            ISheet sheetCodedValues = wkbk.GetSheet(domainValSheetName);
            for (int j = 1; j <= sheetCodedValues.LastRowNum; j++)
            {
                string domainName = Utils.GetCellValue(sheetCodedValues, j, "Domain Name", false, false);
                if (String.IsNullOrEmpty(domainName))
                {
                    continue;
                }

                string domainVal = Utils.GetCellValue(sheetCodedValues, j, "Code", false, false);
                string domaiDesc = Utils.GetCellValue(sheetCodedValues, j, "Description", false, false);
                // A row with a description but no code is reported; a row with neither is passed
                // over without a message.
                if (String.IsNullOrEmpty(domainVal))
                {
                    if (!String.IsNullOrEmpty(domaiDesc))
                        logger.AddError(string.Format(Resources.ERR_SS_DOMAINVALDESC_BLANK, domaiDesc), null);
                    continue;
                }

                DomainRep domain = domainList.FirstOrDefault(w => w.Name.ToUpper() == domainName.ToUpper());
                if (domain == null)
                {
                    logger.AddError(string.Format(Resources.ERR_SS_DOMAIN_NOTFOUND, domainName, domainVal), null);
                    continue;
                }

                // Stored values are found with the domain's type rules, so a sheet code "2.0"
                // updates a stored "2" in a numeric domain instead of adding a second value.
                DomainValueRep domainVals = domain.Values.FirstOrDefault(w => ValueMatches(w.Value, domainVal, domain.Type.Value));
                bool isNew = false;
                if (domainVals == null)
                {

                    domainVals = new DomainValueRep(domainVal);
                    isNew = true;
                }

                Utils.ReadAbstractFields(sheetCodedValues, j, domainVals, isNew);

                Utils.SetChildProperties(domain, domainVals);
                // Codes are tracked only for domains listed in the domains sheet, and the same
                // code text given twice for one domain aborts the import.
                if (sheetEntries.ContainsKey(domainName.ToUpper()))
                {
                    if (!sheetEntries[domainName.ToUpper()].Contains(domainVal))
                        sheetEntries[domainName.ToUpper()].Add(domainVal);
                    else
                    {
                        throw new System.Exception(domainName.ToUpper() + ", " + domainVal.ToUpper() + " is duplicated in the sheet " + domainValSheetName);
                    }

                }
                bool changed = domainVals.IsNew == false && domainVals.IsMarkedForDeletion == false;


                domainVals.Description.UpdateValue(changed, domaiDesc);


                if (isNew)
                    domain.Values.Add(domainVals);
            }

            // Every key belongs to a domain in domainList, because new domains were added during
            // the first pass, so this lookup finds one. A stored value that matches no sheet code
            // under the type comparer is flagged IsMissingFromTarget unless it is marked for
            // deletion: a stored "7" with no "7" or "7.0" row is flagged.
            foreach (var domainName in sheetEntries.Keys)
            {
                DomainRep domain = domainList.FirstOrDefault(w => w.Name.ToUpper() == domainName.ToUpper());
                List<string> values = sheetEntries[domainName.ToUpper()];
                var missingVals = domain.Values.Select(w => w.Value).Except(values, new DomainValueEqualityComparer(domain.Type.Value));
                foreach (var val in missingVals)
                {
                    DomainValueRep domainVal = domain.Values.First(w => ValueMatches(w.Value, val, domain.Type.Value));
                    if (domainVal.IsMarkedForDeletion == false)
                        domainVal.IsMissingFromTarget = true;
                }
            }

        }

        /// <summary>
        /// Numeric cells are turned into text with ToString, and other cells return their trimmed
        /// string value. A missing cell gives an empty string.
        /// </summary>
        static string GetCellValue(IRow row, int cellIndex)
        {
            ICell cell = row.GetCell(cellIndex);
            if (cell != null)
            {
                if (cell.CellType == CellType.Numeric)
                {
                    return cell.NumericCellValue.ToString();
                }
                else
                {
                    return (cell.StringCellValue).ToString().Trim();
                }
            }
            return ("");
        }
    }
}
