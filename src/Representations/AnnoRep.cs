/*
 * Represents one annotation table, built on BaseTableRep. It holds settings in value wrappers plus
 * two lists: symbols, identified by integer id, and classes. AddSymbols reconciles the symbol list
 * against a set of ids. It adds ids that are not yet present and flags missing ones instead of
 * removing them.
 */
using SelviTix.Modeler.Core.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelviTix.Modeler.Core.Representations
{
    [Serializable()]
    public class AnnoRep : BaseTableRep
    {
        List<AnnoSymbolRep> _symbols = new List<AnnoSymbolRep>();
        List<AnnoClassRep> _classes = new List<AnnoClassRep>();

        /// <summary>
        /// The defaults are Units "Feet", ReferenceScale 1200 and every flag false. Owner stays
        /// null until a caller sets it.
        /// </summary>
        public AnnoRep(string name)
            : base(name)
        {
            Units = "Feet";
            FeatureClass = new StringNoCaseValue();
            RequireSymbolToBeSelected = new BoolValue(false);
            CreateWhenFeaturesAdded = new BoolValue(false);
            UpdateWhenShapeModified = new BoolValue(false);
            EditorTracking = new BoolValue(false);
            ReferenceScale = new DoubleValue(1200);
        }

        public string Owner { get; set; }
        public StringNoCaseValue FeatureClass { get; private set; }
        public BoolValue RequireSymbolToBeSelected { get; private set; }
        public BoolValue CreateWhenFeaturesAdded { get; private set; }
        public BoolValue UpdateWhenShapeModified { get; private set; }
        public BoolValue EditorTracking { get; private set; }
        public DoubleValue ReferenceScale { get; set; }
        public string Units { get; set; }

        /// <summary>
        /// Reconciles by id using set differences, and symbols already in both sets are left
        /// untouched. Example: existing ids {1,2,3} and symbols {2,3,4} flag 1 as
        /// IsMissingFromTarget and add 4. The new 4 gets IsNew = true only when baseRead is false.
        /// Except yields each id once, so a duplicate id in symbols adds only one entry.
        /// </summary>
        public void AddSymbols(Int32[] symbols, bool baseRead)
        {
            var deletedSymbols = _symbols.Select(w => w.SymbolID).Except(symbols);
            foreach (int deletedSymbol in deletedSymbols)
                _symbols.First(w => w.SymbolID == deletedSymbol).IsMissingFromTarget = true;

            var addedSymbols = symbols.Except(_symbols.Select(w => w.SymbolID));
            foreach (int addedSymbol in addedSymbols)
            {
                AnnoSymbolRep symbol = new AnnoSymbolRep(addedSymbol);
                symbol.IsNew = (!baseRead);
                _symbols.Add(symbol);
            }
        }

        /// <summary>
        /// The setter replaces the whole list, and later AddSymbols calls work on the new list.
        /// </summary>
        public List<AnnoSymbolRep> Symbols
        {
            get { return _symbols; }
            set { _symbols = value; }
        }

        public List<AnnoClassRep> Classes
        {
            get { return _classes; }
            set { _classes = value; }
        }

    }
}
