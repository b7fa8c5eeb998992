// The main menu's jobs (L1-L5), the return to it (L15) and the photo archive seen from it (L27).
using System.IO;
using System.Linq;
using LighthouseGame;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Program.Tests.Lighthouse
{
    /// <summary>
    /// Each test runs the game from its main menu and reads files under
    /// Application.persistentDataPath, where the menu keeps its settings file and the BestPhotos
    /// archive.
    /// </summary>
    public class MenuJobTests : LighthouseTest
    {
        private string Persistent => Application.persistentDataPath;

        [Fact]
        public void L1_TheMenuOpensOnItsHomePageWithTheWordmarkMusicAndBestScore()
        {
            // The best score is stored in PlayerPrefs before the menu opens. The gallery must show
            // it as 1 234, grouped with a no-break space.
            PlayerPrefs.SetInt("Lighthouse.Blockout.Best", 1234);
            PlayerPrefs.Save();
            OpenMenu();
            string home = Run("show");
            Assert.Contains("scene: MainMenu", home);
            // The menu leaves the cursor unlocked and visible.
            Assert.Contains("cursor: None, visible", home);
            Assert.Contains("text: Начать вахту", home);
            Assert.NotNull(((Image)UnityEngine.StandIn.UiToolkit.Find("wordmark")).vectorImage);
            var music = Find<AudioSource>("Menu music");
            // The menu music must be playing and set to loop.
            Assert.True(music.isPlaying && music.loop);

            Run("button open-gallery");
            Assert.Equal("1\u00a0234 очков", Text("best-score"));
            AssertNoExceptions();
        }

        [Fact]
        public void L2_SettingsEditADraftThatPreviewsAndApplySavesItWhileADisplayChangeReverts()
        {
            // A broken settings file is written first. The menu still opens on defaults, with the
            // listener volume at 0.8.
            File.WriteAllText(Path.Combine(Persistent, "menu-settings.json"), "{ broken");
            OpenMenu();
            Assert.Equal(.8f, AudioListener.volume, 3);

            // The master slider, next after the audio tab, is turned up: previewed at once, saved by Apply.
            Assert.Contains("text: 100%", Run("button open-settings", "key tab", "key end", "show"));
            // The draft is previewed: the listener volume is already 1 before anything is applied.
            Assert.Equal(1f, AudioListener.volume);
            // Turning vsync off in the draft and applying saves both changes, and the saved file
            // and QualitySettings.vSyncCount must agree.
            Run("button tab-video", "button vsync", "button apply-settings");
            Assert.Equal("Настройки сохранены", Text("settings-status"));
            MenuSettings saved = MenuSettings.Load(Path.Combine(Persistent, "menu-settings.json"), out _);
            Assert.True(saved.Master == 100 && !saved.VSync && QualitySettings.vSyncCount == 0);

            // Reset and leaving the page drop the draft; the saved settings come back.
            Run("button reset-settings");
            // Reset previews the defaults, 0.8, without saving. Going back then restores the saved
            // 100%.
            Assert.Equal(.8f, AudioListener.volume, 3);
            Run("button settings-back");
            Assert.Equal(1f, AudioListener.volume);

            // A new resolution asks to be kept and reverts after 15 s.
            Run("button open-settings", "button tab-video", "button resolution", "key downArrow", "key enter", "button apply-settings");
            // Apply sets the new width, 2560, at once and opens the keep dialog with its
            // countdown.
            Assert.True(Shown("dialog"));
            Assert.Equal("Автоматический возврат через 15 с.", Text("dialog-copy"));
            Assert.Equal(2560, Screen.width);
            // 15.2 s outlasts the 15 s countdown. The width returns to 1920 and the file keeps
            // 1920, so the unconfirmed change is not saved.
            Run("wait 15.2");
            Assert.False(Shown("dialog"));
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1920, MenuSettings.Load(Path.Combine(Persistent, "menu-settings.json"), out _).Width);
            AssertNoExceptions();
        }
    
        [Fact]
        public void L3_AChoiceOpensByMouseOrArrowAndIsPickedWithHomeEndAndEnterOrDismissedWithEscape()
        {
            OpenMenu();
            Run("button open-settings", "button tab-video", "button display");
            Assert.True(Shown("choice-popup"));
            // End moves to the last option, and Enter picks it and closes the popup. The field
            // then shows the picked option's text.
            Run("key end", "key enter");
            Assert.False(Shown("choice-popup"));
            Assert.Contains("text: В окне", Run("show"));
            // The up arrow reopens the popup from the keyboard, and Home moves to the first option
            // without picking it.
            Run("key upArrow", "key home");
            Assert.True(Shown("choice-popup"));
            // Escape closes only the popup: the settings page stays open and the earlier choice is
            // kept.
            Run("key escape");
            Assert.False(Shown("choice-popup"));
            Assert.True(Shown("settings"));
            Assert.Contains("text: В окне", Run("show"));
            AssertNoExceptions();
        }

        [Fact]
        public void L4_TheGalleryShowsTheArchivedPhotosAndItsViewerStepsThroughThem()
        {
            // The archive is filled directly before the menu opens, with two photos priced 180 and
            // 140 from one run that scored 320.
            var archive = new PhotoArchive(Path.Combine(Persistent, "BestPhotos"), 0);
            foreach (var (label, price) in new[] { ("Смерч из грозовой тучи", 180), ("Кракен", 140) })
                archive.Record(new BlockoutShot { Label = label, Price = price, Image = new Texture2D(8, 8, TextureFormat.RGB24, false) }, 320, isRun: true);
            OpenMenu();
            string gallery = Run("button open-gallery", "show");
            Assert.Contains("text: Смерч из грозовой тучи", gallery);
            Assert.Contains("text: 140 очк.", gallery);

            // Photo buttons are numbered from 0, so archive-photo-1 opens the second photo, shown
            // as 2 / 2.
            Run("button archive-photo-1");
            Assert.True(Shown("photo-viewer"));
            Assert.Equal(("2 / 2", "Кракен"), (Text("viewer-position"), Text("viewer-title")));
            // Next from the last photo wraps to the first, and previous wraps back.
            Run("button viewer-next");
            Assert.Equal("1 / 2", Text("viewer-position"));
            Run("button viewer-prev");
            Assert.Equal("2 / 2", Text("viewer-position"));
            Run("button viewer-close");
            Assert.False(Shown("photo-viewer"));
            AssertNoExceptions();
        }

        [Fact]
        public void L5_EscapePeelsThePopupThePageAndAsksBeforeQuitting()
        {
            OpenMenu();
            // Escape peels one layer at a time: first the popup, then the settings page, then,
            // from home, it opens the quit dialog.
            Run("button open-settings", "button tab-video", "button display", "key escape");
            Assert.True(Shown("settings") && !Shown("choice-popup"));
            Run("key escape");
            Assert.True(Shown("home"));
            Run("key escape");
            Assert.True(Shown("dialog"));
            Assert.Equal("Выйти из игры?", Text("dialog-title"));
            // Escape in the dialog cancels it, so the player has not finished. Only the quit
            // button followed by confirmation ends the game.
            Run("key escape");
            Assert.False(Shown("dialog"));
            Assert.False(Player.Finished);
            Run("button quit", "button dialog-confirm");
            Assert.True(Player.Finished);
            AssertNoExceptions();
        }

        [Fact]
        public void L15_ReturningToTheMenuRecordsTheWatchsPhotosAndBest()
        {
            Play();
            // One photo of the ship earns 80 points before the keeper leaves through the pause
            // menu.
            Assert.Contains("+80", Photo("Coastal ship 1"));
            Run("key escape", "button pause-exit", "wait 0.5");
            Assert.Contains("scene: MainMenu", Run("show"));
            // Reopening the archive from disk shows the watch was recorded on the way out: best
            // 80, one photo and one JPEG file.
            PhotoArchiveData archived = new PhotoArchive(Path.Combine(Persistent, "BestPhotos"), 0).Data;
            Assert.Equal(80, archived.Best);
            Assert.Equal("Фрегат «Меридиан»", Assert.Single(archived.Photos).Label);
            Assert.Single(Directory.GetFiles(Path.Combine(Persistent, "BestPhotos"), "*.jpg"));
            Assert.Contains("text: Фрегат «Меридиан»", Run("button open-gallery", "show"));
            AssertNoExceptions();
        }

        [Fact]
        public void L27_ADamagedArchiveIsRecoveredFromItsBackupAndTheNextPhotoIsSaved()
        {
            string folder = Path.Combine(Persistent, "BestPhotos");
            var archive = new PhotoArchive(folder, 0);
            archive.Record(new BlockoutShot { Label = "Болид над проливом", Price = 150, Image = new Texture2D(8, 8, TextureFormat.RGB24, false) }, 150, isRun: true);
            archive.Record(new BlockoutShot { Label = "Полярная завеса", Price = 120, Image = new Texture2D(8, 8, TextureFormat.RGB24, false) }, 270, isRun: true);
            // Two photos are recorded, and then the manifest is overwritten with truncated JSON.
            File.WriteAllText(Path.Combine(folder, "archive.json"), "{ \"Version\": 1, \"Photos\": [");

            OpenMenu();
            string gallery = Run("button open-gallery", "show");
            // The gallery reports the damage, keeps the broken file under a corrupt-suffixed name,
            // and lists photos from the backup.
            Assert.Contains("text: Архив повреждён. Исходный файл сохранён.", gallery);
            Assert.Contains("text: Болид над проливом", gallery);
            Assert.Single(Directory.GetFiles(folder, "archive.json.corrupt-*"));

            Run("button gallery-back", "button play", "wait 0.5");
            Assert.Contains("+80", Photo("Coastal ship 1"));
            Assert.DoesNotContain("не сохранён", Session.Message);
            // The backup held only the 150-point photo, so the 120-point one is gone. The new
            // 80-point photo is saved after it, giving 150 then 80.
            Assert.Equal(new[] { 150, 80 }, new PhotoArchive(folder, 0).Data.Photos.Select(p => p.Price));
            AssertNoExceptions();
        }
    }
}
