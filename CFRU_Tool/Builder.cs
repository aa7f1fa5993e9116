namespace CFRU_Tool
{
    /// <summary>
    /// The DPE builder with CFRU's string converter and without the TM and tutor tables.
    /// </summary>
    public class Builder : DPE_Tool.Builder
    {
        public Builder(string workingDirectory) : base(workingDirectory)
        {
        }

        protected override void BuildTables()
        {
        }

        protected override void ConvertString(string fileName)
        {
            new StringConverter(workingDirectory).ConvertFile(fileName);
        }
    }
}
