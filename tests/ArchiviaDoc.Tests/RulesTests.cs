/*
 * Checks two rules of the program. The first is the private passwordKEY method of MainHiddenForm,
 * called by reflection on the UI thread through FormHost.OnUi. The second is SettingsService.Load,
 * which writes a missing settings file from the current values and sets from an existing file only
 * what that file holds. On text that is not XML it returns false and keeps the earlier values.
 */
using System.IO;
using System.Reflection;
using Aves.Tests;
using Xunit;

namespace BraraNex.Aves.ArchiviaDoc.Tests
{
    public class RulesTests
    {
        private static string PasswordKey(string name)
        {
            return FormHost.OnUi(() => (string)typeof(MainHiddenForm).GetMethod("passwordKEY", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new MainHiddenForm(), new object[] { name }));
        }

        [Fact]
        public void PasswordShiftsTheFirstFifteenUppercaseCharactersBySetOffsetsAndSkipsBlanks()
        {
            // posizioni 1, 2, 4: +34, +15, -4; lo spazio in posizione 3 non conta
            Assert.Equal("cQ?", PasswordKey("ab c"));
            // Twenty input characters give a fifteen-character key, so characters past the
            // fifteenth are dropped. The three-character result above likewise shows that the
            // blank in "ab c" is left out.
            Assert.Equal("cP==Pcc=cP=PPcc", PasswordKey(new string('A', 20)));
        }

        [Fact]
        public void SettingsLoadWritesAMissingFileAndFillsOnlyWhatTheFileHolds()
        {
            string path = Path.Combine(Programs.NewWorkDir(), "ArchiviaDoc.Settings.xml");
            SettingsService settings = new SettingsService();
            settings.Messages.HideAlertMessages = true;
            Assert.True(settings.Load(path));
            Assert.True(new SettingsService().Load(path) && File.ReadAllText(path).Contains("<HideAlertMessages>true</HideAlertMessages>"));

            // This file holds only the version attribute, so HideAlertMessages must stay true, as
            // set before, rather than be reset.
            File.WriteAllText(path, "<SettingsService Version=\"2\" />");
            Assert.True(settings.Load(path));
            Assert.Equal(2, settings.SettingsFileVersion);
            Assert.True(settings.Messages.HideAlertMessages);

            File.WriteAllText(path, "non XML");
            Assert.False(settings.Load(path));
            Assert.Equal(2, settings.SettingsFileVersion);
        }
    }
}
