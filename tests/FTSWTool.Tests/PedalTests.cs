/*
 * Drives FootSwitch against virtual pedals, each described by a text file in a temporary folder.
 * Each test plugs pedals with PlugPedals, opens the command interface with OpenCommandInterface,
 * works on it, then closes it. The first test reads a pedal file back to see what was written to
 * it.
 */
using System.IO;
using System.Threading;
using Xunit;
using static FTSWTool.Tests.TestEnvironment;

namespace FTSWTool.Tests
{
    /// <summary>
    /// FootSwitch and FootSwitchList over the virtual pedal, found the way MainForm.DeviceChanged
    /// finds the command interface.
    /// </summary>
    public class PedalTests
    {
        /// <summary>
        /// Drops the first HID handle each time the serial ID read fails, so the first handle that
        /// answers becomes the command interface; running out of handles fails the test instead of
        /// looping forever.
        /// </summary>
        static FootSwitch OpenCommandInterface(FootSwitchType type)
        {
            FootSwitch footSwitch = new FootSwitch(type);
            Assert.True(footSwitch.InitializeFootSwitch(System.IntPtr.Zero));
            while (!footSwitch.ReadRecorderSerialId())
            {
                footSwitch.RemoveFirstHidHandle();
                Assert.True(footSwitch.GetHidListCount() > 0);
            }
            footSwitch.RemoveOtherHidHandle();
            return footSwitch;
        }

        [Fact]
        public void Rs28hPedalsAreMappedFromAndBackToDeviceOrder()
        {
            string folder = PlugPedals("RS28H\npedal 0 page 0x07 type 0x01 modifier 0x00 keys 0x04\n"
                + "pedal 1 page 0x07 type 0x01 modifier 0x00 keys 0x05\npedal 2 page 0x07 type 0x01 modifier 0x00 keys 0x06\n");
            FootSwitch footSwitch = OpenCommandInterface(FootSwitchType.RS28H);
            Assert.True(footSwitch.ResetDeviceSettings());
            TemplateDevice device = footSwitch.template.deviceList[0];
            // Device pedals 0, 1 and 2 are expected on the center, left and right buttons, and a
            // change to the left button must come back on the pedal 1 line.
            Assert.Equal(0x04, device.GetTemplateButton(FootSwitch.FS_ID_CENTER).shortCut.keyCodeList[0]);
            Assert.Equal(0x05, device.GetTemplateButton(FootSwitch.FS_ID_LEFT).shortCut.keyCodeList[0]);
            Assert.Equal(0x06, device.GetTemplateButton(FootSwitch.FS_ID_RIGHT).shortCut.keyCodeList[0]);

            device.GetTemplateButton(FootSwitch.FS_ID_LEFT).shortCut.keyCodeList[0] = 0x07;
            Assert.True(footSwitch.WriteShortCutKey());
            footSwitch.CloseFootSwitch();
            Assert.Contains("pedal 1 page 0x07 type 0x01 modifier 0x00 keys 0x07", File.ReadAllText(Path.Combine(folder, "pedal0.txt")));
        }

        [Fact]
        public void PulledOutPedalFailsItsCommands()
        {
            string folder = PlugPedals("RS31H\n");
            FootSwitch footSwitch = OpenCommandInterface(FootSwitchType.RS31H);
            File.Delete(Path.Combine(folder, "pedal0.txt"));
            // This is the same wait PlugPedals gives, so the virtual pedal notices that its file
            // is gone.
            Thread.Sleep(600);
            Assert.False(footSwitch.ReadRecorderSerialId());
            footSwitch.CloseFootSwitch();
        }
    }
}
