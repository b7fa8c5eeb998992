// The rules, branches and error paths that the viewer's jobs rest on: the package guard, import and
// open failures, the phone mask, delete confirmation, save gating, the tutorial's paging, and the
// three slips of issue 9.
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Viewer
{
    /// <summary>
    /// Each test runs the viewer against the temporary Assets folder that ViewerTest builds, with
    /// the publisher key pair written into it, and drives the viewer through Run's text commands.
    /// </summary>
    public class ViewerRuleTests : ViewerTest
    {
        [Fact]
        public void Import_RefusesAPlainZipATamperedPackageAndAnotherPublishersPackage()
        {
            // The viewer is started before any package is made, so the key swap further down
            // happens after boot.
            Boot();
            // A zip of the sample project under the package extension, with no header or
            // signature.
            string zip = Path.Combine(DataFolder, "plain.ltsproject");
            ZipFile.CreateFromDirectory(Path.Combine(Assets, "Viewer/SampleProject"), zip);
            string tampered = Pack();
            byte[] bytes = File.ReadAllBytes(tampered);
            // Flips the lowest bit of the twentieth byte from the end, so the length stays the
            // same while the signed content changes.
            bytes[^20] ^= 1;
            File.WriteAllBytes(tampered, bytes);
            string foreign = Pack();
            // Replaces the public key after the foreign package was signed, so that package was
            // made with a private key the viewer no longer matches.
            using (RSA other = RSA.Create(2048)) Write(Path.Combine(Assets, "StreamingAssets/Keys/publicKey.xml"), other.ToXmlString(false));
            // All three packages must fail with the same message.
            foreach (string package in new[] { zip, tampered, foreign })
                Assert.Contains("Erro ao importar projeto:\nProjeto corrompido ou adulterado.", Import(package));
            // A refused import must leave no project folder behind.
            Assert.Empty(Directory.GetDirectories(Persistent("Projects")));
        }

        [Fact]
        public void Import_FindsTheSignatureEndWhateverTheCiphertextAfterItReadsAs()
        {
            // About one package in three hundred has ciphertext that, read as text, hides the
            // separator from a culture-aware search: pack until one does.
            string zip = Path.Combine(DataFolder, "sample.zip"), package = Path.Combine(DataFolder, "sample.ltsproject");
            ZipFile.CreateFromDirectory(Path.Combine(Assets, "Viewer/SampleProject"), zip);
            // Packing is repeated at most 20000 times; if no package hides the separator, the last
            // one is imported anyway.
            for (int i = 0; i < 20000; i++)
            {
                CryptoHelper.EncryptProjectFile(zip, package);
                // Decodes the whole package as UTF-8 and stops once a culture-aware search misses
                // the separator that an ordinal search would find.
                if (Encoding.UTF8.GetString(File.ReadAllBytes(package)).IndexOf("::SIGNATURE_END::", StringComparison.CurrentCulture) < 0) break;
            }
            Boot();
            Assert.Contains("Projeto importado com sucesso!", Import(package));
        }

        [Fact]
        public void Import_SkipsAnImportedProjectRefusesAMissingBundleOrAnEscapingNameAndNamesAnUnnamedId()
        {
            Boot();
            string package = Pack();
            Import(package);
            // A second import of the same package is skipped and names the existing folder.
            Assert.Contains("Projeto já importado: " + Folder, Import(package));
            // Renaming the id gives a new project, so only the missing bundle can fail this
            // import.
            Assert.Contains("scene.bundle não encontrado.", Import(Pack(dir => { Edit(dir, "a1b2c3d4", "semcena"); File.Delete(Path.Combine(dir, "scene.bundle")); })));
            Assert.Contains("Projeto importado com sucesso!", Import(Pack(dir => Edit(dir, "a1b2c3d4", "semcena"))));
            // The name becomes "../../fora", so the folder name built from it would climb out of
            // Projects.
            Assert.Contains("Nome de projeto inválido: ../../fora_a1b2c3d4", Import(Pack(dir => Edit(dir, "Sala de Estar", "../../fora"))));
            // Nothing was written at the place the escaping name points to.
            Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "..", "fora_a1b2c3d4")));
            // With the id replaced by an empty string, the viewer must make up an id of its own.
            Import(Pack(dir => Edit(dir, "a1b2c3d4", "")));
            // Exactly one folder carries eight hex digits other than Folder; "Sala de
            // Estar_semcena" fails the pattern, so only the generated one matches.
            Assert.Single(Directory.GetDirectories(Persistent("Projects")), d => Regex.IsMatch(Path.GetFileName(d), "^Sala de Estar_[0-9a-f]{8}$") && !d.EndsWith(Folder));
            // Cancelling the file picker is reported and imports nothing.
            Assert.Contains("Importação cancelada.", Run("button ImportButton", "cancel"));
        }

        [Fact]
        public void Packing_NeedsThePublishersPrivateKey()
        {
            File.Delete(PrivateKeyFile);
            // Assert.Throws needs the exact type Exception, not a subclass.
            Assert.Equal("PRIVATE KEY não encontrada.", Assert.Throws<Exception>(() => Pack()).Message);
        }

        [Fact]
        public void Open_AMissingOrEmptyBundleStaysOnTheListWithTheLoadingScreenHidden()
        {
            Project(Folder, "Sala de Estar");
            // The project is listed with its bundle path, but the file is removed before boot.
            string bundle = Persistent($"Projects/{Folder}/scene.bundle");
            File.Delete(bundle);
            Boot();
            string missing = Run("button Open", "wait 0.5", "show");
            Assert.Contains("Bundle não encontrado!", missing);
            // A failed open keeps the player on the MainMenu scene.
            Assert.Contains("scene: MainMenu", missing);
            Assert.DoesNotContain("Carregando projeto...", missing);
            // An empty file at the bundle path reaches the next check, which looks for a scene.
            Write(bundle, "");
            Assert.Contains("Nenhuma cena encontrada no bundle!", Run("button Open", "wait 0.5"));
        }

        [Fact]
        public void PhoneMask_FormatsLandlinesAndMobilesAndDropsExtraDigits()
        {
            Project(Folder, "Sala de Estar");
            Boot();
            // Ten digits are read as a landline: area code, then 4 and 4.
            Run("button Client", "type Phone 1134567890");
            Assert.Equal("(11) 3456-7890", Find<TMP_InputField>("Phone").text);
            // Spaces and the dash are stripped; 11 digits become a mobile as 2, 5 and 4, and the
            // trailing 77 is dropped.
            Run("type Phone 11 98765-4321 77");
            Assert.Equal("(11) 98765-4321", Find<TMP_InputField>("Phone").text);
        }

        [Fact]
        public void Delete_NeedsASelectionAndCancelKeepsTheProjects()
        {
            Project(Folder, "Sala de Estar");
            Boot();
            // Two presses of the remove button with nothing ticked report that no project is
            // selected.
            Assert.Contains("Nenhum projeto selecionado.", Run("button RemoveButton", "button RemoveButton"));
            Assert.False(Find<Transform>("ConfirmDeletePanel").gameObject.activeSelf);
            Run("button Select", "button RemoveButton", "button CancelDelete");
            Assert.True(Directory.Exists(Persistent("Projects/" + Folder)));
            // Cancelling leaves removal mode: the tick boxes are hidden and the button shows its
            // first label again.
            Assert.False(Find<Toggle>("Select").gameObject.activeSelf);
            Assert.Contains("text: Remover\nProjetos", Run("show"));
        }

        [Fact]
        public void Save_IsOfferedAfterAChangeOnlyAndAMissingSlotLoadsNothing()
        {
            OpenRoom();
            Button save = Find<Button>("SaveButton"), load = Find<Button>("LoadButton"), pdf = Find<Button>("PdfButton");
            // Right after opening, none of the three buttons can be used.
            Assert.False(save.interactable || load.interactable || pdf.interactable);
            // Reset followed by Load with no saved slot shows the empty-slot text.
            Assert.Contains("text: Slot vazio", Run("button ResetButton", "button LoadButton", "show"));
            // Space opens the material panel and the first material button changes the wall.
            Run("key space", "button MaterialButton(Clone)#1");
            Assert.True(save.interactable);
            Run("button SaveButton");
            // After a save, Save and Load are disabled again and only the PDF button stays usable.
            Assert.Equal((false, false, true), (save.interactable, load.interactable, pdf.interactable));
        }

        [Fact]
        public void Tutorial_NextWrapsAroundAndPreviousStopsAtTheFirstPage()
        {
            Boot();
            Import(Pack());
            // Previous on the first page keeps that page.
            Run("button Open", "wait 1.5", "button TutorialPrevious");
            Assert.True(Find<Transform>("Passo1").gameObject.activeSelf);
            Run("button TutorialNext", "button TutorialNext");
            Assert.True(Find<Transform>("Passo3").gameObject.activeSelf);
            // Next from the third page goes back to the first.
            Run("button TutorialNext");
            Assert.True(Find<Transform>("Passo1").gameObject.activeSelf);
        }

        [Fact]
        public void MaterialPanel_ReopensWithItsMaterialsOnTheSameWallAfterLookingAway()
        {
            OpenRoom();
            // Turning the view 1800 units away closes the panel.
            Run("mouse 1800 0", "wait 0.05");
            Assert.False(Find<UIPanelSlide>("MaterialPanel").IsOpen());
            Run("mouse -1800 0", "wait 0.05");
            Assert.Equal("Paredes", Find<TextMeshProUGUI>("Title").text);
            // Turning back shows the wall panel again with its three materials.
            Assert.Equal(3, Find<Transform>("Content").childCount);
        }

        [Fact]
        public void Save_StoresTheMaterialThatAnUntouchedSurfaceShows()
        {
            OpenRoom();
            // Only the east wall is changed; the north wall keeps the material it had when opened.
            Run("aim East", "key space", "button MaterialButton(Clone)#2", "button SaveButton");
            var save = JsonUtility.FromJson<SaveManager.SaveData>(File.ReadAllText(Persistent($"saves/{Folder}/save_0.json")));
            // materialKeys and materialValues are parallel lists: the north wall key's index gives
            // its stored material index, 1.
            Assert.Equal(1, save.materialValues[save.materialKeys.IndexOf("Room/Walls/North|Wall")]);
            // The project is reopened from the list before loading, so the loaded material cannot
            // be left over from the session.
            Run("button BackButton", "wait 1", "button Open", "wait 1.5", "button LoadButton");
            Assert.Equal("Cinza Urbano", Find<MeshRenderer>("North").sharedMaterial.name);
        }

        [Fact]
        public void InteractHint_IsWrittenWhenTheInteractButtonIsBuilt()
        {
            OpenRoom();
            // After the door leaf is used, the hint changes to the back prompt.
            Assert.Contains("text: [ ESC ] Voltar\n", Run("aim FolhaPorta", "button InteractButton(Clone)", "wait 1", "show"));
            // One turn of the mouse to the sliding door, so that no wall or floor is passed on the way.
            Assert.Contains("text: [ ESPAÇO ] Interagir\n", Run("mouse -1212 0", "wait 0.05", "show"));
            // The raycaster has picked the sliding door as its current target.
            Assert.Equal("PortaCorrer", ((Component)CenterRaycaster.currentInteractable).name);
        }

        /// <summary>
        /// Called from Pack's edit hook on the unpacked copy before it is zipped.
        /// </summary>
        private static void Edit(string folder, string from, string to)
        {
            string file = Path.Combine(folder, "projectData.json");
            // Plain text replacement changes every occurrence in projectData.json, whether it is
            // the name, the id or any other field.
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }
    }
}
