using DPE_Tool;

namespace CFRU_Tool
{
    /// <summary>
    /// The CFRU twin of DPETool: the same steps with CFRU's Builder and Inserter. It logs through
    /// Builder.LogMessage, which the caller sets.
    /// </summary>
    public static class CFRUTool
    {
        public static bool Build(string workingDirectory, string romPath, int offset, bool searchFreeSpace = false)
        {
            return DPETool.Build("CFRU", Builder.LogMessage, new Builder(workingDirectory), new Inserter(workingDirectory, offset, romPath), workingDirectory, offset, searchFreeSpace);
        }

        /// <summary>
        /// The clean is the same as DPE's.
        /// </summary>
        public static void CleanBuild(string workingDirectory)
        {
            DPETool.CleanBuild(workingDirectory);
        }
    }
}
