/*
 * Keeps the tool's user preferences in one shared object and stores them as a small XML file next
 * to the executable. GetInstance hands out the single instance, which is created when the type
 * initializes. Callers read or change its public fields, call LoadSettings to overwrite them from
 * the file, and call SaveSettings to write them back. Both methods get the same path from
 * GetSettingFilePath. Loading walks the file with a forward-only reader and flags that track which
 * element is open, while saving builds the whole document in memory before it touches the file.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace FTSWTool
{
    class Settings
    {
#region Fields
        /// <summary>
        /// Used only to build the log prefix, for example "(Settings:LoadSettings)".
        /// </summary>
        private static readonly String className = "Settings";
        private readonly String SETTINGS_FILENAME = "Settings.xml";
        private readonly String ELEMENT_FTSWTOOL = "FTSWTool";
        private readonly String ELEMENT_SETTINGS = "Settings";
        private readonly String ELEMENT_LANGUAGE = "Language";
        private readonly String ELEMENT_WRITINGMODEMSG = "WritingModeMsg";
        private readonly String ELEMENT_LASTSELECTEDDEVICE = "LastSelectedDevice";
        private readonly String ELEMENT_LASTSELECTEDTEMPLATE = "LastSelectedTemplate";
        private readonly String ATTRIBUTE_VERSION = "version";
        /// <summary>
        /// SaveSettings always writes this value into the version attribute. The version field that
        /// LoadSettings fills is never written back.
        /// </summary>
        private readonly string currentVersion = "1.0.0.0";
        /// <summary>
        /// Created eagerly at type initialization. Together with the private constructor, this
        /// makes it the only Settings object.
        /// </summary>
        private static Settings instance = new Settings();

        public String version = string.Empty;
        public String language = string.Empty;
        /// <summary>
        /// Keeps its default of 1 when there is no file or the file has no WritingModeMsg text. It
        /// is saved as decimal text and read back with Int32.Parse.
        /// </summary>
        public int writingModeMsg = 1;
        public String lastSelectedDevice = String.Empty;
        public String lastSelectedTemplate = String.Empty;
#endregion /* Fields */

#region Constructor
        private Settings()
        {
        }
#endregion /* Constructor */

