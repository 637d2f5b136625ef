/*
 * Uses TemplateList against the Template folder on disk. The default template must carry every
 * model, and a user template must survive a round trip of add, reload, compare and remove. A
 * hand-broken copy of the user template's file checks that an unreadable file is left out of the
 * reloaded list instead of making Initialize fail.
 */
using System.IO;
using Xunit;

namespace FTSWTool.Tests
{
    /// <summary>
    /// The default template and user templates in the Template folder.
    /// </summary>
    public class TemplateTests
    {
        [Fact]
        public void DefaultTemplateHoldsEveryModel()
        {
            TemplateList list = new TemplateList();
            Assert.True(list.Initialize());
            Template template = list.GetDefaultTemplate();
            Assert.True(File.Exists(template.filePath));
            Assert.Equal(3, template.GetTemplateDevice("RS27H").buttonList.Count);
            Assert.Equal(3, template.GetTemplateDevice("RS28H").buttonList.Count);
            Assert.Equal(4, template.GetTemplateDevice("RS31H").buttonList.Count);
            Assert.Equal("Default template", list.GetTemplateTitleList("RS31H")[0]);
        }

        [Fact]
        public void UserTemplateIsAddedSavedLoadedAndRemoved()
        {
            TemplateList list = new TemplateList();
            Assert.True(list.Initialize());
            // Clears any leftover from an earlier run; its result is not checked because the
            // template may not exist.
            list.RemoveTemplate("UserTemplateTest");
            Assert.True(list.DisableSetTemplateTitle("DefaultTemplate"));
            Assert.True(list.DisableSetTemplateTitle("Default template"));

            Template template = new Template();
            template.CopyTemplate(list.GetDefaultTemplate());
            template.isDefault = false;
            template.currentDevice = "RS28H";
            template.GetTemplateDevice("RS28H").buttonList[0].shortCut.keyCodeList.Add(0x04);
            Assert.True(list.AddTemplate(template, "UserTemplateTest"));
            // Adding under a title that is already in use is refused.
            Assert.False(list.AddTemplate(template, "UserTemplateTest"));

            string badNumberPath = Path.Combine(list.GetTemplateDirPath(), "BadNumberTest.xml");
            // This copy has an id attribute that is not a number, and it is deleted right after
            // Initialize has read the folder, so it never stays behind.
            File.WriteAllText(badNumberPath, File.ReadAllText(template.filePath).Replace("id=\"0\"", "id=\"zero\""));
            TemplateList reloaded = new TemplateList();
            Assert.True(reloaded.Initialize());
            File.Delete(badNumberPath);
            Assert.DoesNotContain("BadNumberTest", reloaded.GetTemplateTitleList("RS28H"));
            Assert.Contains("UserTemplateTest", reloaded.GetTemplateTitleList("RS28H"));
            // The template is listed only under RS28H, the device it was saved with as
            // currentDevice.
            Assert.DoesNotContain("UserTemplateTest", reloaded.GetTemplateTitleList("RS31H"));
            Template loaded = reloaded.GetTemplate("UserTemplateTest");
            Assert.Equal(0x04, loaded.GetTemplateDevice("RS28H").buttonList[0].shortCut.keyCodeList[0]);
            Assert.True(loaded.EqualTemplate(template));

            Assert.True(reloaded.RemoveTemplate("UserTemplateTest"));
            Assert.False(File.Exists(loaded.filePath));
            // The default template cannot be removed, and its file stays.
            Assert.False(reloaded.RemoveTemplate("Default template"));
            Assert.True(File.Exists(reloaded.GetDefaultTemplate().filePath));
        }
    }
}
