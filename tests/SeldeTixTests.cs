/*
 * Unit tests for the SeldeTix helpers, covering app.config editing, firewall rules, moving
 * folders, environment variables, progress steps and blank checks. Each file-based test starts
 * from an empty folder made by NewFolder, and StorageTests reuses NewFolder to build its sample
 * trees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SeldeTix.Helpers;
using SeldeTix.Helpers.Configs;
using Xunit;

namespace WelriLioSeldeTix.Tests
{
    public class SeldeTixTests
    {
        internal static string NewFolder(string name)
        {
            // Folders are created under "work" next to the test assembly. Any old folder with the
            // same name is deleted first, so every run starts empty and reruns never see earlier
            // files.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work", name);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void ConfigModifierUpdatesAndAddsKeys()
        {
            var file = Path.Combine(NewFolder("config-modifier"), "app.config");
            // The key "novalue" has no value attribute, to check how such an entry is handled.
            File.WriteAllText(file, "<configuration><appSettings><add key=\"a\" value=\"1\" /><add key=\"novalue\" /></appSettings></configuration>");

            ConfigModifier.ModifyAppSettings(file, "a", "2");
            ConfigModifier.ModifyAppSettings(file, "b", "3");
            ConfigModifier.ModifyAppSettings(file, "novalue", "4");

            Assert.Equal("2", ConfigModifier.GetValueFromAppSettings(file, "a"));
            Assert.Equal("3", ConfigModifier.GetValueFromAppSettings(file, "b"));
            // Even after ModifyAppSettings, "novalue" still reads as null, so an entry without a
            // value attribute is not filled in.
            Assert.Null(ConfigModifier.GetValueFromAppSettings(file, "novalue"));
            // A key that is not in the file reads as null rather than throwing.
            Assert.Null(ConfigModifier.GetValueFromAppSettings(file, "missing"));
            // The default config path ends in the running domain's friendly name plus ".config".
            Assert.Equal(AppDomain.CurrentDomain.FriendlyName + ".config", Path.GetFileName(ConfigModifier.GetConfigFilePath()));
        }

        [Fact]
        public void ConfigModifierLeavesAFileWithoutAppSettings()
        {
            var file = Path.Combine(NewFolder("config-no-settings"), "app.config");
            const string text = "<configuration><other /></configuration>";
            File.WriteAllText(file, text);

            ConfigModifier.ModifyAppSettings(file, "a", "1");

            // A file with no appSettings section is left unchanged, character for character,
            // rather than gaining a section.
            Assert.Equal(text, File.ReadAllText(file));
            Assert.Null(ConfigModifier.GetValueFromAppSettings(file, "a"));
        }

        [Fact]
        public void FirewallRuleGoesThroughNetshAndItsErrorsAreReported()
        {
            // The test compares the rules written to netsh-rules.txt in the working folder. The
            // file is deleted first so only this test's lines are checked.
            var rules = Path.Combine(Environment.CurrentDirectory, "netsh-rules.txt");
            File.Delete(rules);
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured and then restored in finally, so a failing call cannot
            // leave later tests writing into the StringWriter.
            Console.SetOut(output);
            try
            {
                FireWallConfigs.AddFirewallRule("Web \"app\"", "in", "8080,8081");
                FireWallConfigs.AddFirewallRule("Bad", "in", "80 dir=out");
                FireWallConfigs.AddFirewallRule("Sideways", "sideways", "80");
            }
            finally
            {
                Console.SetOut(console);
            }

            // Only the first rule reaches the file, with its quotes removed from the name and a
            // comma-separated port list kept. The port text "80 dir=out" gives the invalid
            // direction or port message, and "sideways" gives an error that echoes "dir=sideways".
            Assert.Equal("name=Web app dir=in action=allow protocol=TCP localport=8080,8081\n", File.ReadAllText(rules));
            Assert.Contains("Successfully added firewall rule: Web \"app\"", output.ToString());
            Assert.Contains("Error adding firewall rule: invalid direction or port.", output.ToString());
            Assert.Contains("Error adding firewall rule: A specified value is not valid:", output.ToString());
            Assert.Contains("dir=sideways", output.ToString());
        }

        [Fact]
        public void MoveDirectoryMovesTheWholeTree()
        {
            var source = StorageTests.NewTree("move");
            var destination = NewFolder("moved");

            IOHelpers.MoveDirectory(source, destination);
            // The second move, made after the source is already gone, must not throw.
            IOHelpers.MoveDirectory(source, destination);

            Assert.False(Directory.Exists(source));
            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "sub", "b.txt")));
        }

        [Fact]
        public void EnvSetterTakesValuesFromSettingsOrDefaults()
        {
            // An existing value is expected to be replaced.
            Environment.SetEnvironmentVariable("SELDETIX_TIMEOUT", "old");
            var setter = new EnvSetter(new Dictionary<string, KeyValuePair<string, string>>
            {
                { "SELDETIX_TIMEOUT", new KeyValuePair<string, string>("Timeout", "1") },
                { "SELDETIX_MISSING", new KeyValuePair<string, string>("MissingKey", "fallback") }
            });
            // Timeout is 3000 in the tests' settings, so the setting wins over both the old
            // variable and the default "1". MissingKey is absent, so its default "fallback" is
            // used.
            Assert.Equal("3000", Environment.GetEnvironmentVariable("SELDETIX_TIMEOUT"));
            Assert.Equal("fallback", Environment.GetEnvironmentVariable("SELDETIX_MISSING"));

            var startInfo = new ProcessStartInfo("true");
            // The same values are also copied into a child process's environment.
            setter.ApplyToProcessStartInfo(startInfo);
            Assert.Equal("3000", startInfo.EnvironmentVariables["SELDETIX_TIMEOUT"]);
            Assert.Equal("fallback", startInfo.EnvironmentVariables["SELDETIX_MISSING"]);
        }

        [Fact]
        public void StepCalculatorScalesProgressIntoEachStep()
        {
            var steps = new StepCalculator(2);
            steps.NextStep(0, 100);
            Assert.Equal(25, steps.CalculateProgress(50));
            steps.NextStep(40, 80);
            // The expected values fit overall = start + (end - start) × ((step - 1) + p/100) /
            // steps. For example, step 2 of 2 at 50 gives 0.75 of the range 40..80, which is 70,
            // and step 1 at 50 gave 0.25 of 0..100, which is 25.
            Assert.Equal(70, steps.CalculateProgress(50));
            // Past the last step, the step and its range stay.
            steps.NextStep(0, 10);
            Assert.Equal(2, steps.CurrentStep);
            // With step and range unchanged, 100 gives (1 + 1) / 2 of 40..80, which is the range
            // end, 80.
            Assert.Equal(80, steps.CalculateProgress(100));
        }

        [Fact]
        public void TypeLessTreatsOnlyBlankStringsAsEmpty()
        {
            Assert.True(TypeLess.IsNullOrWhiteSpace(null));
            Assert.True(TypeLess.IsNullOrWhiteSpace(" "));
            Assert.False(TypeLess.IsNullOrWhiteSpace("a"));
            // A non-string object counts as not blank, even a StringWriter whose text is empty.
            Assert.False(TypeLess.IsNullOrWhiteSpace(new StringWriter()));
        }
    }
}
