/*
 * Reads the connectivity rules of an ArcObjects geometric network into EdgeRuleRep and
 * JunctionRuleRep objects, naming every class by its unqualified dataset name. There are two
 * routes. GetEdgeRules and GetJunctionRules walk each simple and complex class of a kind, then
 * each of its subtypes, then the rules the network holds for that class and subtype. BuildAllRules
 * instead walks the network's full rule list once and resolves class IDs through GetIDMapping,
 * dropping rules that point outside the network. An edge rule expands into one EdgeRuleRep per
 * junction class and subtype it allows, and every value is set through UpdateValue with the flag
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using SelviTix.Modeler.Core.Representations;
using SelviTix.Modeler.Core.Framework;

namespace SelviTix.Modeler.Core.Readers
{
  /// <summary>
  /// Geometric Network Reader
  /// Notes: see http://edndoc.esri.com/arcobjects/9.2/ComponentHelp/esriGeoDatabase/IRule.htm
  /// </summary>
  public class GeoNetReader
  {
    /// <summary>
    /// The workspace argument is not kept; every other member is static.
    /// </summary>
    public GeoNetReader(IWorkspace ws)
    {
    }

    /// <summary>
    /// Simple junction classes are read first, then complex ones, all into one list. Each
    /// enumerator is reset before BuildJunctionRules walks it with Next.
    /// </summary>
    public static JunctionRuleRep[] GetJunctionRules(IGeometricNetwork geometricNetwork)
    {
      List<JunctionRuleRep> junctionRules = new List<JunctionRuleRep>();

      IEnumFeatureClass enumerator = geometricNetwork.get_ClassesByType(esriFeatureType.esriFTSimpleJunction); //IEnumFeatureClass
      enumerator.Reset();
      BuildJunctionRules(geometricNetwork, enumerator, junctionRules);

      enumerator = geometricNetwork.get_ClassesByType(esriFeatureType.esriFTComplexJunction); //simple and complex
      enumerator.Reset();
      BuildJunctionRules(geometricNetwork, enumerator, junctionRules);

      return junctionRules.ToArray();
    }


    /// <summary>
    /// Same pattern for edges: simple edge classes first, then complex ones, into one list.
    /// </summary>
    public static EdgeRuleRep[] GetEdgeRules(IGeometricNetwork geometricNetwork)
    {
      List<EdgeRuleRep> edgeRules = new List<EdgeRuleRep>();

      IEnumFeatureClass enumerator = geometricNetwork.get_ClassesByType(esriFeatureType.esriFTSimpleEdge); //IEnumFeatureClass
      enumerator.Reset();
      BuildEdgeRules(geometricNetwork, enumerator, edgeRules);

      enumerator = geometricNetwork.get_ClassesByType(esriFeatureType.esriFTComplexEdge);
      enumerator.Reset();
      BuildEdgeRules(geometricNetwork, enumerator, edgeRules);

      return edgeRules.ToArray();
    }

    /// <summary>
    /// Maps each class's unqualified name to its ObjectClassID, ignoring case. Two classes whose
    /// unqualified names are equal ignoring case would make Dictionary.Add throw.
    /// </summary>
    public static Dictionary<string, int> GetClassMapping(IGeometricNetwork gn)
    {
      Dictionary<string, int> nameMappings = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
      IFeatureClassContainer fcContainer = (IFeatureClassContainer)gn;
      int total = fcContainer.ClassCount;

      for (int i = 0; i < total; i++)
      {
        var fc = fcContainer.get_Class(i);
        nameMappings.Add(Utils.UnqualifyName((IDataset)fc), fc.ObjectClassID);
      }
      return nameMappings;
    }

    /// <summary>
    /// The reverse map, from ObjectClassID to unqualified name. BuildAllRules uses it to name the
    /// classes in each rule and to skip rules whose classes it does not contain.
    /// </summary>
    internal static Dictionary<int, string> GetIDMapping(IGeometricNetwork gn)
    {
      Dictionary<int, string> idMappings = new Dictionary<int, string>();
      IFeatureClassContainer fcContainer = (IFeatureClassContainer)gn;
      int total = fcContainer.ClassCount;

      for (int i = 0; i < total; i++)
      {
        var fc = fcContainer.get_Class(i);
        idMappings.Add(fc.ObjectClassID, Utils.UnqualifyName((IDataset)fc));
      }
      return idMappings;
    }

    #region private methods

    /// <summary>
    /// Reads every rule of the network once from its Rules enumeration, instead of class by class
    /// and subtype by subtype, and appends the edge and junction rules to the caller's lists.
    /// </summary>
    public static void BuildAllRules(IGeometricNetwork geometricNetwork, ILogger logger, List<EdgeRuleRep> edgeRules, List<JunctionRuleRep> junctionRules)
    {

      IEnumRule rs = geometricNetwork.Rules;
      IRule r = null;
      var _idMappings = GetIDMapping(geometricNetwork);
      string gnName = Utils.UnqualifyName((IDataset)geometricNetwork);


      while ((r = rs.Next()) != null)
      {
        if (r is IEdgeConnectivityRule)
        {

          IEdgeConnectivityRule rule = r as IEdgeConnectivityRule;
          var fcContainer = (IFeatureClassContainer)geometricNetwork.FeatureDataset;

          // An edge rule is dropped when either edge class is missing from the ID map. Its
          // junction classes are filtered the same way, one by one, in the helper.
          if (!_idMappings.ContainsKey(rule.FromEdgeClassID)) continue;
          string fromEdgeFC = _idMappings[rule.FromEdgeClassID];

          int fromEdgeST = rule.FromEdgeSubtypeCode;
          if (!_idMappings.ContainsKey(rule.ToEdgeClassID)) continue;
          string toEdgeFC = _idMappings[rule.ToEdgeClassID];
          int toEdgeST = rule.ToEdgeSubtypeCode;

          AddJunctionFeatureClassforEdgeRule(rule, logger, _idMappings, gnName, fromEdgeFC, fromEdgeST, toEdgeFC, toEdgeST, edgeRules);

        }
        else if (r is IJunctionConnectivityRule2)
        {

          IJunctionConnectivityRule2 rule = r as IJunctionConnectivityRule2;
          var fcContainer = (IFeatureClassContainer)geometricNetwork.FeatureDataset;

          if (!_idMappings.ContainsKey(rule.EdgeClassID)) continue;
          string edgeClass = _idMappings[rule.EdgeClassID];
          if (!_idMappings.ContainsKey(rule.JunctionClassID)) continue;
          string junctionClass = _idMappings[rule.JunctionClassID];
          int edgeSubtypeCode = rule.EdgeSubtypeCode;
          int junctSubtypeCode = rule.JunctionSubtypeCode;

          JunctionRuleRep junctRule = new JunctionRuleRep(gnName, junctionClass, junctSubtypeCode, edgeClass, edgeSubtypeCode);
          // MinE and MaxE take the rule's edge cardinality and MinJ and MaxJ its junction
          // cardinality.
          junctRule.MinE.UpdateValue(false, rule.EdgeMinimumCardinality);
          junctRule.MaxE.UpdateValue(false, rule.EdgeMaximumCardinality);
          junctRule.MinJ.UpdateValue(false, rule.JunctionMinimumCardinality);
          junctRule.MaxJ.UpdateValue(false, rule.JunctionMaximumCardinality);
          junctRule.Default.UpdateValue(false, rule.DefaultJunction);
          junctionRules.Add(junctRule);

        }
      }
    }

    /// <summary>
    /// For each class from the enumerator, walks its subtypes until Next returns an empty name. For
    /// each subtype it asks the network for the rules on that class and subtype.
    /// </summary>
    private static void BuildEdgeRules(IGeometricNetwork geometricNetwork, IEnumFeatureClass enumerator, List<EdgeRuleRep> ruleList)
    {
      IFeatureClass fc = enumerator.Next();
      string gnName = Utils.UnqualifyName((IDataset)geometricNetwork);

      while (fc != null)
      {
        string edgeFCName = Utils.UnqualifyName((IDataset)fc);
        IEnumSubtype enumSubtype = ((ISubtypes)fc).Subtypes;
        int subtype;
        string subtypeName = enumSubtype.Next(out subtype);

        while (!String.IsNullOrEmpty(subtypeName))
        {

          IEnumRule enumRule = geometricNetwork.get_RulesByClassAndSubtype(fc.FeatureClassID, subtype);
          IRule rule = enumRule.Next();

          while (rule != null)
          {
            // Only edge connectivity rules are handled here; other rule kinds returned for the
            // subtype are passed over.
            if (rule is IConnectivityRule && rule is IEdgeConnectivityRule)
            {

              IEdgeConnectivityRule edgeRule = rule as IEdgeConnectivityRule;
              var featureClassContainer = (IFeatureClassContainer)geometricNetwork.FeatureDataset;

              IFeatureClass juncFC = null;
              int juncSubtype = 0;
              // The rule is kept only where this class and subtype are its "from" end, so a rule
              // between two edge classes is read once; elsewhere juncFC stays null and it is skipped.
              if (edgeRule.FromEdgeClassID == fc.FeatureClassID && edgeRule.FromEdgeSubtypeCode == subtype) //junction after edge (ex: from service point to mainline)
              {
                juncFC = featureClassContainer.get_ClassByID(edgeRule.ToEdgeClassID);
                juncSubtype = edgeRule.ToEdgeSubtypeCode;
              }

              if (juncFC != null)
              {
                string juncFCName = Utils.UnqualifyName((IDataset)juncFC);
                // The current class and subtype fill the "from" slots and the other end fills the
                // "to" slots.
                AddJunctionFeatureClassforEdgeRule(edgeRule, featureClassContainer, gnName, edgeFCName, subtype, juncFCName, juncSubtype, ruleList);
              }
            }
            rule = enumRule.Next();
          }

          subtypeName = enumSubtype.Next(out subtype);
        }

        fc = enumerator.Next();
      }
    }


    /// <summary>
    /// Creates one EdgeRuleRep per junction class and subtype the rule allows, skipping junction
    /// classes missing from idMappings. A junction is the default only when both its class ID and
    /// its subtype equal the rule's defaults. For allowed junctions (12,1) and (12,2) with default
    /// (12,2), the first rep gets Default false and the second true.
    /// </summary>
    private static void AddJunctionFeatureClassforEdgeRule(IEdgeConnectivityRule edgeConnectivityRule, ILogger logger, Dictionary<int, string> idMappings, string gnName, string fromEdgeFC, int fromEdgeST, string toEdgeFC, int toEdgeST, List<EdgeRuleRep> ruleList)
    {
      //Save the associated junction fc and subtype
      for (int i = 0; i < edgeConnectivityRule.JunctionCount; i++)
      {
        if (!idMappings.ContainsKey(edgeConnectivityRule.get_JunctionClassID(i)))
        {
          continue;
        }
        string junctionFCName = idMappings[edgeConnectivityRule.get_JunctionClassID(i)];
        bool isDefault = edgeConnectivityRule.get_JunctionClassID(i) == edgeConnectivityRule.DefaultJunctionClassID && edgeConnectivityRule.get_JunctionSubtypeCode(i) == edgeConnectivityRule.DefaultJunctionSubtypeCode;

        EdgeRuleRep rule = new EdgeRuleRep(gnName, fromEdgeFC, fromEdgeST, toEdgeFC, toEdgeST, junctionFCName, edgeConnectivityRule.get_JunctionSubtypeCode(i));
        rule.Default.UpdateValue(false, isDefault);
        ruleList.Add(rule);
      }
    }
    /// <summary>
    /// Same expansion as the overload above, but junction names come from the feature dataset's
    /// class container by ID instead of the ID map, so no junction is skipped.
    /// </summary>
    private static void AddJunctionFeatureClassforEdgeRule(IEdgeConnectivityRule edgeConnectivityRule, IFeatureClassContainer featureClassContainer, string gnName, string fromEdgeFC, int fromEdgeST, string toEdgeFC, int toEdgeST, List<EdgeRuleRep> ruleList)
    {
      //Save the associated junction fc and subtype
      for (int i = 0; i < edgeConnectivityRule.JunctionCount; i++)
      {
        var junctionFC = featureClassContainer.get_ClassByID(edgeConnectivityRule.get_JunctionClassID(i));
        string junctionFCName = Utils.UnqualifyName((IDataset)junctionFC);
        bool isDefault = edgeConnectivityRule.get_JunctionClassID(i) == edgeConnectivityRule.DefaultJunctionClassID && edgeConnectivityRule.get_JunctionSubtypeCode(i) == edgeConnectivityRule.DefaultJunctionSubtypeCode;

        EdgeRuleRep rule = new EdgeRuleRep(gnName, fromEdgeFC, fromEdgeST, toEdgeFC, toEdgeST, junctionFCName, edgeConnectivityRule.get_JunctionSubtypeCode(i));
        rule.Default.UpdateValue(false, isDefault);
        ruleList.Add(rule);
      }
    }

    /// <summary>
    /// Builds the Junction Rules
    /// </summary>
    private static void BuildJunctionRules(IGeometricNetwork geometricNetwork, IEnumFeatureClass enumerator, List<JunctionRuleRep> ruleList)
    {
      // For each junction class and subtype, turns every junction connectivity rule on it into a
      // JunctionRuleRep. The rep names the junction first and the connected edge class and subtype
      // second, and carries the cardinalities and the default flag.
      string gnName = Utils.UnqualifyName((IDataset)geometricNetwork);
      for (IFeatureClass fc = enumerator.Next(); fc != null; fc = enumerator.Next())
      {
        string juncFC = Utils.UnqualifyName((IDataset)fc);
        IEnumSubtype enumSubtype = ((ISubtypes)fc).Subtypes;
        int subtype;
        string subtypeName =  enumSubtype.Next(out subtype);
        
        while (!String.IsNullOrEmpty(subtypeName))
        {

          IEnumRule enumRule = geometricNetwork.get_RulesByClassAndSubtype(fc.FeatureClassID, subtype);

          IRule rule =  enumRule.Next();
          while (rule != null)
          {
            if (rule is IConnectivityRule && rule is IJunctionConnectivityRule)
            {
              // The edge class name is looked up by ID through the feature dataset, not through
              // the ID map that BuildAllRules uses.
              IJunctionConnectivityRule2 junctRule = rule as IJunctionConnectivityRule2;
              var fcContainer = (IFeatureClassContainer)geometricNetwork.FeatureDataset;
              IFeatureClass edgeFC = fcContainer.get_ClassByID(junctRule.EdgeClassID);
              string edgeFCName = Utils.UnqualifyName((IDataset)edgeFC);

              JunctionRuleRep rulerep = new JunctionRuleRep(gnName, juncFC, subtype, edgeFCName, junctRule.EdgeSubtypeCode);
              rulerep.MinE.UpdateValue(false, junctRule.EdgeMinimumCardinality);
              rulerep.MaxE.UpdateValue(false, junctRule.EdgeMaximumCardinality);
              rulerep.MinJ.UpdateValue(false, junctRule.JunctionMinimumCardinality);
              rulerep.MaxJ.UpdateValue(false, junctRule.JunctionMaximumCardinality);
              rulerep.Default.UpdateValue(false, junctRule.DefaultJunction);





              ruleList.Add(rulerep);


            }
            rule = enumRule.Next();
          }

          subtypeName = enumSubtype.Next(out subtype);
        }
      }
    }
    #endregion

  }
}
