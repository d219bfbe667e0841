// Stand-in for ESRI ArcObjects (display): colours, text symbols with a halo mask, and the symbol
// collection of an annotation class. A colour's RGB int packs red in the low byte
// (red + green*256 + blue*65536); the store file writes it as "R,G,B".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using stdole;

namespace ESRI.ArcGIS.Display
{
    public enum esriMaskStyle { esriMSNone, esriMSHalo }

    public interface IColor { int RGB { get; set; } }
    public interface IRgbColor : IColor { }
    public interface ISymbol { }
    public interface IMask { esriMaskStyle MaskStyle { get; set; } double MaskSize { get; set; } }
    public interface ITextSymbol : ISymbol { IFontDisp Font { get; set; } double Size { get; set; } IColor Color { get; set; } }
    public interface ISymbolIdentifier { int ID { get; } }
    public interface ISymbolIdentifier2 : ISymbolIdentifier { }
    public interface ISymbolCollection
    {
        void Reset();
        ISymbolIdentifier Next();
        ISymbol get_Symbol(int id);
        void Replace(int id, ISymbol symbol);
    }
    public interface ISymbolCollection2 : ISymbolCollection
    {
        void set_Symbol(int id, ISymbol symbol);
        void RenameSymbol(int id, string name);
        void AddSymbol(ISymbol symbol, string name, out ISymbolIdentifier2 identifier);
    }

    public class RgbColorClass : IRgbColor
    {
        /// <summary>
        /// RGB is a bare stored integer here and accepts any value unchecked; this stub has no Red,
        /// Green and Blue properties, which ArcObjects' RgbColor keeps in step with RGB.
        /// </summary>
        public int RGB { get; set; }
    }

    /// <summary>A text symbol: font, size, colour and halo mask.</summary>
    internal class TextSymbol : ITextSymbol, ISymbol, IMask
    {
        public IFontDisp Font { get; set; } = new StdFont();
        public double Size { get; set; } = 8;
        public IColor Color { get; set; } = new RgbColorClass();
        public esriMaskStyle MaskStyle { get; set; } = esriMaskStyle.esriMSNone;
        public double MaskSize { get; set; }

        internal TextSymbol Clone()
        {
            var c = (TextSymbol)MemberwiseClone();
            c.Font = new StdFont { Name = Font?.Name ?? "", Size = Font?.Size ?? 0m };
            c.Color = new RgbColorClass { RGB = Color?.RGB ?? 0 };
            return c;
        }

        internal static TextSymbol From(ISymbol symbol)
        {
            if (symbol is TextSymbol t) return t;
            throw new COMException("stand-in: only text symbols can be stored in an annotation symbol collection");
        }
    }

    internal class SymbolIdentifier : ISymbolIdentifier2
    {
        internal SymbolIdentifier(int id) { ID = id; }
        public int ID { get; }
    }

    /// <summary>One stored symbol: its id, name and text symbol.</summary>
    internal class SymbolEntry
    {
        internal int Id;
        internal string Name = "";
        internal TextSymbol Symbol = new TextSymbol();
        internal SymbolEntry Clone() => new SymbolEntry { Id = Id, Name = Name, Symbol = Symbol.Clone() };
    }

    public class SymbolCollectionClass : ISymbolCollection2
    {
        internal readonly List<SymbolEntry> Entries;
        private int _next;

        public SymbolCollectionClass() { Entries = new List<SymbolEntry>(); }
        internal SymbolCollectionClass(IEnumerable<SymbolEntry> entries) { Entries = entries.Select(e => e.Clone()).ToList(); }

        private SymbolEntry Find(int id) => Entries.FirstOrDefault(e => e.Id == id);
        private SymbolEntry Get(int id) => Find(id) ?? throw new COMException("stand-in: no symbol with id " + id + " in the symbol collection");

        public void Reset() { _next = 0; }
        public ISymbolIdentifier Next() => _next < Entries.Count ? new SymbolIdentifier(Entries[_next++].Id) : null;
        public ISymbol get_Symbol(int id) => Get(id).Symbol;
        public void Replace(int id, ISymbol symbol) { Get(id).Symbol = TextSymbol.From(symbol); }

        public void set_Symbol(int id, ISymbol symbol)
        {
            var e = Find(id);
            if (e == null) Entries.Add(new SymbolEntry { Id = id, Symbol = TextSymbol.From(symbol) });
            else e.Symbol = TextSymbol.From(symbol);
        }

        public void RenameSymbol(int id, string name) { Get(id).Name = name ?? ""; }

        public void AddSymbol(ISymbol symbol, string name, out ISymbolIdentifier2 identifier)
        {
            int id = Entries.Count == 0 ? 0 : Entries.Max(e => e.Id) + 1;
            Entries.Add(new SymbolEntry { Id = id, Name = name ?? "", Symbol = TextSymbol.From(symbol) });
            identifier = new SymbolIdentifier(id);
        }
    }
}
