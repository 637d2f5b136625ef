/*
 * Manages XML template files in a Template folder next to the executable. The set holds one
 * default template plus any number of user templates. Initialize must succeed before the other
 * methods. It creates the folder and writes the embedded default template if either is missing,
 * then loads the default and every other .xml file there into memory. Lookups match by exact title
 * and check the default first. Add, overwrite and remove change both the in-memory list and the
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    class TemplateList
    {
        private static readonly string className = nameof(TemplateList);
        /// <summary>
        /// Folder name under Application.StartupPath; GetTemplateDirPath builds the full path.
        /// </summary>
        private readonly string TEMPLATE_DIRNAME = "Template";
        /// <summary>
        /// The file with this name is loaded as the default and skipped when user templates are
        /// scanned.
        /// </summary>
        private readonly string DEFAULTTEMPLATE_FILENAME = "DefaultTemplate.xml";
        /// <summary>
        /// Stays null until ResetTemplateList succeeds.
        /// </summary>
        Template defaultTemplate = null;
        List<Template> templateList = new List<Template>();

        private string GetDefaultTemplatePath()
        {
            return Path.Combine(GetTemplateDirPath(), DEFAULTTEMPLATE_FILENAME);
        }

        /// <summary>
        /// Returns false if the folder cannot be created or the default file cannot be written. An
        /// existing default file is never overwritten.
        /// </summary>
        bool InitializeForFirstAppLaunch()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            string templateDirPath = GetTemplateDirPath();

            if (!Directory.Exists(templateDirPath))
            {
                try
                {
                    Directory.CreateDirectory(templateDirPath);
                }
                catch (Exception e)
                {
                    DebugLog.TraceErr(string.Format("{0} Exception, {1}", tracePrefix, e.ToString()));
                    return false;
                }
            }

            string defaultTemplatePath = GetDefaultTemplatePath();

            if (!File.Exists(defaultTemplatePath))
            {
                byte[] defaultTemplateData = Properties.Resources.DefaultTemplate;

                FileStream fs = new FileStream(defaultTemplatePath, FileMode.Create, FileAccess.Write);
                try
                {
                    fs.Write(defaultTemplateData, 0, defaultTemplateData.Length);
                }
                catch (Exception e)
                {
                    DebugLog.TraceErr(string.Format("{0} Exception, {1}", tracePrefix, e.ToString()));
                    return false;
                }
                finally
                {
                    // The finally block closes the stream on both the success path and the early
                    // return from the catch.
                    fs.Close();
                }
            }

            return true;
        }

        Template CreateDefaultTemplate()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            Template temp = new Template();

            // RemoveTemplate checks this flag and refuses to delete the default.
            temp.isDefault = true;
            temp.filePath = GetDefaultTemplatePath();
            if (!temp.LoadTemplate())
            {
                DebugLog.TraceErr(string.Format("{0} Failed to load default template", tracePrefix));
                return null;
            }

            return temp;
        }

        /// <summary>
        /// Builds the new list locally and assigns both fields only at the end. On failure the
        /// previous default and list are kept unchanged.
        /// </summary>
        bool ResetTemplateList()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            Template defaultTemp = CreateDefaultTemplate();
            if(defaultTemp == null)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to create default template", tracePrefix));
                return false;
            }

            List<Template> tempList = new List<Template>();
            string[] paths = Directory.GetFiles(GetTemplateDirPath());
            
            foreach (string path in paths)
            {
                // The comparison is case-sensitive, so a file ending in ".XML" is not loaded.
                if (Path.GetExtension(path) == ".xml")
                {
                    if (Path.GetFileName(path) != DEFAULTTEMPLATE_FILENAME)
                    {
                        Template temp = new Template();

                        temp.filePath = path;
                        // Files that fail to load are left out without an error being returned.
                        if (temp.LoadTemplate())
                        {
                            tempList.Add(temp);
                        }
                    }
                }
            }

            defaultTemplate = defaultTemp;
            templateList = tempList;

            return true;
        }

        public bool Initialize()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            if (!InitializeForFirstAppLaunch())
            {
                DebugLog.TraceErr(string.Format("{0} Failed to initialize for first app launch", tracePrefix));
                return false;
            }

            if (!ResetTemplateList())
            {
                DebugLog.TraceErr(string.Format("{0} Failed to update template list", tracePrefix));
                return false;
            }

            return true;
        }

        public string GetTemplateDirPath()
        {
            return Path.Combine(Application.StartupPath, TEMPLATE_DIRNAME);
        }

        /// <summary>
        /// Returns null before initialization or when no title matches. With duplicate titles the
        /// default wins, then the earliest user template.
        /// </summary>
        public Template GetTemplate(string title)
        {
            if (defaultTemplate == null)
            {
                return null;
            }

            if (title == defaultTemplate.GetTitle())
            {
                return defaultTemplate;
            }

            for (int i = 0; i < templateList.Count; ++i)
            {
                if (title == templateList[i].GetTitle())
                {
                    return templateList[i];
                }
            }

            return null;
        }

        public Template GetDefaultTemplate()
        {
            return defaultTemplate;
        }

        /// <summary>
        /// The default title always comes first, followed by user templates whose currentDevice
        /// equals the argument. With default "A", "B" on device X and "C" on Y, the result for X is
        /// ["A","B"].
        /// </summary>
        public List<string> GetTemplateTitleList(string currentDevice)
        {
            List<string> titleList = new List<string>();
            titleList.Add(defaultTemplate.GetTitle());
            for (int i = 0; i < templateList.Count; ++i)
            {
                if (templateList[i].currentDevice == currentDevice)
                {
                    titleList.Add(templateList[i].GetTitle());
                }
            }
            return titleList;
        }

        /// <summary>
        /// Searches user templates only; the default's title is not checked here.
        /// </summary>
        public bool ContainTemplateTitle(string title)
        {            
            foreach(Template t in templateList)
            {
                if(title == t.GetTitle())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blocks both the default file's base name and the default template's current title from
        /// being reused as a title.
        /// </summary>
        public bool DisableSetTemplateTitle(string title)
        {
            if (title == Path.GetFileNameWithoutExtension(DEFAULTTEMPLATE_FILENAME))
            {
                return true;
            }

            if (title == defaultTemplate.GetTitle())
            {
                return true;
            }

            return false;
        }

        public bool AddTemplate(Template template, string title)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // Titles and file names are checked separately. A leftover title.xml that failed to
            // load is not in the list but still blocks the add.
            if (ContainTemplateTitle(title))
            {
                DebugLog.TraceErr(string.Format("{0} Already title {1}", tracePrefix, template.GetTitle()));
                return false;
            }
            
            // For the title "Live" the path becomes Template\Live.xml inside the template folder.
            string fileName = string.Format("{0}.xml", title);
            string filePath = Path.Combine(GetTemplateDirPath(), fileName);

            if (File.Exists(filePath))
            {
                DebugLog.TraceErr(string.Format("{0} Already file name {1}", tracePrefix, fileName));
                return false;
            }

            // The path is assigned before saving, so it stays set on the template even if the save
            // fails.
            template.filePath = filePath;
            if (!template.SaveTemplate())
            {
                DebugLog.TraceErr(string.Format("{0} Failed to save template", tracePrefix));
                return false;
            }

            // The template joins the list only after its file is written.
            templateList.Add(template);

            return true;
        }

        public bool OverWriteTemplate(Template template)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            Template temp = GetTemplate(template.GetTitle());
            if(temp == null)
            {
                DebugLog.TraceErr(string.Format("{0} Not found template", tracePrefix));
                return false;
            }

            // The stored object is updated in place, so other references to it see the new
            // contents.
            temp.CopyTemplate(template);

            if (!template.SaveTemplate())
            {
                DebugLog.TraceErr(string.Format("{0} Failed to save template", tracePrefix));
                return false;
            }

            return true;
        }

        public bool RemoveTemplate(string title)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // Only user templates are removed; the default template and its file stay.
            Template temp = GetTemplate(title);
            if(temp == null || temp.isDefault)
            {
                DebugLog.TraceErr(string.Format("{0} Not found template", tracePrefix));
                return false;
            }

            // The file is deleted before the list entry is removed; if Delete throws, the list is
            // left as it was.
            File.Delete(temp.filePath);
            templateList.Remove(temp);

            return true;
        }
    }
}
