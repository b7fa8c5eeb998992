// One test a viewer job (V1-V18 of JOBS.md), each run through the player as a user runs it.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests.Viewer
{
    /// <summary>
    /// These tests set up projects with the ViewerTest helpers (Project, Pack, Import), start
    /// through Boot or OpenRoom, and check the player's printed output together with the files left
    /// under the persistent data folder.
    /// </summary>
    public class ViewerJobTests : ViewerTest
    {
        [Fact]
        public void V1_BootFadesTheLogosInTurnRunsTheLoadingBarThenOpensTheList()
        {
            Start("viewer");
            // The waits add up: the publisher logo shows at 1 s, the partner logo at 3.5 s, the
            // loading text at 6.5 s and the main menu at 10.5 s.
            Assert.Contains("sprite = publisher", Run("wait 1", "inspect Logo Image"));
            Assert.Contains("sprite = partner", Run("wait 2.5", "inspect Logo Image"));
            Assert.Contains("text: Carregando interface...", Run("wait 3", "show"));
            Assert.Contains("scene: MainMenu", Run("wait 4", "show"));
            AssertNoExceptions();
        }

        [Fact]
        public void V2_TheListShowsACardAProjectWithItsClientSaveStatusAndThumbnail()
        {
            // Only the first project has a client and a save; the second, in Folder, has neither,
            // so every card label in both states gets checked.
            Project("Casa Praia_0001", "Casa Praia", client: "Ana Lima", save: true);
            Project(Folder, "Sala de Estar");
            Boot();
            string shown = Run("show");
            foreach (string text in new[] { "Casa Praia", "Cliente: Ana Lima", " Cliente cadastrado", "Save disponível", "Sala de Estar", "Sem cliente cadastrado", " Cliente não cadastrado", "Nenhuma mudança salva" })
                Assert.Contains("text: " + text + "\n", shown);
            // Every card's thumbnail sprite must come from an 8-pixel-wide texture.
            Assert.All(Object.FindObjectsByType<ProjectCardUI>(), card => Assert.Equal(8, card.thumbnailImage.sprite.texture.width));
        }

        [Fact]
        public void V3_DeletingRemovesTheSelectedProjectsFolderOnly()
        {
            Project("Casa A_1", "Casa A");
            Project("Casa B_2", "Casa B");
            Boot();
            // Pressing RemoveButton, Select and RemoveButton again must leave one card selected
            // and bring up the confirmation prompt checked below.
            Run("button RemoveButton", "button Select", "button RemoveButton");
            // Single throws unless exactly one card is selected, and the folder name is read
            // before the delete removes that card.
            string selected = Object.FindObjectsByType<ProjectCardUI>().Single(c => c.IsSelected()).GetProjectData().folderName;
            Assert.Contains("text: Remover os projetos selecionados?", Run("show"));
            Run("button ConfirmDelete");
            Assert.False(Directory.Exists(Persistent("Projects/" + selected)));
            // Only the selected project's folder goes; one folder and one card remain.
            Assert.Single(Directory.GetDirectories(Persistent("Projects")));
            Assert.Single(Object.FindObjectsByType<ProjectCardUI>());
        }

        [Fact]
        public void V4_AnImportedPackageIsVerifiedUnpackedCopiedAndListed()
        {
            Boot();
            string output = Import(Pack());
            Assert.Contains("file dialog: Selecionar Projeto", output);
            Assert.Contains("Projeto importado com sucesso!", output);
            Assert.True(File.Exists(Persistent($"Projects/{Folder}/scene.bundle")));
            // After a successful import, the unpacked copy in the temporary cache is removed.
            Assert.False(Directory.Exists(Path.Combine(Application.temporaryCachePath, "ImportedProject")));
            Assert.Contains("text: Sala de Estar\n", Run("show"));
        }

        [Fact]
        public void V5_APackageHoldsTheHashAndPublisherSignatureOfItsEncryptedZip()
        {
            string package = Pack();
            string zip = Path.Combine(DataFolder, "unpacked.zip");
            CryptoHelper.DecryptProjectFile(package, zip);
            byte[] plain = File.ReadAllBytes(zip);
            string head = Encoding.ASCII.GetString(File.ReadAllBytes(package));
            // The package begins with Header followed by the SHA-256 of the decrypted zip, written
            // as 64 hex characters, which is 32 bytes.
            Assert.StartsWith(Header + CryptoHelper.GenerateSHA256(plain), head);
            // The signature text runs from just after those 64 characters up to the
            // "::SIGNATURE_END::" marker. It must verify against the plain zip bytes.
            string signature = head[(Header.Length + 64)..head.IndexOf("::SIGNATURE_END::", StringComparison.Ordinal)];
            Assert.True(RSAHelper.VerifySignature(plain, signature));
            // The package is read whole as ASCII, and the zip's entry name must not appear in it
            // in readable form, although it is present once the zip is decrypted.
            Assert.DoesNotContain("projectData", head);
            using ZipArchive archive = ZipFile.OpenRead(zip);
            Assert.Contains("projectData.json", archive.Entries.Select(e => e.Name));
        }

        [Fact]
        public void V6_ClientDataIsEditedWithThePhoneMaskSavedAndShownOnTheCard()
        {
            Project(Folder, "Sala de Estar");
            Boot();
            // The phone is typed as 11 bare digits and the client panel is saved; the panel then
            // closes.
            Run("button Client", "type ClientName Maria Souza", "type Phone 11987654321", "type Address Rua das Flores, 10", "button SaveClient");
            string shown = Run("show");
            Assert.Contains("text: Cliente: Maria Souza\n", shown);
            Assert.DoesNotContain("Dados do Cliente", shown);
            var saved = JsonUtility.FromJson<ClientData>(File.ReadAllText(Persistent($"Projects/{Folder}/clientData.json")));
            // The mask turns 11987654321 into "(11) 98765-4321": the two-digit area code in
            // parentheses, then 5 digits, a hyphen and 4 digits.
            Assert.Equal(("(11) 98765-4321", "Rua das Flores, 10"), (saved.phoneNumber, saved.address));
        }

        [Fact]
        public void V7_OpeningAProjectShowsTheLoadingScreenThenItsBundlesScene()
        {
            Boot();
            Import(Pack());
            // The loading text is already shown on the same step as Open, and the room scene
            // follows within 1.5 s.
            Assert.Contains("text: Carregando projeto...", Run("button Open", "show"));
            string room = Run("wait 1.5", "show");
            Assert.Contains("scene: SalaDeEstar", room);
            Assert.Contains("Projeto carregado: " + Folder, room);
            Assert.Contains("text: Projeto: " + Folder, room);
            AssertNoExceptions();
        }

        [Fact]
        public void V8_TheCardOpensTheSavedReport()
        {
            Project(Folder, "Sala de Estar", save: true, report: true);
            Boot();
            Assert.Contains($"Application.OpenURL: file://{Persistent($"Projects/{Folder}/report.pdf")}", Run("button Report"));
        }

        [Fact]
        public void V9_AimingAtASurfaceShowsItsPanelAndHintAndSpaceEntersEditMode()
        {
            OpenRoom();
            string aimed = Run("aim East", "show");
            // The aimed wall's tag is read back as currentTag; the panel for it lists three
            // buttons under Content.
            Assert.Equal("Wall", CenterRaycaster.currentTag);
            Assert.Contains("text: Paredes\n", aimed);
            Assert.Contains("text: [ ESPAÇO ] Interagir\n", aimed);
            Assert.Equal(3, Find<Transform>("Content").childCount);
            string editing = Run("key space", "show");
            // Space frees and shows the cursor for editing; Escape locks and hides it again.
            Assert.Contains("cursor: None, visible", editing);
            Assert.Contains("text: [ ESC ] Voltar\n", editing);
            Assert.Contains("cursor: Locked, hidden", Run("key escape", "show"));
        }

        [Fact]
        public void V10_APanelButtonPutsItsMaterialOnTheAimedSurface()
        {
            OpenRoom();
            // The third MaterialButton clone applies "Madeira Natural" to North and enables
            // saving; V13 shows the same button stored as value 2.
            Run("key space", "button MaterialButton(Clone)#3");
            Assert.Equal("Madeira Natural", Find<MeshRenderer>("North").sharedMaterial.name);
            Assert.True(Find<Button>("SaveButton").interactable);
            // Exactly one one-shot plays on the UISoundManager's source for the click.
            Assert.Equal(1, AudioLog.OneShots(Object.FindAnyObjectByType<UISoundManager>().audioSource));
        }

        [Fact]
        public void V11_APanelButtonSwapsTheFurnitureInTheAimedSlot()
        {
            OpenRoom();
            // The one-second wait lets the furniture swap finish before the active states are
            // checked.
            Run("aim SofaRetrato", "button MaterialButton(Clone)#2", "wait 1");
            Assert.True(Find<Transform>("SofaChaise").gameObject.activeSelf);
            Assert.False(Find<Transform>("SofaRetrato").gameObject.activeSelf);
            // The swap ends the option at unit scale; the model inside keeps its size.
            Assert.Equal(new Vector3(2.2f, 0.8f, 1.4f), Find<Transform>("SofaChaise").GetComponentInChildren<Renderer>().bounds.size);
        }

        [Fact]
        public void V12_TheInteractButtonsWorkTheDoorsLightsAndFireplace()
        {
            OpenRoom();
            Run("aim FolhaPorta", "button InteractButton(Clone)", "wait 1");
            // The hinge must reach 90° about y within one decimal place, and the sliding panel's
            // local x must reach 1.3 within three.
            Assert.Equal(90f, Find<Transform>("Dobradica").localEulerAngles.y, 1);
            Run("aim PainelCorrer", "button ActionButton", "wait 1");
            Assert.Equal(1.3f, Find<Transform>("PainelCorrer").localPosition.x, 3);
            Run("aim Interruptor", "button InteractButton");
            // The switch lights LuzSala on the same step, while the pendant needs the one-second
            // wait to reach intensity 4.
            Assert.True(Find<Light>("LuzSala").enabled);
            Run("aim Pendente", "button InteractButton(Clone)", "wait 1");
            Assert.Equal(4f, Find<Light>("LuzPendente").intensity);
            Run("aim Lareira", "button InteractButton(Clone)");
            Assert.True(Find<Transform>("Fogo").gameObject.activeSelf);
        }

        [Fact]
        public void V13_TheSavedSlotIsLoadedBackAfterReopening()
        {
            OpenRoom();
            Run("key space", "button MaterialButton(Clone)#3", "button SaveButton");
            // The save file is saves/<Folder>/save_0.json; a surface's key joins its path under
            // Room with its tag after a "|".
            var save = JsonUtility.FromJson<SaveManager.SaveData>(File.ReadAllText(Persistent($"saves/{Folder}/save_0.json")));
            Assert.Equal(2, save.materialValues[save.materialKeys.IndexOf("Room/Walls/North|Wall")]);
            Run("button BackButton", "wait 1", "button Open", "wait 1.5");
            // Reopening shows the default "Cinza Urbano" again; only LoadButton brings back the
            // saved material.
            Assert.Equal("Cinza Urbano", Find<MeshRenderer>("North").sharedMaterial.name);
            Run("button LoadButton");
            Assert.Equal("Madeira Natural", Find<MeshRenderer>("North").sharedMaterial.name);
        }

        [Fact]
        public void V14_ResetPutsBackTheOriginalMaterialsAndFurniture()
        {
            OpenRoom();
            // One wall material and one sofa swap are changed; Reset must undo both and disable
            // SaveButton again.
            Run("key space", "button MaterialButton(Clone)#1", "key escape", "aim SofaRetrato", "button MaterialButton(Clone)#2", "wait 1", "button ResetButton");
            Assert.Equal("Cinza Urbano", Find<MeshRenderer>("North").sharedMaterial.name);
            Assert.True(Find<Transform>("SofaRetrato").gameObject.activeSelf);
            Assert.False(Find<Button>("SaveButton").interactable);
        }

        [Fact]
        public void V15_ThePdfAndTextReportsListTheConfiguration()
        {
            OpenRoom();
            Run("key space", "button MaterialButton(Clone)#1", "button SaveButton", "button PdfButton", "button TextReportButton");
            string pdf = PdfText(Persistent($"Projects/{Folder}/report.pdf"));
            foreach (string line in new[] { "(PAREDES)Tj", "Parede Norte : Branco Gelo)Tj", "(PISOS)Tj", "(TETOS)Tj", "(M\u00d3VEIS)Tj", "Sof\u00e1 : SofaRetrato)Tj", "(P\u00e1gina 1)Tj" })
                Assert.Contains(line, pdf);
            string text = File.ReadAllText(Persistent("RelatorioProjeto.txt"));
            // Line endings are normalised to "\n" before matching, so the check does not depend on
            // the platform's newline.
            Assert.Contains("Parede Norte: Branco Gelo\n", text.ReplaceLineEndings("\n"));
            Assert.Contains("Sofá: SofaRetrato", text);
        }

        [Fact]
        public void V16_TheTutorialPausesOnTheFirstVisitOnly()
        {
            Boot();
            Import(Pack());
            Assert.Contains("text: Mire em uma parede, piso ou teto para ver os materiais.", Run("button Open", "wait 1.5", "show"));
            // The first visit shows the tutorial with timeScale at 0; closing it sets timeScale
            // back to 1.
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("text: Aperte ESPAÇO para editar e ESC para voltar.", Run("button TutorialNext", "show"));
            Run("button TutorialClose");
            Assert.Equal(1f, Time.timeScale);
            // On the second opening the room loads but the tutorial text does not return.
            string second = Run("button BackButton", "wait 1", "button Open", "wait 1.5", "show");
            Assert.Contains("scene: SalaDeEstar", second);
            Assert.DoesNotContain("Mire em uma parede", second);
        }

        [Fact]
        public void V17_AClickHighlightsTheObjectUnderThePointer()
        {
            OpenRoom();
            // A click at the screen's centre must tint North's material yellow.
            Run($"pointer {Screen.width / 2} {Screen.height / 2}", "click");
            Assert.Equal(Color.yellow, Find<MeshRenderer>("North").material.color);
        }

        [Fact]
        public void V18_TheStatusBarMirrorsTheLogInItsColourAcrossScenesAndBackReturnsToTheList()
        {
            OpenRoom();
            string list = Run("button BackButton", "wait 0.5", "show");
            Assert.Contains("scene: MainMenu", list);
            // Back on the list, the status bar still shows the "Projeto:" line set in the room
            // scene.
            Assert.Contains("text: Projeto: " + Folder, list);
            string notAPackage = Path.Combine(Assets, "Viewer/SampleProject/thumbnail.png");
            // A PNG given as a package is rejected as corrupt or tampered, and the error is shown
            // on the bar.
            Assert.Contains("text: Erro ao importar projeto:\nProjeto corrompido ou adulterado.", Import(notAPackage) + Run("show"));
            var bar = Object.FindAnyObjectByType<GlobalStatusBar>();
            // Only the green channel is compared, which is enough to tell the bar's error colour
            // apart.
            Assert.Equal(bar.errorColor.g, bar.background.color.g);
        }

        [Fact]
        public void V18_TheSideMenuOpensSettingsThatFadeInAndSetVolumeQualityAndTheDropdownSample()
        {
            Boot();
            Run("button MenuButton", "wait 1", "button SettingsButton");
            Assert.Equal(new Vector2(207f, -435f), ((RectTransform)Find<SideMenuController>("SideMenu").transform).anchoredPosition);
            // Before the 1 s wait, the player finds no QualityNext button to press.
            Assert.Contains("button: no button named", Run("button QualityNext"));
            Assert.Contains("text: 0.25\n", Run("wait 1", "type VolumeSlider 0.25", "show"));
            // The slider value reaches the label, AudioListener.volume and the "MasterVolume"
            // PlayerPrefs key alike.
            Assert.Equal((0.25f, 0.25f), (AudioListener.volume, PlayerPrefs.GetFloat("MasterVolume")));
            Assert.Contains("text: Very Low\n", Run("button QualityNext", "button QualityNext", "button QualityNext", "show"));
            // Checking with nothing selected reports an error; once option 1 is chosen, the check
            // lists "0 - 1".
            Assert.Contains("text: Error: Please make a selection", Run("button DropdownCheck", "show"));
            Assert.Contains("text: Selected values:\n0 - 1", Run("type DropdownPlaceholder 1", "button DropdownCheck", "show"));
            Run("button CloseSettings");
            Assert.False(Find<UIFadeIn>("SettingsPanel").gameObject.activeSelf);
        }

        [Fact]
        public void V18_TheMenuReadsTheClientRecordAndProjectDatabaseClearsProjectsAndReloads()
        {
            Write(Persistent("clientData.json"), "{\"clientName\":\"Cliente Geral\"}");
            // projects.json is deleted before Boot, which must write it again with an empty
            // project list.
            File.Delete(Path.Combine(Assets, "StreamingAssets/projects.json"));
            Project(Folder, "Sala de Estar");
            // The client record at the persistent root supplies the menu's "Cliente:" line.
            Assert.Contains("text: Cliente: Cliente Geral\n", Boot() + Run("show"));
            Assert.True(File.Exists(Path.Combine(Assets, "StreamingAssets/projects.json")));
            Assert.Empty(ProjectDatabaseManager.database.projects);
            Run("button MenuButton", "wait 1", "button ClearProjects");
            // ClearProjects empties the Projects folder and removes every card.
            Assert.Empty(Directory.GetDirectories(Persistent("Projects")));
            Assert.Empty(Object.FindObjectsByType<ProjectCardUI>());
            var before = Object.FindAnyObjectByType<ProjectListManager>();
            Assert.Contains("text: Carregando projeto...", Run("button RefreshButton", "show"));
            Run("wait 0.5");
            // After Refresh, a different ProjectListManager instance exists, so the list was
            // rebuilt rather than updated in place.
            Assert.NotSame(before, Object.FindAnyObjectByType<ProjectListManager>());
        }

        // The text of a PDF's compressed content streams, as Latin-1.
        private static string PdfText(string path)
        {
            // Latin-1 maps each byte to one character and back, so the stream bytes survive the
            // string round trip unchanged.
            var text = new StringBuilder();
            // Singleline lets "." span newlines, and the lazy match stops at the first endstream
            // after each stream.
            foreach (Match stream in Regex.Matches(Encoding.Latin1.GetString(File.ReadAllBytes(path)), @"stream\r?\n(.*?)endstream", RegexOptions.Singleline))
            {
                // Streams that are not zlib data throw InvalidDataException and are skipped,
                // keeping only the inflated ones.
                try
                {
                    // ZLibStream reads the zlib header that PDF Flate streams carry and inflates
                    // the data behind it.
                    using var inflate = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(stream.Groups[1].Value)), CompressionMode.Decompress);
                    using var reader = new StreamReader(inflate, Encoding.Latin1);
                    text.Append(reader.ReadToEnd());
                }
                catch (InvalidDataException) { }
            }
            return text.ToString();
        }
    }
}
