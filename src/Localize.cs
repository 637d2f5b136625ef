/*
 * Provides translated UI strings and per-language help documents from embedded resources, through
 * one shared instance that a static field initializer creates. The constructor fills a fixed table
 * of eight languages, picks one by matching the Windows culture's English name, and parses a
 * tab-separated resource into a key-to-text dictionary for that language's column. The static
 * GetString and SetLanguageId methods forward to that instance; a language switch replaces the
 * dictionary and current language only when parsing yields entries. Help and trademarks paths come
 * from the current language, and InitializeHelpFilesForFirstAppLaunch writes any missing files
 * from resources into folders under the startup directory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using FTSWTool.Properties;


namespace FTSWTool
{
  /// <summary>
  /// A singleton: the constructor is private, so callers reach the one instance through GetInstance
  /// or the static SetLanguageId and GetString helpers.
  /// </summary>
  class Localize
  {
    /* Preserve the language Id. */
    private readonly String LANGID_ENU = "ENU";
    private readonly String LANGID_FRA = "FRA";
    private readonly String LANGID_DEU = "DEU";
    private readonly String LANGID_ESP = "ESP";
    private readonly String LANGID_RUS = "RUS";
    private readonly String LANGID_SVE = "SVE";
    private readonly String LANGID_CSY = "CSY";
    private readonly String LANGID_JPN = "JPN";
    
    /* Preserve the column number in the localize file. */
    private readonly int COLUMNNO_ENU = 3;
    private readonly int COLUMNNO_FRA = 4;
    private readonly int COLUMNNO_DEU = 5;
    private readonly int COLUMNNO_ESP = 6;
    private readonly int COLUMNNO_RUS = 7;
    private readonly int COLUMNNO_SVE = 8;
    private readonly int COLUMNNO_CSY = 9;
    /// <summary>
    /// Column 0 of each resource line holds the key, and no language here reads column 1; Japanese
    /// sits in column 2, ahead of English in column 3, so column order does not follow this list's
    /// order.
    /// </summary>
    private readonly int COLUMNNO_JPN = 2;
    
    /* Preserve the native language name. */
    private readonly String NATIVENAME_ENU = "English";
    private readonly String NATIVENAME_FRA = "Français";
    private readonly String NATIVENAME_DEU = "Deutsch";
    private readonly String NATIVENAME_ESP = "Español";
    private readonly String NATIVENAME_RUS = "Русский";
    private readonly String NATIVENAME_SVE = "Svenska";
    private readonly String NATIVENAME_CSY = "Čeština";
    private readonly String NATIVENAME_JPN = "日本語";
    
    /* Preserve the english name. */
    private readonly String ENUNAME_ENU = "English";
    /// <summary>
    /// GetSystemLanguage matches these names as substrings of the culture's English name, so
    /// "French (France)" selects FRA and "Swedish (Sweden)" matches the "Sweden" entry.
    /// </summary>
    private readonly String ENUNAME_FRA = "French";
    private readonly String ENUNAME_DEU = "German";
    private readonly String ENUNAME_ESP = "Spanish";
    private readonly String ENUNAME_RUS = "Russian";
    private readonly String ENUNAME_SVE = "Sweden";
    private readonly String ENUNAME_CSY = "Czech";
    private readonly String ENUNAME_JPN = "Japanese";
    
    /* Preserve the help file name. */
    private readonly String HELPROOTDIRNAME = "i18n";
    /// <summary>
    /// Every language folder uses the same three file names; only the folder named after the
    /// language Id tells the copies apart.
    /// </summary>
    private readonly String HELP_FILENAME = "Foot Switch Configuration Tool Help.pdf";
    private readonly String HELPADMIN_FILENAME = "Foot Switch Configuration Tool Help_admin.pdf";
    private readonly String TRADEMARKS_FILENAME = "Trademarks.txt";
    
    /* Preserve the not found string. */
    private readonly String NOTFOUNDSTRING = "(NG)";
    
    /* Preserve the class name. */
    private static readonly String className = "Localize";

    /// <summary>
    /// Static initializers run in declaration order, so className above already holds its value
    /// when this constructor builds its log text.
    /// </summary>
    private static Localize instance = new Localize();

    /// <summary>
    /// List order matters: GetSystemLanguage takes the first substring match, and
    /// GetNativeLanguageNameList returns names in this order.
    /// </summary>
    private List<LanguageInfo> langInfoList = new List<LanguageInfo>();
    /// <summary>
    /// Starts empty, so GetLocalizedString returns the not-found marker until a parse succeeds; a
    /// later parse replaces the whole dictionary and does not merge into it.
    /// </summary>
    private Dictionary<String, String> localizedDic = new Dictionary<String, String>();
    
    /// <summary>
    /// Updated by this class only after a successful dictionary build, so it can differ from the
    /// language last requested through SetLanguageId.
    /// </summary>
    public String languageId = String.Empty;

    private Localize()
    {
      // Set before parsing so the instance still has a valid language, and English help paths, if
      // the dictionary build below fails and returns early.
      this.languageId = LANGID_ENU;

      // Must run before GetSystemLanguage and CreateLocalizedDictionary, because both search
      // langInfoList.
      CreateLanguageInfoList();

      // Create localized dictionary.
      CreateLocalizedDictionary(GetSystemLanguage());
    }


    /// <summary>
    /// Decodes one cell after the parser has split the raw bytes. Splitting on tab and CR bytes
    /// cannot cut a multi-byte UTF-8 character, since every byte inside such a sequence is 0x80 or
    /// higher.
    /// </summary>
    private String GetUTF8StringFromBuffer(byte[] srcBuf, long srcOffset, long length)
    {
        byte[] bytes = new byte[length];
        Array.Copy(srcBuf, srcOffset, bytes, 0, length);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }
    
    private String GetSystemLanguage()
    {
        String methodName = String.Format("({0}:{1})", Localize.className, MethodBase.GetCurrentMethod().Name);
        DebugLog.TraceDbg(methodName);
        
        String languageId = LANGID_ENU; // default.
        
        // The culture's English name includes the region, e.g. "German (Germany)", so a substring
        // test finds the language name inside it. If no entry matches, the ENU default stays.
        String engName = Application.CurrentCulture.EnglishName;
        DebugLog.TraceDbg(String.Format("{0} engName={1}", methodName, engName));
        foreach (LanguageInfo info in langInfoList)  {
            if (engName.IndexOf(info.englishName) >= 0) {
                languageId = info.languageId;
                break;
            }
        }
        
        return languageId;
    }
    

    private void AddLanguageInfo(String languageId, int columnNo, String nativeName, String englishName)
    {
        LanguageInfo info = new LanguageInfo();
        info.languageId = languageId;
        info.columnNo = columnNo;
        info.nativeName = nativeName;
        info.englishName = englishName;
        
        langInfoList.Add(info);
    }
    
    private void CreateLanguageInfoList()
    {
        String methodName = String.Format("({0}:{1})", Localize.className, MethodBase.GetCurrentMethod().Name);
        DebugLog.TraceDbg(methodName);

        AddLanguageInfo(this.LANGID_ENU, this.COLUMNNO_ENU, this.NATIVENAME_ENU, this.ENUNAME_ENU);
        AddLanguageInfo(this.LANGID_FRA, this.COLUMNNO_FRA, this.NATIVENAME_FRA, this.ENUNAME_FRA);
        AddLanguageInfo(this.LANGID_DEU, this.COLUMNNO_DEU, this.NATIVENAME_DEU, this.ENUNAME_DEU);
        AddLanguageInfo(this.LANGID_ESP, this.COLUMNNO_ESP, this.NATIVENAME_ESP, this.ENUNAME_ESP);
        AddLanguageInfo(this.LANGID_RUS, this.COLUMNNO_RUS, this.NATIVENAME_RUS, this.ENUNAME_RUS);
        AddLanguageInfo(this.LANGID_SVE, this.COLUMNNO_SVE, this.NATIVENAME_SVE, this.ENUNAME_SVE);
        AddLanguageInfo(this.LANGID_CSY, this.COLUMNNO_CSY, this.NATIVENAME_CSY, this.ENUNAME_CSY);
        AddLanguageInfo(this.LANGID_JPN, this.COLUMNNO_JPN, this.NATIVENAME_JPN, this.ENUNAME_JPN);
    }
    
    /// <summary>
    /// Linear search for the entry whose Id equals the current languageId.
    /// </summary>
    private LanguageInfo GetCurrentLanguageInfo()
    {
        LanguageInfo info = null;
        int i = 0;
        for (; i < langInfoList.Count; i++)  {
            info = langInfoList[i];
            if (this.languageId == info.languageId) {
                break;
            }
        }
        
        // After a full pass without a match, info still holds the last entry, so the loop counter
        // decides whether a match was found.
        if (i >= langInfoList.Count) {
            return null;
        }
        
        return info;
    }
    
    /// <summary>
    /// Gives &lt;startup dir&gt;\i18n\&lt;languageId&gt;, or just &lt;startup dir&gt;\i18n when the
    /// current Id is not in the table.
    /// </summary>
    private String GetCurrentHelpDirPath()
    {
        String helpDirPath = Path.Combine(Application.StartupPath, this.HELPROOTDIRNAME);
        
        LanguageInfo info = GetCurrentLanguageInfo();
        if (info != null) {
            helpDirPath = Path.Combine(helpDirPath, info.languageId);
        }
        
        return helpDirPath;
    }

    /// <summary>
    /// Parses the embedded table one cell at a time. Cells end at a tab or CR, and a CR followed by
    /// LF ends the line. The first two lines are skipped, column 0 supplies the key and the
    /// language's column supplies the value. On any early return the previous dictionary and
    /// languageId stay in place.
    /// </summary>
    public void CreateLocalizedDictionary(String languageId)
    {
      String methodName = String.Format("({0}:{1})", Localize.className, MethodBase.GetCurrentMethod().Name);
      DebugLog.TraceDbg(String.Format("{0} languageId={1}", methodName, languageId));

      if (languageId.Length <= 0) {
        DebugLog.TraceErr(String.Format("{0} Invalid languageId", methodName));

        return;
      }

      // The Id must match a table entry exactly, since the entry supplies the column to read.
      LanguageInfo langInfo = GetLanguageInfoWithLanguageId(languageId);
      if (langInfo == null) {
        DebugLog.TraceErr(String.Format("{0} Failed to get language info", methodName));
        
        return;
      }
            
      byte[] localizeStrings = Resources.localizeStrings;
      if (localizeStrings.Length <= 0) {
        DebugLog.TraceErr(String.Format("{0} Failed to read localize file", methodName));
        
        return;
      }

      long offset;
      long copyOffset;
      int sameLineLen;
      int sameLineColumnNo;
      int readLine;
      int columnNo;
      String keyString;
      String valueString;
      Dictionary<String, String> dic;

      offset = 0;
      copyOffset = 0;
      sameLineLen = 0;
      sameLineColumnNo= 0;
      readLine = 0;
      columnNo = langInfo.columnNo;
      keyString = String.Empty;
      valueString = String.Empty;
      dic = new Dictionary<String, String>();

      while (offset < localizeStrings.Length) {
        copyOffset =offset;
        sameLineLen = 0;

        // Counts the cell's bytes up to the next tab or CR. The scan expects every cell, the last
        // one included, to be closed by one of these bytes.
        for (; localizeStrings[offset] != '\x0009' && localizeStrings[offset] != '\x000D'; offset++) {
          sameLineLen++;
        }
        // Steps past the delimiter, so offset-1 below points at the tab or CR that closed this
        // cell.
        offset++;

        if (readLine >= 2) {
          // Column 0 always comes first on a line, so the key is set before the value column is
          // reached.
          if (sameLineColumnNo == 0) {
            keyString = GetUTF8StringFromBuffer(localizeStrings, copyOffset, sameLineLen);
          }

          // Example with columnNo 3: for the line "OK_ID<tab>a<tab>b<tab>\"Done %@\"<CR><LF>", the
          // key is OK_ID and the value is the fourth cell. Lines with an empty key or an empty
          // value cell add nothing.
          if (sameLineColumnNo == columnNo) {
            if (keyString.Length > 0) {
              valueString = GetUTF8StringFromBuffer(localizeStrings, copyOffset, sameLineLen);
              if (valueString.Length > 0) {
                // A literal backslash-n written in the table becomes a real line break.
                valueString = valueString.Replace(@"\n", Environment.NewLine);

                // Turns the "%@" placeholder into a String.Format slot, so "\"Done %@\"" becomes
                // "\"Done {0}\"".
                valueString = valueString.Replace(@"%@", @"{0}");

                // Quotes are trimmed after the replacements, so "\"Done {0}\"" ends as "Done {0}".
                // Only leading and trailing quotes go; inner ones stay.
                valueString = valueString.Trim(new Char[]{'"'});

                // Dictionary.Add throws ArgumentException on a repeated key, and that exception
                // leaves this method.
                dic.Add(keyString, valueString);
              }
            }
          }
        }

        // Counted for every cell, so a CR that is not followed by LF acts as a plain column
        // separator.
        sameLineColumnNo++;
        
        // Only a CR followed by LF starts a new line. It resets the column counter and the key, so
        // a key never carries over to the next line.
        if ((localizeStrings[offset-1] == '\x000D') && (localizeStrings[offset] == '\x000A')) {
          offset++;
          
          sameLineColumnNo = 0;
          readLine++;
          keyString = String.Empty;
          valueString = String.Empty;

          // Column 0 is the key column, so a language mapped to it has no text column, and parsing
          // stops with the current dictionary unchanged.
          if ((readLine >= 2) && (columnNo == 0)) {
            DebugLog.TraceErr(String.Format("{0} Not found this language Id, {1}", methodName, languageId));
            
            return;
          }
        }
      }

      // An empty result keeps the previous dictionary, so a bad language never leaves the UI
      // without strings.
      if (dic.Count <= 0) {
        DebugLog.TraceErr(String.Format("{0} Failed to create localized dictionary", methodName));
        
        return;
      }

      // Both fields change together and only on success, which keeps help paths in step with the
      // strings shown.
      this.localizedDic = dic;
      this.languageId = languageId;
    }
    
    /// <summary>
    /// Returns the text for id, or the "(NG)" marker when the dictionary is empty, the key is
    /// missing or its text is empty.
    /// </summary>
    public String GetLocalizedString(String id)
    {
        String resultString = String.Empty;
    
        if (this.localizedDic.Count > 0) {
            // TryGetValue sets resultString to null on a miss, which the check below turns into
            // the marker.
            this.localizedDic.TryGetValue(id, out resultString);
        }
        if ((resultString == null) || (resultString.Length <= 0)) {
            resultString = NOTFOUNDSTRING;
        }
        
        return resultString;
    }
    
    /// <summary>
    /// The names come in table order, so a caller can map a selected name back to its entry with
    /// GetLanguageInfoWithNativeName.
    /// </summary>
    public List<String> GetNativeLanguageNameList()
    {
        List<String> resultList = new  List<String>();
        
        foreach (LanguageInfo info in langInfoList)  {
            resultList.Add(info.nativeName);
        }
        
        return resultList;
    }
    
    /// <summary>
    /// Exact, case-sensitive match on the Id; returns null when none matches. The returned object
    /// is the list's own entry, so changing it changes the table.
    /// </summary>
    public LanguageInfo GetLanguageInfoWithLanguageId(String languageId)
    {
        LanguageInfo info = null;
        int i = 0;
        for (; i < langInfoList.Count; i++)  {
            info = langInfoList[i];
            if (languageId == info.languageId) {
                break;
            }
        }
        
        // Same end-of-loop test as GetCurrentLanguageInfo: without it, a miss would return the
        // last entry.
        if (i >= langInfoList.Count) {
            return null;
        }
        
        return info;

    }
        
    /// <summary>
    /// Exact match on the native name; returns null when none matches.
    /// </summary>
    public LanguageInfo GetLanguageInfoWithNativeName(String nativeName)
    {
        LanguageInfo info = null;
        int i = 0;
        for (; i < langInfoList.Count; i++)  {
            info = langInfoList[i];
            if (nativeName == info.nativeName) {
                break;
            }
        }
        
        if (i >= langInfoList.Count) {
            return null;
        }
        
        return info;
    }
        
    /// <summary>
    /// Creates i18n and one subfolder per language, then writes the help, admin help and trademarks
    /// files from resources. Existing files are never overwritten. The first failure returns false
    /// and leaves later languages unprocessed; files already written stay.
    /// </summary>
    public bool InitializeHelpFilesForFirstAppLaunch()
    {
        String methodName = String.Format("({0}:{1})", Localize.className, MethodBase.GetCurrentMethod().Name);
        DebugLog.TraceDbg(methodName);

        String helpRootDirPath = Path.Combine(Application.StartupPath, this.HELPROOTDIRNAME);
        
        if (!Directory.Exists(helpRootDirPath)) {
            try {
                Directory.CreateDirectory(helpRootDirPath);
            }
            catch (Exception ex) {
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
        
                return false;
            }
        }

        // Each language is handled in full, with all three files, before the next one starts.
        foreach (LanguageInfo info in langInfoList)  {
            String helpDirPath = Path.Combine(helpRootDirPath, info.languageId);
            
            if (!Directory.Exists(helpDirPath)) {
                try {
                    Directory.CreateDirectory(helpDirPath);
                }
                catch (Exception ex) {
                    DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
            
                    return false;
                }
            }
            
            // create help file
            String infoPath = Path.Combine(helpDirPath, this.HELP_FILENAME);
            
            // Only a missing file is written. A changed or partial file already on disk is kept as
            // it is.
            if (!File.Exists(infoPath)) {
                // Create
                byte[] fileBytes = null;
                if (info.languageId == this.LANGID_ENU) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_ENU;
                }
                if (info.languageId == this.LANGID_FRA) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_FRA;
                }
                if (info.languageId == this.LANGID_DEU) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_DEU;
                }
                if (info.languageId == this.LANGID_ESP) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_ESP;
                }
                if (info.languageId == this.LANGID_RUS) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_RUS;
                }
                if (info.languageId == this.LANGID_SVE) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_SVE;
                }
                if (info.languageId == this.LANGID_CSY) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_CSY;
                }
                if (info.languageId == this.LANGID_JPN) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_JPN;
                }
                // Null when the Id matches none of the eight cases above, or when the resource
                // itself is null.
                if (fileBytes == null) {
                    DebugLog.TraceErr(String.Format("{0} No help file", methodName));
            
                    return false;
                }
                
                // Opening the stream sits outside the try, so an exception while opening goes up
                // to the caller instead of returning false.
                FileStream newInfo = new FileStream(infoPath, FileMode.Create, FileAccess.Write);
                try {
                    newInfo.Write(fileBytes, 0, fileBytes.Length);
                }
                catch (Exception ex) {
                    DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
            
                    return false;
                }
                finally {
                    // Runs after a write error too, so the handle is released before false is
                    // returned.
                    newInfo.Close();
                }
            }

            // create help(admin) file
            infoPath = Path.Combine(helpDirPath, this.HELPADMIN_FILENAME);
            
            if (!File.Exists(infoPath)) {
                // Create
                byte[] fileBytes = null;
                if (info.languageId == this.LANGID_ENU) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_ENU;
                }
                if (info.languageId == this.LANGID_FRA) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_FRA;
                }
                if (info.languageId == this.LANGID_DEU) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_DEU;
                }
                if (info.languageId == this.LANGID_ESP) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_ESP;
                }
                if (info.languageId == this.LANGID_RUS) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_RUS;
                }
                if (info.languageId == this.LANGID_SVE) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_SVE;
                }
                if (info.languageId == this.LANGID_CSY) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_CSY;
                }
                if (info.languageId == this.LANGID_JPN) {
                    fileBytes = Resources.Foot_Switch_Configuration_Tool_Help_admin_JPN;
                }
                if (fileBytes == null) {
                    DebugLog.TraceErr(String.Format("{0} No help(admin) file", methodName));
            
                    return false;
                }
                
                FileStream newInfo = new FileStream(infoPath, FileMode.Create, FileAccess.Write);
                try {
                    newInfo.Write(fileBytes, 0, fileBytes.Length);
                }
                catch (Exception ex) {
                    DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
            
                    return false;
                }
                finally {
                    newInfo.Close();
                }
            }
            
            // create Trademarks file
            infoPath = Path.Combine(helpDirPath, this.TRADEMARKS_FILENAME);
            
            if (!File.Exists(infoPath)) {
                // Create
                byte[] fileBytes = null;
                if (info.languageId == this.LANGID_ENU) {
                    fileBytes = Resources.Trademarks_ENU;
                }
                if (info.languageId == this.LANGID_FRA) {
                    fileBytes = Resources.Trademarks_FRA;
                }
                if (info.languageId == this.LANGID_DEU) {
                    fileBytes = Resources.Trademarks_DEU;
                }
                if (info.languageId == this.LANGID_ESP) {
                    fileBytes = Resources.Trademarks_ESP;
                }
                if (info.languageId == this.LANGID_RUS) {
                    fileBytes = Resources.Trademarks_RUS;
                }
                if (info.languageId == this.LANGID_SVE) {
                    fileBytes = Resources.Trademarks_SVE;
                }
                if (info.languageId == this.LANGID_CSY) {
                    fileBytes = Resources.Trademarks_CSY;
                }
                if (info.languageId == this.LANGID_JPN) {
                    fileBytes = Resources.Trademarks_JPN;
                }
                if (fileBytes == null) {
                    DebugLog.TraceErr(String.Format("{0} No Trademarks file", methodName));
            
                    return false;
                }

                FileStream newInfo = new FileStream(infoPath, FileMode.Create, FileAccess.Write);
                try {
                    newInfo.Write(fileBytes, 0, fileBytes.Length);
                }
                catch (Exception ex) {
                    DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
            
                    return false;
                }
                finally {
                    newInfo.Close();
                }
            }
        }
                
        // Reached only when every language folder holds all three files, either already present or
        // written in this call.
        return true;
    }
    
    /// <summary>
    /// Builds the path from the current language without checking that the file exists;
    /// InitializeHelpFilesForFirstAppLaunch is what puts it there.
    /// </summary>
    public String GetHelpFilePath(Boolean admin)
    {
        if (admin) {
            return Path.Combine(GetCurrentHelpDirPath(), this.HELPADMIN_FILENAME);
        }
        else {
            return Path.Combine(GetCurrentHelpDirPath(), this.HELP_FILENAME);
        }
    }
    
    public String GetTrademarksFilePath()
    {
        return Path.Combine(GetCurrentHelpDirPath(), this.TRADEMARKS_FILENAME);
    }
    
    /// <summary>
    /// Returns the one instance built by the static initializer; every caller shares its language
    /// and dictionary.
    /// </summary>
    public static Localize GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Reparses the table for the new Id; if that fails, the current language and strings stay as
    /// they were.
    /// </summary>
    public static void SetLanguageId(String languageId)
    {
      instance.CreateLocalizedDictionary(languageId);
    }

    /// <summary>
    /// Shortcut for the shared instance's lookup, returning "(NG)" for unknown or empty entries.
    /// </summary>
    public static String GetString(String id)
    {
      return instance.GetLocalizedString(id);
    }
  }
}
