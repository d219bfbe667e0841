namespace SelviTix.Modeler.Core.Errors
{
    /// <summary>
    /// A known error with what to do about it; ToString is the message shown to the user.
    /// </summary>
    public class EsriError
    {
        public int Id { get; set; }
        public string Resolution { get; set; }
        public string Notes { get; set; }
        public string Source { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Notes) ? Resolution : Resolution + " " + Notes;
        }
    }
}
