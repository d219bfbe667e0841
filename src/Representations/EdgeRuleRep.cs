/*
 * Describes one edge rule in a network: two edge classes with subtype codes and a junction class
 * with its subtype code. The rule's id and MasterKey are strings built by CreateKey, which orders
 * the two edges so that swapping from and to gives the same key.
 */
using SelviTix.Modeler.Core.Framework;
using System;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class EdgeRuleRep: MetadataRep<string>
    {
        /// <summary>
        /// The id is the full key including the junction. MasterKey leaves the junction out, so
        /// rules that differ only by junction share a MasterKey.
        /// </summary>
        public EdgeRuleRep(string gn, string fromEdgeFC, int fromEdgeST, string toEdgeFC, int toEdgeST, string junctionFC, int junctionST)
            : base(CreateKey(gn, fromEdgeFC, fromEdgeST, toEdgeFC, toEdgeST, junctionFC, junctionST))
        {
            FromEdgeFeatureClass = fromEdgeFC;
            FromEdgeSubtypeCode = fromEdgeST;
            ToEdgeFeatureClass = toEdgeFC;
            ToEdgeSubtypeCode = toEdgeST;
            JunctionFeatureClass = junctionFC;
            JunctionSubtypeCode = junctionST;
            Default = new BoolValue();
            GeometricNetwork = gn;
            MasterKey = CreateKey(gn, fromEdgeFC, fromEdgeST, toEdgeFC, toEdgeST);
        }

        //where order of edges doesn't matter
        public static string CreateKey(string gn, string fromEdgeFC, int fromEdgeST, string toEdgeFC, int toEdgeST)
        {
            // Each edge becomes class name plus subtype code. The smaller string under
            // string.Compare goes first, and the parts are joined with no separator. Example: gn
            // "N", from "Main",3 and to "Lat",1 give "Main3" and "Lat1", so the key is
            // "NLat1Main3" in either direction. If both strings are equal, the key is simply that
            // string repeated.
            string val = fromEdgeFC + fromEdgeST.ToString();
            string val2 = toEdgeFC + toEdgeST.ToString();
            return gn +
                (string.Compare(val, val2) < 0 ? val : val2) + (string.Compare(val, val2) < 0 ? val2 : val);
        }

        /// <summary>
        /// This builds the same edge part as the overload above and appends the junction class and
        /// subtype, for example "NLat1Main3Valve2".
        /// </summary>
        public static string CreateKey(string gn, string fromEdgeFC, int fromEdgeST, string toEdgeFC, int toEdgeST, string junctionFC, int junctionST)
        {
            string val = fromEdgeFC + fromEdgeST.ToString();
            string val2 = toEdgeFC + toEdgeST.ToString();
            return gn +
                (string.Compare(val, val2) < 0 ? val : val2) + (string.Compare(val, val2) < 0 ? val2 : val) + junctionFC + junctionST.ToString();
        }

        public string GeometricNetwork { get; private set; }
        public string FromEdgeFeatureClass { get; private set; }
        public int FromEdgeSubtypeCode { get; private set; }
        public string ToEdgeFeatureClass { get; private set; }
        public int ToEdgeSubtypeCode { get; private set; }
        public string JunctionFeatureClass { get; private set; }
        public int JunctionSubtypeCode { get; private set; }
        public BoolValue Default { get; private set; }
        public string MasterKey { get; private set; }
    }
}
