namespace CFRU_Tool
{
    /// <summary>
    /// CFRU is inserted as DPE is.
    /// </summary>
    public class Inserter : DPE_Tool.Inserter
    {
        public Inserter(string workingDirectory, int offset, string romPath) : base(workingDirectory, offset, romPath)
        {
        }
    }
}
