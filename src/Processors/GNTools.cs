/*
 * Rebuilds the connectivity rules of the geometric networks in a geodatabase workspace from the
 * rule records held in a DBRep model. GetNetworks collects the networks of the workspace's feature
 * datasets. UpdateRules matches each network to a model network name, checks that the model's
 * feature classes and the classes its rules reference all appear in the network's class mapping,
 * and only then drops and re-adds the rules inside one edit operation. AddEdgeRules merges the
 * edge rule records that share a MasterKey into one rule, while AddJunctionRules turns each record
 * into its own rule. PythonStringBuilder is a small text builder that collapses runs of blank
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Readers;
using ESRI.ArcGIS.Geodatabase;

namespace SelviTix.Modeler.Core.Processors
{
    /// <summary>
    /// Functions used for updating the connectivity rules of GNs in workspaces
    /// </summary>
    internal class GNUpdatorFunctions
    {   
        /// <summary>
        /// Removes the edge and junction connectivity rules from each network that GetNetworks
        /// returns, without matching them against the model's network names and without opening an
        /// edit session here.
        /// </summary>
        public static void DropRules(ILogger logger, IWorkspace ws, DBRep db, string owner)
        {
            var fWSpace = (IFeatureWorkspace)ws;
            var networks = GetNetworks(ws);
            var gnNames = db.GeometricNetworks;

            foreach (var geoNetwork in networks)
            {
                DropRules(geoNetwork);
            }

        }

        /// <summary>
        /// Processes each network on its own: a network with no model name is skipped silently, and
        /// a class mismatch is logged and skips that network, so later networks are still handled.
        /// </summary>
        public static void UpdateRules(ILogger logger, IWorkspace ws, DBRep db, string owner)
        {
            var fWSpace = (IFeatureWorkspace)ws;
            var networks = GetNetworks(ws);
            var gnNames = db.GeometricNetworks;

            foreach (var geoNetwork in networks)
            {
                var networkName = Utils.UnqualifyName((IDataset)geoNetwork);

                // Both sides are upper-cased, so a model name "Water_Net" matches the network
                // "WATER_NET"; gnName keeps the model's spelling for the messages.
                var gnName = gnNames.FirstOrDefault(w => w.ToUpper() == networkName.ToUpper());
                if (gnName is null) 
                    continue;

                //find the network mappings
                var ocMappings = GeoNetReader.GetClassMapping(geoNetwork);

                //check if the right featureclasses are present
                var allTables = db.Tables.Where(w => !w.IsDeletedAnyWay 
                        && !(w.GeometricNetwork.Value is null) 
                        && w.GeometricNetwork.Value.ToUpper() == gnName.ToUpper()).Select(w => w.Name);
                // The mapping's keys are the class names the network knows, and its values are the
                // integer class IDs that the rule objects below are built from.
                var mappedTables = ocMappings.Select(w => w.Key);


                // These are model tables assigned to this network but absent from its mapping; any
                // such table stops the rebuild for this network.
                List<string> missingFCs = allTables.Except(mappedTables, StringComparer.OrdinalIgnoreCase).ToList();
                // Mapped names that the model doesn't list are only reported, and the rebuild
                // still goes ahead; names ending in "_JUNCTIONS" are left out of this check.
                List<string> excessFCs = mappedTables.Except(allTables, StringComparer.OrdinalIgnoreCase)
                                                .Where(w => !w.ToUpper().EndsWith("_JUNCTIONS")).ToList();

                if (missingFCs.Count > 0)
                {
                    logger.AddError(string.Format(Properties.Resources.ERR_GN_FC_MISSING
                            , gnName, string.Join(", ", missingFCs.ToArray())), null);

                    //skip readding of rules for this network
                    logger.AddMessage(string.Format(Properties.Resources.MSG_GN_SKIPPINGRULES , gnName));
                    continue;
                }
                
                if (excessFCs.Count > 0)
                {
                    logger.AddError(string.Format(Properties.Resources.ERR_GN_FC_EXTRA
                            , gnName, string.Join(", ", excessFCs.ToArray())), null);
                }

                //find the rules
                var edgeRules = db.GNEdgeRules.Where(w => !w.IsDeletedAnyWay && w.GeometricNetwork.ToUpper() == gnName.ToUpper());
                var juncRules = db.GNJunctionRules.Where(w => !w.IsDeletedAnyWay && w.GeometricNetwork.ToUpper() == gnName.ToUpper());

                var edgeRulesFromDB = db.GNEdgeRules.Select(w => w.GeometricNetwork).Distinct().ToList();
                var missingRulesFromDelete = db.GNEdgeRules.Where(w => w.IsDeletedAnyWay && w.IsNew == true).ToList();

                // Collects every class name that an edge rule uses; Union merges with the default,
                // case-sensitive comparer, while the Except below ignores case.
                var edgeRuleFCs = edgeRules.Select(w => w.FromEdgeFeatureClass)
                                .Union(edgeRules.Select(w => w.ToEdgeFeatureClass))
                                .Union(edgeRules.Select(w => w.JunctionFeatureClass))
                                .Distinct();

                var juncRuleFCs = juncRules.Select(w => w.EdgeFeatureClass)
                                .Union(juncRules.Select(w => w.JunctionFeatureClass)).Distinct();

                // A referenced class missing from the mapping would make the ocMappings lookups in
                // AddEdgeRules or AddJunctionRules throw, so such a network is rejected here,
                // before any rule is dropped.
                var missingEdgeRuleFCs = edgeRuleFCs.Except(mappedTables, StringComparer.OrdinalIgnoreCase);
                var missingJuncRuleFCs = juncRuleFCs.Except(mappedTables, StringComparer.OrdinalIgnoreCase);


                if (missingEdgeRuleFCs.Count() > 0)
                {
                    logger.AddError(string.Format(Properties.Resources.ERR_GN_EDGERULE_REF
                            , gnName, string.Join(",", missingEdgeRuleFCs.ToArray())), null);
                    //skip readding of rules for this network
                    logger.AddMessage(string.Format(Properties.Resources.MSG_GN_SKIPPINGRULES , gnName));
                    continue;
                }

                if (missingJuncRuleFCs.Count() > 0)
                {
                    logger.AddError(string.Format(Properties.Resources.ERR_GN_JUNCRULE_REF
                            , gnName, string.Join(",", missingJuncRuleFCs.ToArray())), null);
                    //skip readding of rules for this network
                    logger.AddMessage(string.Format(Properties.Resources.MSG_GN_SKIPPINGRULES , gnName));
                    continue;
                }

                //rebuild rules from db
                var workspace = (IWorkspaceEdit)((IDataset)geoNetwork).Workspace;
                if (!(workspace is null) && workspace is IWorkspaceEdit)
                {
                    // An edit session the caller already has open is left open.
                    var startedEditing = !workspace.IsBeingEdited();
                    if (startedEditing)
                    {
                        // Passing true starts the session with undo and redo enabled.
                        workspace.StartEditing(true);
                    }

                    // Dropping and re-adding happen inside one edit operation, so both steps are
                    // stopped and saved together by the calls below, or undone together on a failure.
                    workspace.StartEditOperation();
                    try
                    {
                        logger.AddMessage(Properties.Resources.MSG_GN_DROPPINGRULES);
                        //drop
                        DropRules(geoNetwork);
                        logger.AddMessage(Properties.Resources.MSG_GN_ADDINGEDGERULES);

                        //readd
                        logger.SetMaximum(edgeRules.Count());
                        AddEdgeRules(logger, geoNetwork, edgeRules, ocMappings);

                        logger.AddMessage(Properties.Resources.MSG_GN_ADDINGJUNCTIONRULES);
                        // AddJunctionRules resets the maximum to the number of junction records.
                        logger.SetMaximum(edgeRules.Count());
                        AddJunctionRules(logger, geoNetwork, juncRules, ocMappings);

                        workspace.StopEditOperation();
                    }
                    catch
                    {
                        // On any failure the operation is undone, and a session opened here is
                        // stopped without saving; the exception is then rethrown, leaving a
                        // caller's own session open for the caller to handle.
                        workspace.AbortEditOperation();
                        if (startedEditing)
                            workspace.StopEditing(false);
                        throw;
                    }

                    // Saves only a session this method opened; a caller's session stays open and
                    // unsaved.
                    if (startedEditing)
                        workspace.StopEditing(true);
                }
            }
        }

        /// <summary>
        /// Adds the edge rules parsed from the DB
        /// </summary>
        /// <param name="logger">The logger to write to</param>
        /// <param name="gn">The GeometricNetwork</param>
        /// <param name="edgeRules">The edge rules in DB</param>
        /// <param name="ocMappings">OC to FC mapping</param>
        private static void AddEdgeRules(ILogger logger, IGeometricNetwork gn, IEnumerable<EdgeRuleRep> edgeRules
                            ,Dictionary<string, int> ocMappings)
        {
            // Each distinct MasterKey, compared without case, becomes one EdgeConnectivityRule;
            // for example, three records keyed "A" with junction J1 subtypes 1 and 2 and junction
            // J2 subtype 0 give a single rule with three junction entries.
            var rulesInDB = edgeRules.Where(w => !w.IsDeletedAnyWay).Select(w => w.MasterKey).Distinct(StringComparer.OrdinalIgnoreCase);
            logger.SetMaximum(rulesInDB.Count());
            int index = 0;

            foreach (var distinctRule in rulesInDB)
            {
                index++;
                logger.SetValue(index);

                var ruleS = edgeRules.Where(w => string.Equals(w.MasterKey, distinctRule, StringComparison.OrdinalIgnoreCase));
                if (ruleS.Count() == 0) continue;

                // The from and to edge classes and subtypes come from the first record of the key
                // only; the other records add nothing but their junctions.
                var rule = ruleS.First();
                var junctionFCs = ruleS.Select(w => w.JunctionFeatureClass).Distinct(StringComparer.OrdinalIgnoreCase);

                var eRule = new EdgeConnectivityRuleClass();
                eRule.FromEdgeClassID = ocMappings[rule.FromEdgeFeatureClass];
                eRule.FromEdgeSubtypeCode = rule.FromEdgeSubtypeCode;
                eRule.ToEdgeClassID = ocMappings[rule.ToEdgeFeatureClass];
                eRule.ToEdgeSubtypeCode = rule.ToEdgeSubtypeCode;

                // Grouping by junction class looks up each class ID once; records flagged deleted
                // inside the group are skipped.
                foreach (var junctionFC in junctionFCs)
                {
                    var junctionOC = ocMappings[junctionFC];
                    var rulesForTheFC = ruleS.Where(w => string.Equals(w.JunctionFeatureClass, junctionFC, StringComparison.OrdinalIgnoreCase));
                    foreach (var ruleForTheFC in rulesForTheFC)
                    {
                        if (!ruleForTheFC.IsDeletedAnyWay)
                        {
                            eRule.AddJunction(junctionOC, ruleForTheFC.JunctionSubtypeCode);

                            // If several records of one key are marked default, the last one
                            // processed sets the rule's default junction.
                            if (ruleForTheFC.Default.Value)
                            {
                                eRule.DefaultJunctionClassID = ocMappings[junctionFC];
                                eRule.DefaultJunctionSubtypeCode = ruleForTheFC.JunctionSubtypeCode;
                            }
                        }
                    }
                }

                logger.AddMessage(string.Format(Properties.Resources.MSG_GN_EDGERULE_ADD, rule.FromEdgeFeatureClass, rule.FromEdgeSubtypeCode,
                                    rule.ToEdgeFeatureClass, rule.ToEdgeSubtypeCode));
                // The rule is added with all its junctions at once, after every record of the key
                // has been merged.
                gn.AddRule(eRule);
                logger.AddMessage(Properties.Resources.MSG_GN_EDGERULE_ADDED);
            }
        }

        private static void AddJunctionRules(ILogger logger, IGeometricNetwork gn, IEnumerable<JunctionRuleRep> juncRules
                                    , Dictionary<string, int> ocMappings)
        {
            // Progress counts every record, deleted ones included, even though deleted records add
            // no rule.
            logger.SetMaximum(juncRules.Count());
            int index = 0;

            foreach (var rule in juncRules)
            {
                index ++;
                logger.SetValue(index);

                if (!rule.IsDeletedAnyWay)
                {
                    // Each record gives one rule, which carries the minimum and maximum
                    // cardinality for both the edge side and the junction side.
                    var jRule = new JunctionConnectivityRuleClass();
                    jRule.EdgeClassID = ocMappings[rule.EdgeFeatureClass];
                    jRule.EdgeSubtypeCode = rule.EdgeSubtypeCode;
                    jRule.EdgeMaximumCardinality = rule.MaxE.Value;
                    jRule.EdgeMinimumCardinality = rule.MinE.Value;

                    jRule.JunctionClassID = ocMappings[rule.JunctionFeatureClass];
                    jRule.JunctionSubtypeCode = rule.JunctionSubtypeCode;
                    jRule.JunctionMaximumCardinality = rule.MaxJ.Value;
                    jRule.JunctionMinimumCardinality = rule.MinJ.Value;
                    jRule.DefaultJunction = rule.Default.Value;

                    logger.AddMessage(string.Format(Properties.Resources.MSG_GN_JUNCRULE_ADD , rule.EdgeFeatureClass, rule.EdgeSubtypeCode,
                                    rule.JunctionFeatureClass, rule.JunctionSubtypeCode));
                    gn.AddRule(jRule);
                }
            }
        }

        private static void DropRules(IGeometricNetwork geometricNetwork)
        {
            // A null network is a no-op.
            if (geometricNetwork != null)
            {
                try
                {
                    var rulesEnumerator = geometricNetwork.Rules;
                    if (rulesEnumerator != null)
                    {
                        rulesEnumerator.Reset();
                        var rule = rulesEnumerator.Next();
                        while (rule != null)
                        {
                            // Only edge and junction connectivity rules are removed; rules of any
                            // other type stay on the network.
                            if (rule is IEdgeConnectivityRule ||
                                rule is IJunctionConnectivityRule)
                            {
                                geometricNetwork.DeleteRule((IConnectivityRule)rule);
                            }

                            rule = rulesEnumerator.Next();
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <param name="geomNetwork">The geometric network</param>
        /// <param name="ocMappings">OC to FC mapping</param>
        /// <param name="rules">All the rules to search</param>
        /// <param name="ruleRep">The rule to be searched</param>
        private static void FindRule(IGeometricNetwork geomNetwork, Dictionary<string, int> ocMappings
                                    , IEnumerable<IEdgeConnectivityRule> rules, EdgeRuleRep ruleRep)
        {
            var fromFcOC = ocMappings[ruleRep.FromEdgeFeatureClass];
            var junctionOC = ocMappings[ruleRep.JunctionFeatureClass];
        }

        private static void DeleteRule(IGeometricNetwork geomNetwork, Dictionary<string, int> ocMappings
                                        , IEnumerable<IRule> rules, EdgeRuleRep ruleRep)
        {
            var edgeRules = rules.Where(w => w is IEdgeConnectivityRule).Select(w => w as IEdgeConnectivityRule);
        }

        /// <summary>
        /// Copies the network's rules into a list, stopping at the first null from Next, so callers
        /// can enumerate them more than once.
        /// </summary>
        private static IEnumerable<IRule> GetRules(IGeometricNetwork gn)
        {
            var rules = gn.Rules;
            rules.Reset();

            IRule rule = null;
            List<IRule> tempRules = new List<IRule>();
            while ((rule = rules.Next()) != null)
            {
                tempRules.Add(rule);
            }

            return tempRules;
        }

        private static IEnumerable<IGeometricNetwork> GetNetworks(IWorkspace ws)
        {
            // Only feature datasets are searched, because networks are reached through each
            // dataset as an INetworkCollection.
            IEnumDataset ds = ws.get_Datasets(esriDatasetType.esriDTFeatureDataset);
            ds.Reset();

            var ret = new List<IGeometricNetwork>();
            IDataset iDS = null;
            while ((iDS = ds.Next()) != null)
            {
                var net = (iDS as INetworkCollection);
                int index = 0;
                // Indexes run up from 0, and the first exception from get_GeometricNetwork ends
                // the loop for that dataset; a dataset whose first call throws adds no network.
                while (true)
                {
                    try
                    {
                        var geonet = net.get_GeometricNetwork(index);
                        ret.Add(geonet);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    index++;
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Wraps a StringBuilder so that blank lines never repeat: with Append("a"), two
    /// AppendBlankLine calls and Append("b"), the output is "a", one empty line, then "b".
    /// </summary>
    public class PythonStringBuilder
    {
        private StringBuilder _stringBuilder = new StringBuilder();
        /// <summary>
        /// Both appenders set this flag, and since it is public, setting it from outside decides
        /// whether the next AppendBlankLine writes anything.
        /// </summary>
        public bool lastLineBlank = false;

        public void AppendLine(string line)
        {
            // Every AppendLine clears the flag, even AppendLine(""), so AppendLine("") followed by
            // AppendBlankLine yields two empty lines.
            lastLineBlank = false;
            _stringBuilder.AppendLine(line);
        }

        public void AppendBlankLine()
        {
            if (!lastLineBlank)
            {
                _stringBuilder.AppendLine("");
                lastLineBlank = true;
            }
        }

        public override string ToString()
        {
            return _stringBuilder.ToString();
        }
    }
}
