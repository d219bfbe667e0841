using System.Collections.Generic;

namespace SelviTix.Modeler.Core
{
    /// <summary>
    /// What an output processor reports back: success or failure and the files it wrote.
    /// </summary>
    public class OutputProcessorResult
    {
        public ProcessorResult Result { get; set; }
        public List<OutputFile> OutputFiles { get; set; } = new List<OutputFile>();
    }

    public class OutputFile
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
