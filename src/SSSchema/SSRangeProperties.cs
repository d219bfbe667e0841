namespace SelviTix.Modeler.Core.SSSchema
{
    /// <summary>
    /// The sheet and column whose values a range validation offers.
    /// </summary>
    public class SSRangeProperties
    {
        public string RangeSheet { get; set; }
        public string RangeField { get; set; }
    }
}
