/*
 * Finds which supported foot switch models are attached and keeps them in probe order. Reset
 * closes and drops any earlier entries. It then tries to open each of five types in a fixed order,
 * keeping those that open and closing each one again right after the probe.
 * InitializeAllFootSwitch later hands a window handle to every kept switch. GetCurrentFootSwitch
 * returns the first entry, so the probe order sets which device is current.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FTSWTool
{
    class FootSwitchList
    {
        private static readonly string className = nameof(FootSwitchList);

        /// <summary>
        /// Entries are in the order Reset found them; index 0 is the current switch.
        /// </summary>
        List<FootSwitch> footSwitchList = new List<FootSwitch>();

        public void Reset()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // Earlier entries are closed before the list is cleared so no device stays open after
            // a rescan.
            for (int i=0; i < footSwitchList.Count; ++i)
            {
                footSwitchList[i].CloseFootSwitch();
            }
            footSwitchList.Clear();

            FootSwitch footSwitch = new FootSwitch(FootSwitchType.RS27H);
            // Opening serves only as a presence test; a switch that opens is closed again before
            // being added.
            if (footSwitch.OpenFootSwitch() == true)
            {
                DebugLog.TraceDbg(string.Format("{0} Found RS27H", tracePrefix));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS28H);
            if (footSwitch.OpenFootSwitch() == true)
            {
                DebugLog.TraceDbg(string.Format("{0} Found RS28H", tracePrefix));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS31H);
            if (footSwitch.OpenFootSwitch() == true)
            {
                DebugLog.TraceDbg(string.Format("{0} Found RS31H", tracePrefix));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            // These two types are probed after the three H types, so when several are attached an
            // H type comes first and becomes current.
            footSwitch = new FootSwitch(FootSwitchType.RS27_28);
            if (footSwitch.OpenFootSwitch() == true)
            {
                DebugLog.TraceDbg(string.Format("{0} Found RS27_28", tracePrefix));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }

            footSwitch = new FootSwitch(FootSwitchType.RS31);
            if (footSwitch.OpenFootSwitch() == true)
            {
                DebugLog.TraceDbg(string.Format("{0} Found RS31", tracePrefix));
                footSwitch.CloseFootSwitch();
                footSwitchList.Add(footSwitch);
            }
            
        }

        public int GetCount()
        {
            return footSwitchList.Count;
        }

        /// <summary>
        /// Returns null when nothing was found. If only RS28H and RS31 are attached, the list is
        /// [RS28H, RS31] and RS28H is returned.
        /// </summary>
        public FootSwitch GetCurrentFootSwitch()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            if (footSwitchList.Count <= 0)
            {
                return null;
            }

            return footSwitchList[0];
        }

        /// <summary>
        /// Lists only the three H model names, although Reset probes five types.
        /// </summary>
        public List<string> GetSupportedDeviceList()
        {
            List<string> deviceNameList = new List<string>();

            deviceNameList.Add(FootSwitch.DEVICENAME_RS27H);
            deviceNameList.Add(FootSwitch.DEVICENAME_RS28H);
            deviceNameList.Add(FootSwitch.DEVICENAME_RS31H);

            return deviceNameList;
        }

        /// <summary>
        /// The same window handle goes to every switch found by the last Reset.
        /// </summary>
        public void InitializeAllFootSwitch(IntPtr hWindow)
        {
            for (int i = 0; i < footSwitchList.Count; ++i)
            {
                footSwitchList[i].InitializeFootSwitch(hWindow);
            }
        }

        /// <summary>
        /// Unlike Reset, this closes the switches but keeps them in the list.
        /// </summary>
        public void CloseAllFootSwitch()
        {
            for (int i = 0; i < footSwitchList.Count; ++i)
            {
                footSwitchList[i].CloseFootSwitch();
            }
        }
    }
}
