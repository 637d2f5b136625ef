/*
 * Builds key messages the way Mono delivers them and feeds them to a KeyboardHook registered on a
 * RecordingForm. It then checks what the hook posts back to that form: 0x0401 for a key down and
 * 0x0402 for a key up, with a Keys value in LParam and a scan code in WParam. Resolve turns a
 * posted message into a KeyInfo through ShortCutKeyList, so the tests can assert HID usage pages
 * and ids.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using static FTSWTool.Tests.TestEnvironment;

namespace FTSWTool.Tests
{
    /// <summary>
    /// KeyboardHook turning Mono's key messages into the hook's keys and scan codes, and the
    /// shortcut table resolving them to HID usages.
    /// </summary>
    public class KeyTests
    {
        /// <summary>
        /// Keeps only the two message ids the hook posts, so other window traffic does not shift
        /// the indexes the tests assert on.
        /// </summary>
        class RecordingForm : Form
        {
            public List<Message> messages = new List<Message>();

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x0401 || m.Msg == 0x0402)
                {
                    messages.Add(m);
                }
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Every input must be taken by the hook, meaning PreFilterMessage returns true. Posted
        /// messages reach WndProc only when the loop runs, so Pump(100) comes before the list is
        /// read. The list stays readable after the form is disposed.
        /// </summary>
        static List<Message> Hook(bool withKeyUp, params Message[] input)
        {
            using (RecordingForm form = new RecordingForm())
            {
                form.Show();
                KeyboardHook hook = new KeyboardHook();
                hook.RegisterKeyboardHook(form.Handle, withKeyUp);
                foreach (Message m in input)
                {
                    Message message = m;
                    Assert.True(hook.PreFilterMessage(ref message));
                }
                hook.UnregisterKeyboardHook();
                Pump(100);
                return form.messages;
            }
        }

        /// <summary>
        /// A key message as Mono delivers it: the X key code in lParam bits 16-23.
        /// </summary>
        static Message Mono(int msg, int vk, int xKeyCode)
        {
            // For example, vk 0x11 with X key code 105 gives lParam 0x00690001, where the low 1 is
            // the repeat count.
            return Message.Create(IntPtr.Zero, msg, (IntPtr)vk, (IntPtr)(1 | xKeyCode << 16));
        }

        static KeyInfo Resolve(Message m)
        {
            // The posted LParam picks an entry by Keys value. When that entry has a nonzero
            // scanCode, the lookup is redone with the posted WParam taken as a scan code, which is
            // how Enter and keypad Enter below end up apart.
            KeyInfo keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo((Keys)(int)m.LParam);
            if (keyInfo.scanCode != 0)
            {
                keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo((uint)(int)m.WParam);
            }
            return keyInfo;
        }

        [Fact]
        public void ModifiersAreToldApartAndKeyUpsFollowTheFlag()
        {
            // Control, Shift and Alt arrive as the generic vk 0x11, 0x10 and 0x12, and only the X
            // key code tells right from left. The key up 0x101 is dropped because withKeyUp is
            // false, which leaves three posts.
            List<Message> posted = Hook(false, Mono(0x100, 0x11, 105), Mono(0x100, 0x10, 62), Mono(0x104, 0x12, 64), Mono(0x101, 0x11, 105));
            Assert.Equal(3, posted.Count);
            Assert.Equal(Keys.RControlKey, (Keys)(int)posted[0].LParam);
            Assert.Equal(Keys.RShiftKey, (Keys)(int)posted[1].LParam);
            Assert.Equal(Keys.LMenu, (Keys)(int)posted[2].LParam);

            posted = Hook(true, Mono(0x100, 0x41, 38), Mono(0x101, 0x41, 38));
            Assert.Equal(new int[] { 0x0401, 0x0402 }, new int[] { posted[0].Msg, posted[1].Msg });
        }

        [Fact]
        public void KeysSharingAKeysValueResolveByScanCode()
        {
            // Two pairs share a vk: 0x0D with X codes 36 and 104, and 0x24 with 110 and 79. The
            // usages asserted are the HID keyboard page's Return, Keypad Enter, Home and Keypad
            // 7/Home.
            List<Message> posted = Hook(false, Mono(0x100, 0x0D, 36), Mono(0x100, 0x0D, 104), Mono(0x100, 0x24, 110), Mono(0x100, 0x24, 79));
            Assert.Equal(0x28, Resolve(posted[0]).usageIds[0]);
            Assert.Equal(0x58, Resolve(posted[1]).usageIds[0]);
            Assert.Equal(0x4A, Resolve(posted[2]).usageIds[0]);
            Assert.Equal(0x5F, Resolve(posted[3]).usageIds[0]);
        }

        [Fact]
        public void MediaKeysAreConsumerUsages()
        {
            // With vk 0 only the X code is left to go on. 0xE9 on the consumer page is Volume
            // Increment, kept as two usage bytes with the second one zero.
            List<Message> posted = Hook(false, Mono(0x100, 0, 123), Mono(0x100, 0, 133));
            KeyInfo volumeUp = Resolve(posted[0]);
            Assert.Equal(KeyInfo.HID_USAGE_PAGE_CONSUMER, volumeUp.usagePage);
            Assert.Equal(new byte[] { 0xE9, 0x00 }, volumeUp.usageIds.ToArray());
            Assert.Equal(Keys.LWin, (Keys)(int)posted[1].LParam);
            Assert.Equal("Volume Up", ShortCutKeyList.GetInstance().GetKeyName(ShortCutKeyList.GetInstance().GetKeyInfo((short)0xE9).winKey));
        }
    }
}
