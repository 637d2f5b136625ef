using System;

namespace FTSWTool
{
    /// <summary>
    /// One display language: its id (also the help folder name), its column in the string table,
    /// and its names.
    /// </summary>
    class LanguageInfo
    {
#region Members
        public String languageId = String.Empty;
        public int columnNo = 0;
        public String nativeName = String.Empty;
        public String englishName = String.Empty;
#endregion /* Members */
    }
}
