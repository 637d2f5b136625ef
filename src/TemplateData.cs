/*
 * Models a footswitch key-mapping template as a tree. A Template holds devices, each device holds
 * buttons, and each button holds one shortcut made of a page, a type, a modifier byte and a list
 * of key codes. Each level offers deep-copy and equality helpers that call the level below, so a
 * Template can be duplicated and later compared to see whether it changed. Template reads and
 * writes this tree as XML at filePath. Loading uses flags and in-progress objects that are filled
 * as elements open and attached to their parent as elements close. After loading, each device's
 * buttons are put in a fixed position order and the devices are sorted by name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace FTSWTool
{
    /// <summary>
    /// The field initializers define the cleared state that ClearTemplateShortCut restores.
    /// </summary>
    class TemplateShortCut
    {
#region Members
        public byte page = Constant.PAGE_KEY_BOARD_KEYPAD;
        public byte type = FootSwitch.FS_ST_TYPE0;
        public byte modifierKeys = 0x00;
        public List<byte> keyCodeList = new List<byte>();

        /// <summary>
        /// Copies the key codes one by one into this object's own list, so later edits to the
        /// source list do not appear here.
        /// </summary>
        public void CopyTemplateShortCut(TemplateShortCut srcTemplateShortCut)
        {
            page = srcTemplateShortCut.page;
            type = srcTemplateShortCut.type;
            modifierKeys = srcTemplateShortCut.modifierKeys;

            keyCodeList.Clear();
            foreach (byte keyCode in srcTemplateShortCut.keyCodeList)
            {
                keyCodeList.Add(keyCode);
            }
        }

        /// <summary>
        /// Page, type and modifiers must match exactly, but key code order is ignored. The counts
        /// must be equal, and each code of the argument must be found in this list, so [4,5] equals
        /// [5,4].
        /// </summary>
        public bool EqualTemplateShortCut(TemplateShortCut templateShortCut)
        {
            if (page != templateShortCut.page)
            {
                return false;
            }
            if (type != templateShortCut.type)
            {
                return false;
            }
            if (modifierKeys != templateShortCut.modifierKeys)
            {
                return false;
            }
            else
            {
                if (keyCodeList.Count != templateShortCut.keyCodeList.Count)
                {
                    return false;
                }
                foreach (byte keyCode in templateShortCut.keyCodeList)
                {
                    if (!keyCodeList.Contains(keyCode))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void ClearTemplateShortCut()
        {
            page = Constant.PAGE_KEY_BOARD_KEYPAD;
            type = FootSwitch.FS_ST_TYPE0;
            modifierKeys = 0x00;
            keyCodeList.Clear();
        }

        /// <summary>
        /// Only modifiers and key codes count, while page and type are ignored. For example,
        /// modifierKeys 0 with one key code gives true, and modifierKeys 0 with an empty list gives
        /// false.
        /// </summary>
        public bool ContainShortCutInfo()
        {
            if (modifierKeys == 0x00 && keyCodeList.Count == 0)
            {
                return false;
            }

            return true;
        }
#endregion /* Members */
    }

    /// <summary>
    /// The id is compared with the Constant.POS_* values by GetTemplateButton and
    /// SortTemplateButtonList.
    /// </summary>
    class TemplateButton
    {
#region Members
        public byte id;
        /// <summary>
        /// The button owns this object. CopyTemplateButton and LoadTemplate copy into it rather
        /// than replacing the reference.
        /// </summary>
        public TemplateShortCut shortCut = new TemplateShortCut();

        public void CopyTemplateButton(TemplateButton srcTemplateButton)
        {
            id = srcTemplateButton.id;
            shortCut.CopyTemplateShortCut(srcTemplateButton.shortCut);
        }

        /// <summary>
        /// Two buttons are equal only when their ids match and their shortcuts are equal by
        /// EqualTemplateShortCut.
        /// </summary>
        public bool EqualTemplateButton(TemplateButton srcTemplateButton)
        {
            if (id != srcTemplateButton.id)
            {
                return false;
            }

            if (!shortCut.EqualTemplateShortCut(srcTemplateButton.shortCut))
            {
                return false;
            }
            return true;
        }
#endregion /* Members */
    }

    class TemplateDevice
    {
#region Members
        public String name = String.Empty;
        public List<TemplateButton> buttonList = new List<TemplateButton>();
        /// <summary>
        /// Used when the template file gives no DefaultUsbMode text for this device.
        /// </summary>
        public byte defaultUsbMode = FootSwitch.USBMODE_HID_VENDOR;

        /// <summary>
        /// Builds new TemplateButton objects, so the copy shares no mutable button or shortcut with
        /// the source.
        /// </summary>
        public void CopyTemplateDevice(TemplateDevice srcTemplateDevice)
        {
            name = srcTemplateDevice.name;

            buttonList.Clear();
            foreach (TemplateButton srcTemplateButton in srcTemplateDevice.buttonList)
            {
                TemplateButton btn = new TemplateButton();
                btn.CopyTemplateButton(srcTemplateButton);
                buttonList.Add(btn);
            }

            defaultUsbMode = srcTemplateDevice.defaultUsbMode;
        }

        /// <summary>
        /// Buttons are compared regardless of order. The counts must be equal, and each source
        /// button must equal some button here. After that, defaultUsbMode must match.
        /// </summary>
        public bool EqualTemplateDevice(TemplateDevice srcTemplateDevice)
        {
            if (name != srcTemplateDevice.name)
            {
                return false;
            }

            if (buttonList.Count != srcTemplateDevice.buttonList.Count)
            {
                return false;
            }
            else
            {
                foreach (TemplateButton srcTemplateButton in srcTemplateDevice.buttonList)
                {
                    // When no button matches, the loop leaves i equal to Count, and that is what
                    // the check below detects.
                    int i = 0;
                    for (; i < buttonList.Count; i++)
                    {
                        if (buttonList[i].EqualTemplateButton(srcTemplateButton))
                        {
                            break;
                        }
                    }
                    if (i >= buttonList.Count)
                    {
                        return false;
                    }
                }
            }

            if (defaultUsbMode != srcTemplateDevice.defaultUsbMode)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first button with this id, or null when none has it.
        /// </summary>
        public TemplateButton GetTemplateButton(byte id)
        {
            foreach (TemplateButton templBtn in buttonList)
            {
                if (id == templBtn.id)
                {
                    return templBtn;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the list in the order POS_0, POS_2, POS_1, POS_3. Buttons whose id is none of
        /// these four are dropped, and when two buttons share an id only the first is kept. For
        /// example, buttons read as POS_1, POS_0, POS_2 become POS_0, POS_2, POS_1.
        /// </summary>
        public void SortTemplateButtonList()
        {
            List<TemplateButton> btnList = new List<TemplateButton>();

            TemplateButton tbtn = GetTemplateButton(Constant.POS_0);
            if (tbtn != null)
            {
                btnList.Add(tbtn);
            }

            tbtn = GetTemplateButton(Constant.POS_2);
            if (tbtn != null)
            {
                btnList.Add(tbtn);
            }

            tbtn = GetTemplateButton(Constant.POS_1);
            if (tbtn != null)
            {
                btnList.Add(tbtn);
            }

            tbtn = GetTemplateButton(Constant.POS_3);
            if (tbtn != null)
            {
                btnList.Add(tbtn);
            }

            // A new list object is assigned. Any reference to the old list held elsewhere no
            // longer reflects this device.
            buttonList = btnList;
        }
#endregion /* Members */
    }

    class Template
    {
#region Fields
        private static readonly String className = "Template";
        private readonly String ELEMENT_FTSWTOOL = "FTSWTool";
        private readonly String ELEMENT_TEMPLATE = "Template";
        private readonly String ELEMENT_CURRENTDEVICE = "CurrentDevice";
        private readonly String ELEMENT_DEVICELIST = "DeviceList";
        private readonly String ELEMENT_DEVICE = "Device";
        private readonly String ELEMENT_BUTTON = "Button";
        private readonly String ELEMENT_SHORTCUT = "ShortCut";
        private readonly String ELEMENT_KEYCODE = "KeyCode";
        private readonly String ELEMENT_DEFAULTUSBMODE = "DefaultUsbMode";
        private readonly String ATTRIBUTE_VERSION = "version";
        private readonly String ATTRIBUTE_NAME = "name";
        private readonly String ATTRIBUTE_ID = "id";
        private readonly String ATTRIBUTE_MODIFIERKEYS = "modifierKeys";
        private readonly String ATTRIBUTE_TYPE = "type";
        private readonly String ATTRIBUTE_PAGE = "page";
        /// <summary>
        /// SaveTemplate always writes this value. The version field filled by LoadTemplate is not
        /// written back.
        /// </summary>
        private readonly string currentVersion = "1.0.0.0";
#endregion /* Fields */

#region Members
        /// <summary>
        /// Marks a built-in template. SaveTemplate refuses to write it, and GetTitle shows a
        /// localized name instead of the file name.
        /// </summary>
        public bool isDefault = false;
        public String version = string.Empty;
        /// <summary>
        /// Serves as the source for LoadTemplate, the target for SaveTemplate and the basis of the
        /// title in GetTitle.
        /// </summary>
        public String filePath = string.Empty;
        /// <summary>
        /// Filled from the CurrentDevice text on load, and written on save only when it is
        /// non-empty.
        /// </summary>
        public String currentDevice = string.Empty;
        public List<TemplateDevice> deviceList = new List<TemplateDevice>();

        /// <summary>
        /// deviceList is not cleared first, so a second call appends to the devices already held.
        /// Returns false when the file is missing, XML or number parsing fails, or no version or
        /// supported device was read.
        /// </summary>
        public bool LoadTemplate()
        {
            String methodName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(methodName);
            // Becomes false only when a parse error is caught. It is returned only if the checks
            // at the end pass.
            bool result = true;

            if (!File.Exists(filePath))
            {
                return false;
            }

            // Each flag marks an element that is open. The three objects below hold the device,
            // button and shortcut being built until their end tags attach them to their parent.
            bool bFileTemplate = false;
            bool bElementCurrentDevice = false;
            bool bElementDevice = false;
            bool bElementButton = false;
            bool bElementShortCut = false;
            bool bElementKeyCode = false;
            bool bElementDefaultUsbMode = false;
            TemplateDevice tDevice = null;
            TemplateButton tButton = null;
            TemplateShortCut tShortCut = null;
            XmlTextReader textReader = new XmlTextReader(filePath);
            // With no resolver, the reader fetches no external DTDs or entities that the file
            // refers to.
            textReader.XmlResolver = null;

            try
            {
                while (textReader.Read())
                {
                    switch (textReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // SaveTemplate writes Template self-closing, so no EndElement follows
                            // and this flag stays set for the rest of the file.
                            if (textReader.Name == ELEMENT_TEMPLATE)
                            {
                                bFileTemplate = true;
                            }
                            if (textReader.Name == ELEMENT_CURRENTDEVICE)
                            {
                                bElementCurrentDevice = true;
                            }
                            if (textReader.Name == ELEMENT_DEVICE)
                            {
                                bElementDevice = true;
                                // A new Device element starts a fresh object. Any unfinished
                                // device still held is discarded.
                                tDevice = new TemplateDevice();
                            }
                            if (textReader.Name == ELEMENT_BUTTON)
                            {
                                bElementButton = true;
                                tButton = new TemplateButton();
                            }
                            if (textReader.Name == ELEMENT_SHORTCUT)
                            {
                                bElementShortCut = true;
                                tShortCut = new TemplateShortCut();
                            }
                            if (textReader.Name == ELEMENT_KEYCODE)
                            {
                                bElementKeyCode = true;
                            }
                            if (textReader.Name == ELEMENT_DEFAULTUSBMODE)
                            {
                                bElementDefaultUsbMode = true;
                            }
                            if (textReader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    if (bFileTemplate && textReader.Name == ATTRIBUTE_VERSION)
                                    {
                                        version = textReader.Value;
                                    }
                                    if (bElementDevice && textReader.Name == ATTRIBUTE_NAME && tDevice != null)
                                    {
                                        tDevice.name = textReader.Value;
                                    }
                                    if (bElementButton && textReader.Name == ATTRIBUTE_ID && tButton != null)
                                    {
                                        // Byte.Parse accepts decimal 0–255. "256" throws
                                        // OverflowException and "x" throws FormatException, and
                                        // both are caught below, which ends the read.
                                        tButton.id = Byte.Parse(textReader.Value);
                                    }
                                    if (bElementShortCut && textReader.Name == ATTRIBUTE_TYPE && tShortCut != null)
                                    {
                                        tShortCut.type = Byte.Parse(textReader.Value);
                                    }
                                    if (bElementShortCut && textReader.Name == ATTRIBUTE_PAGE && tShortCut != null)
                                    {
                                        tShortCut.page = Byte.Parse(textReader.Value);
                                    }
                                    if (bElementShortCut && textReader.Name == ATTRIBUTE_MODIFIERKEYS && tShortCut != null)
                                    {
                                        tShortCut.modifierKeys = Byte.Parse(textReader.Value);
                                    }
                                }
                                while (textReader.MoveToNextAttribute());
                            }
                            break;
                        case XmlNodeType.Text:
                            if (bElementCurrentDevice)
                            {
                                currentDevice = textReader.Value;
                            }
                            if (bElementDefaultUsbMode && tDevice != null)
                            {
                                // DefaultUsbMode text is applied only while a device is being
                                // built.
                                tDevice.defaultUsbMode = Byte.Parse(textReader.Value);
                            }
                            if (bElementKeyCode && tShortCut != null)
                            {
                                // Key codes beyond MAX_NUMOFKEYCODE are dropped without error.
                                // SaveTemplate applies the same cap.
                                if (tShortCut.keyCodeList.Count < FootSwitch.MAX_NUMOFKEYCODE)
                                {
                                    tShortCut.keyCodeList.Add(Byte.Parse(textReader.Value));
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (textReader.Name == ELEMENT_TEMPLATE)
                            {
                                bFileTemplate = false;
                            }
                            if (textReader.Name == ELEMENT_CURRENTDEVICE)
                            {
                                bElementCurrentDevice = false;
                            }
                            if (textReader.Name == ELEMENT_DEVICE)
                            {
                                if (tDevice != null)
                                {
                                    // Buttons are sorted before the support check, so every stored
                                    // device has its buttons in position order.
                                    tDevice.SortTemplateButtonList();
                                    // A device whose name is not supported is discarded along with
                                    // the buttons built for it.
                                    if (FootSwitch.IsSupportedDeviceName(tDevice.name))
                                    {
                                        deviceList.Add(tDevice);
                                    }
                                    tDevice = null;
                                }
                                bElementDevice = false;
                            }
                            if (textReader.Name == ELEMENT_BUTTON)
                            {
                                // Handles a Button that closes while its ShortCut is still open,
                                // so the shortcut is not lost.
                                if (bElementShortCut && tButton != null && tShortCut != null)
                                {
                                    tButton.shortCut.CopyTemplateShortCut(tShortCut);
                                    tShortCut = null;
                                    bElementShortCut = false;
                                }
                                // A button that is not inside a device is not kept.
                                if (tDevice != null && tButton != null)
                                {
                                    tDevice.buttonList.Add(tButton);
                                    tButton = null;
                                }
                                bElementButton = false;
                            }
                            if (textReader.Name == ELEMENT_SHORTCUT)
                            {
                                if (tButton != null && tShortCut != null)
                                {
                                    // The temporary shortcut is copied into the button's own
                                    // shortCut object and then released.
                                    tButton.shortCut.CopyTemplateShortCut(tShortCut);
                                    tShortCut = null;
                                }
                                bElementShortCut = false;
                            }
                            if (textReader.Name == ELEMENT_KEYCODE)
                            {
                                bElementKeyCode = false;
                            }
                            if (textReader.Name == ELEMENT_DEFAULTUSBMODE)
                            {
                                bElementDefaultUsbMode = false;
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is OverflowException)
            {
                // Only these three exception kinds are caught. Devices added before the failure
                // stay in deviceList.
                DebugLog.TraceErr(String.Format("{0} Exception, {1}", methodName, ex.ToString()));
                result = false;
            }
            finally
            {
                textReader.Close();
            }

            // This check is also reached after a caught error. When a version and at least one
            // device were read but a parse error occurred, the devices are still sorted and false
            // is returned.
            if (version.Length <= 0 || deviceList.Count <= 0)
            {
                return false;
            }
            // Sorts by name with string.CompareTo, so "A" comes before "AB". This order decides
            // which device GetTemplateDevice finds first.
            deviceList.Sort(delegate(TemplateDevice a, TemplateDevice b) { return a.name.CompareTo(b.name); });

            return result;
        }

        /// <summary>
        /// For a default template, returns false and writes nothing. Otherwise it builds the
        /// document in memory and then replaces the file. A typical output is
        /// &lt;FTSWTool&gt;&lt;Template
        /// version=…/&gt;&lt;CurrentDevice&gt;…&lt;/CurrentDevice&gt;&lt;DeviceList&gt;&lt;Device
        /// name=…&gt;&lt;Button id=…&gt;&lt;ShortCut page type
        /// modifierKeys&gt;&lt;KeyCode&gt;…&lt;/KeyCode&gt;&lt;/ShortCut&gt;&lt;/Button&gt;&lt;DefaultUsbMode&gt;…&lt;/DefaultUsbMode&gt;&lt;/Device&gt;&lt;/DeviceList&gt;&lt;/FTSWTool&gt;.
        /// </summary>
        public bool SaveTemplate()
        {
            String methodName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(methodName);
            bool result = true;

            if (isDefault)
            {
                return false;
            }

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(stringWriter);

            try
            {
                textWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='utf-8'");
                textWriter.WriteStartElement(ELEMENT_FTSWTOOL);
                textWriter.WriteStartElement(ELEMENT_TEMPLATE);
                textWriter.WriteAttributeString(ATTRIBUTE_VERSION, currentVersion);
                // Template is closed with no content, so it is written self-closing, which
                // LoadTemplate relies on.
                textWriter.WriteEndElement();

                if (currentDevice.Length > 0)
                {
                    textWriter.WriteStartElement(ELEMENT_CURRENTDEVICE);
                    textWriter.WriteString(currentDevice);
                    textWriter.WriteEndElement();
                }

                textWriter.WriteStartElement(ELEMENT_DEVICELIST);
                for (int i = 0; i < deviceList.Count; i++)
                {
                    TemplateDevice tDevice = deviceList[i];
                    textWriter.WriteStartElement(ELEMENT_DEVICE);
                    // Devices are written in list order, and after a load that is name order.
                    textWriter.WriteAttributeString(ATTRIBUTE_NAME, deviceList[i].name);

                    for (int j = 0; j < tDevice.buttonList.Count; j++)
                    {
                        TemplateButton tButton = tDevice.buttonList[j];
                        textWriter.WriteStartElement(ELEMENT_BUTTON);
                        textWriter.WriteAttributeString(ATTRIBUTE_ID, tButton.id.ToString());

                        TemplateShortCut tShortCut = tButton.shortCut;
                        textWriter.WriteStartElement(ELEMENT_SHORTCUT);
                        // Bytes are written as decimal text, so modifierKeys 0x05 becomes "5",
                        // which Byte.Parse reads back on load.
                        textWriter.WriteAttributeString(ATTRIBUTE_PAGE, tShortCut.page.ToString());
                        textWriter.WriteAttributeString(ATTRIBUTE_TYPE, tShortCut.type.ToString());
                        textWriter.WriteAttributeString(ATTRIBUTE_MODIFIERKEYS, tShortCut.modifierKeys.ToString());
                        for (int k = 0; k < tShortCut.keyCodeList.Count; k++)
                        {
                            // Only the first MAX_NUMOFKEYCODE codes are written. Any extra codes
                            // in the list are skipped.
                            if (k < FootSwitch.MAX_NUMOFKEYCODE)
                            {
                                textWriter.WriteStartElement(ELEMENT_KEYCODE);
                                textWriter.WriteString(tShortCut.keyCodeList[k].ToString());
                                textWriter.WriteEndElement();
                            }
                        }
                        textWriter.WriteEndElement();

                        textWriter.WriteEndElement();
                    }

                    // DefaultUsbMode is written after the buttons, inside the Device element.
                    textWriter.WriteStartElement(ELEMENT_DEFAULTUSBMODE);
                    textWriter.WriteString(tDevice.defaultUsbMode.ToString());
                    textWriter.WriteEndElement();

                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();

                textWriter.WriteEndElement();
            }
            catch (XmlException ex)
            {
                DebugLog.TraceErr(String.Format("{0} XmlException, {1}", methodName, ex.ToString()));
                result = false;
            }
            finally
            {
                textWriter.Close();
            }

            // FileMode.Create replaces any existing file. The result of the XML step is returned,
            // so an XmlException gives false even though the file is still written.
            StreamWriter swFile = new StreamWriter(new FileStream(filePath, FileMode.Create));
            swFile.Write(stringWriter.ToString());
            swFile.Close();

            return result;
        }

        /// <summary>
        /// Makes a deep copy. Devices are rebuilt through CopyTemplateDevice, so editing this copy
        /// leaves the source unchanged.
        /// </summary>
        public void CopyTemplate(Template srcTemplate)
        {
            isDefault = srcTemplate.isDefault;
            version = srcTemplate.version;
            filePath = srcTemplate.filePath;
            currentDevice = srcTemplate.currentDevice;

            deviceList.Clear();
            foreach (TemplateDevice srcDevice in srcTemplate.deviceList)
            {
                TemplateDevice tDevice = new TemplateDevice();
                tDevice.CopyTemplateDevice(srcDevice);
                deviceList.Add(tDevice);
            }
        }

        /// <summary>
        /// All scalar fields must match, including filePath and isDefault. Devices are compared
        /// regardless of order: the counts must be equal, and each source device must equal some
        /// device here.
        /// </summary>
        public bool EqualTemplate(Template srcTemplate)
        {
            if (isDefault != srcTemplate.isDefault)
            {
                return false;
            }
            if (version != srcTemplate.version)
            {
                return false;
            }
            if (filePath != srcTemplate.filePath)
            {
                return false;
            }
            if (currentDevice != srcTemplate.currentDevice)
            {
                return false;
            }
            if (deviceList.Count != srcTemplate.deviceList.Count)
            {
                return false;
            }
            else
            {
                foreach (TemplateDevice srcDevice in srcTemplate.deviceList)
                {
                    int i = 0;
                    for (; i < deviceList.Count; i++)
                    {
                        if (deviceList[i].EqualTemplateDevice(srcDevice))
                        {
                            break;
                        }
                    }
                    if (i >= deviceList.Count)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first device whose name occurs inside deviceName, using IndexOf and scanning
        /// in list order. For example, with devices "A" and "AB" sorted by name, the argument "AB1"
        /// returns "A".
        /// </summary>
        public TemplateDevice GetTemplateDevice(String deviceName)
        {
            foreach (TemplateDevice tDevice in deviceList)
            {
                if (deviceName.IndexOf(tDevice.name) >= 0)
                {
                    return tDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// For a non-default template, the title is the file name without folder or extension, so a
        /// path ending in MyKeys.xml gives "MyKeys".
        /// </summary>
        public String GetTitle()
        {
            String title = string.Empty;
            if (isDefault)
            {
                title = Localize.GetString("IDS_Default_Template_Name");
            }
            else
            {
                title = System.IO.Path.GetFileNameWithoutExtension(filePath);
            }
            return title;
        }
#endregion /* Members */
    }
}