#region Members
        /// <summary>
        /// Application.StartupPath is the folder of the running executable, so every user of that
        /// installation shares one settings file.
        /// </summary>
        private String GetSettingFilePath()
        {
            return System.IO.Path.Combine(Application.StartupPath, SETTINGS_FILENAME);
        }

        /// <summary>
        /// Returns false only when the file does not exist, and then leaves the fields untouched.
        /// Otherwise it returns true, even when an XmlException stopped the read partway. Values
        /// read before the error are kept. Fields whose elements are absent keep their current
        /// values rather than being reset.
        /// </summary>
        public bool LoadSettings()
        {
            String methodName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(methodName);
            String settingFilePath = GetSettingFilePath();

            if (!File.Exists(settingFilePath))
            {
                return false;
            }

            XmlTextReader textReader = new XmlTextReader(settingFilePath);
            // With no resolver, the reader fetches no external DTDs or entities that the file
            // refers to.
            textReader.XmlResolver = null;
            // Each flag is true while the reader is inside the matching element, so the next Text
            // node is routed to the right field.
            bool bFileSettings = false;
            bool bElementLanguage = false;
            bool bElementWritingModeMsg = false;
            bool bElementDevice = false;
            bool bElementTemplate = false;

            try
            {
                while (textReader.Read())
                {
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The flag is set before the attributes are scanned so that version on
                            // the Settings element itself is read. SaveSettings writes Settings as
                            // an empty element, which yields no EndElement node, so this flag then
                            // stays set. An empty preference element (<Language /> when no
                            // language was chosen) has no text and no EndElement, so it sets no flag.
                            if (textReader.Name == ELEMENT_SETTINGS)
                            {
                                bFileSettings = true;
                            }
                            if (textReader.Name == ELEMENT_LANGUAGE)
                            {
                                bElementLanguage = !textReader.IsEmptyElement;
                            }
                            if (textReader.Name == ELEMENT_WRITINGMODEMSG)
                            {
                                bElementWritingModeMsg = !textReader.IsEmptyElement;
                            }
                            if (textReader.Name == ELEMENT_LASTSELECTEDDEVICE)
                            {
                                bElementDevice = !textReader.IsEmptyElement;
                            }
                            if (textReader.Name == ELEMENT_LASTSELECTEDTEMPLATE)
                            {
                                bElementTemplate = !textReader.IsEmptyElement;
                            }
                            // Attributes are scanned only after the flags are set, because moving
                            // onto an attribute changes Name and IsEmptyElement.
                            if (textReader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    // Only a version attribute is taken, and only while
                                    // bFileSettings is set.
                                    if (bFileSettings && textReader.Name == ATTRIBUTE_VERSION)
                                    {
                                        version = textReader.Value;
                                    }
                                }
                                while (textReader.MoveToNextAttribute());
                            }
                            break;
                        case XmlNodeType.Text:
                            if (bElementLanguage)
                            {
                                language = textReader.Value;
                            }
                            if (bElementWritingModeMsg)
                            {
                                // The text is parsed as a decimal integer, so "0" becomes 0.
                                writingModeMsg = Int32.Parse(textReader.Value);
                            }
                            if (bElementDevice)
                            {
                                lastSelectedDevice = textReader.Value;
                            }
                            if (bElementTemplate)
                            {
                                lastSelectedTemplate = textReader.Value;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (textReader.Name == ELEMENT_SETTINGS)
                            {
                                bFileSettings = false;
                            }
                            if (textReader.Name == ELEMENT_LANGUAGE)
                            {
                                bElementLanguage = false;
                            }
                            if (textReader.Name == ELEMENT_WRITINGMODEMSG)
                            {
                                bElementWritingModeMsg = false;
                            }
                            if (textReader.Name == ELEMENT_LASTSELECTEDDEVICE)
                            {
                                bElementDevice = false;
                            }
                            if (textReader.Name == ELEMENT_LASTSELECTEDTEMPLATE)
                            {
                                bElementTemplate = false;
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught here. The finally block closes the reader on every
                // path.
                DebugLog.TraceErr(String.Format("{0} XmlException, {1}", methodName, ex.ToString()));
            }
            finally
            {
                textReader.Close();
            }
            return true;
        }

        public bool SaveSettings()
        {
            String methodName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(methodName);
            String settingFilePath = GetSettingFilePath();

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(stringWriter);

            try
            {
                // The declaration is written by hand as text that says utf-8. The StreamWriter
                // below encodes in UTF-8 by default, so the bytes match the declaration.
                textWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='utf-8'");
                textWriter.WriteStartElement(ELEMENT_FTSWTOOL);

                textWriter.WriteStartElement(ELEMENT_SETTINGS);
                textWriter.WriteAttributeString(ATTRIBUTE_VERSION, currentVersion);
                // Settings is closed with no content, so it is written self-closing. LoadSettings
                // relies on this.
                textWriter.WriteEndElement();

                textWriter.WriteStartElement(ELEMENT_LANGUAGE);
                textWriter.WriteString(language);
                textWriter.WriteEndElement();

                textWriter.WriteStartElement(ELEMENT_WRITINGMODEMSG);
                textWriter.WriteString(writingModeMsg.ToString());
                textWriter.WriteEndElement();

                textWriter.WriteStartElement(ELEMENT_LASTSELECTEDDEVICE);
                textWriter.WriteString(lastSelectedDevice);
                textWriter.WriteEndElement();

                textWriter.WriteStartElement(ELEMENT_LASTSELECTEDTEMPLATE);
                textWriter.WriteString(lastSelectedTemplate);
                textWriter.WriteEndElement();

                textWriter.WriteEndElement();
            }
            catch (XmlException ex)
            {
                DebugLog.TraceErr(String.Format("{0} XmlException, {1}", methodName, ex.ToString()));
            }
            finally
            {
                // Closing the XML writer flushes everything into stringWriter before its text is
                // taken below.
                textWriter.Close();
            }

            FileStream fS;
            StreamWriter sW;

            try
            {
                // FileMode.Create replaces any existing file. The old file is replaced only here,
                // after the whole document has been built in memory.
                fS = new System.IO.FileStream(settingFilePath, FileMode.Create);
                sW = new System.IO.StreamWriter(fS);
                try
                {
                    sW.Write(stringWriter.ToString());
                }
                catch (Exception ex)
                {
                    DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
                    // The finally block still closes both streams before this false reaches the
                    // caller.
                    return false;
                }
                finally
                {
                    if (sW != null)
                    {
                        sW.Close();
                    }
                    if (fS != null)
                    {
                        fS.Close();
                    }
                }
            }
            catch
            {
                // Catches failures while opening the file, such as a denied path, and reports them
                // as false.
                DebugLog.TraceErr(String.Format("{0} catch, save file", methodName));
                return false;
            }

            return true;
        }
#endregion /* Members */

#region Static Methods
        /// <summary>
        /// Returns the same object on every call, so a change made by one caller is seen by all
        /// others.
        /// </summary>
        public static Settings GetInstance()
        {
            return instance;
        }
#endregion
    }
}
