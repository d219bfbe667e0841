namespace SelviTix.GeoDataModeler.PythonSupport.SimpleObjects
{
    /// <summary>
    /// Annotation Class class use to easily map the necessary values for a python script.
    /// </summary>
    public class SimpleAnnoClassProps
    {
        /// <summary>
        /// Each property is a plain value that a script can read without ArcObjects types.
        /// </summary>
        public string ClassName { get; set; }
        public int Index { get; set; }
        public bool CreateUnplacedElements { get; set; }
        public string WhereClause { get; set; }
        public int SymbolId { get; set; }
        public string Expression { get; set; }
        public string Parser { get; set; }
        public string FontName { get; set; }
        public double FontSize { get; set; }
        /// <summary>
        /// Colour is kept as a string; its format is left to the script that reads it.
        /// </summary>
        public string FontColor { get; set; }
        public double HaloSize { get; set; }
        public bool Maplex { get; set; }
        public bool PlaceOverlappingLabels { get; set; }
    }
}
