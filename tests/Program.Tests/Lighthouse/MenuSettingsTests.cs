/*
 * Drives MenuSettings.Load and Save against a file in the test data folder. It covers a missing
 * file, values normalised on save with the former file kept as .bak, and broken, newer or
 * unversioned content falling back to defaults with a message.
 */
using System.IO;
using LighthouseGame;
using Xunit;

namespace Program.Tests.Lighthouse
{
    public class MenuSettingsTests : EngineTest
    {
        private string SettingsFile => Path.Combine(DataFolder, "menu-settings.json");

        [Fact]
        public void MissingFileGivesDefaultsWithoutAnError()
        {
            MenuSettings settings = MenuSettings.Load(SettingsFile, out string error);
            // A missing file is not an error: defaults come back, with Master 80 and width 1920.
            Assert.Null(error);
            Assert.Equal(80, settings.Master);
            Assert.Equal(1920, settings.Width);
        }

        [Fact]
        public void SaveNormalisesAndLoadReadsItBackKeepingTheFormerFileAsBackup()
        {
            var settings = new MenuSettings { Master = 140, Width = 1000, Height = 700, FrameLimit = 75, Sensitivity = float.NaN, Brightness = 50 };
            Assert.True(settings.Save(SettingsFile, out _));
            MenuSettings loaded = MenuSettings.Load(SettingsFile, out string error);
            Assert.Null(error);
            // Save normalises out-of-range values: Master 140 becomes 100, 1000×700 becomes
            // 1920×1080, a frame limit of 75 becomes 60, NaN sensitivity becomes 1 and brightness
            // 50 becomes 70.
            Assert.Equal((100, 1920, 1080, 60, 1f, 70), (loaded.Master, loaded.Width, loaded.Height, loaded.FrameLimit, loaded.Sensitivity, loaded.Brightness));
            loaded.Master = 20;
            loaded.Width = 2560;
            loaded.Height = 1440;
            Assert.True(loaded.Save(SettingsFile, out _));
            Assert.True(MenuSettings.Load(SettingsFile, out _).SameAs(loaded));
            // The second save moved the first file to .bak, which still holds Master 100.
            Assert.Equal(100, MenuSettings.Load(SettingsFile + ".bak", out _).Master);
        }

        /// <summary>
        /// Truncated JSON, Version 2 and a file with no Version each give Master 80 and an error
        /// containing the expected phrase, compared ignoring case.
        /// </summary>
        [Theory]
        [InlineData("{ \"Version\": 1, \"Master\": ")]
        [InlineData("{ \"Version\": 2, \"Master\": 10 }")]
        [InlineData("{ \"Master\": 10 }")]
        public void BrokenNewerOrUnversionedFileFallsBackToDefaultsWithAMessage(string content)
        {
            File.WriteAllText(SettingsFile, content);
            MenuSettings settings = MenuSettings.Load(SettingsFile, out string error);
            Assert.Equal(80, settings.Master);
            Assert.Contains("По умолчанию", error, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
