// A viewer run through the player in a data folder of its own: Application.dataPath is a temporary
// Assets folder with the viewer's placeholders and a publisher key pair made for the test (no key
// pair is committed), and projects are packed as the README's steps pack them.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Program.Tests.Viewer
{
    public abstract class ViewerTest : ProgramTest
    {
        protected const string Folder = "Sala de Estar_a1b2c3d4";
        private static readonly RSA Publisher = RSA.Create(2048);
        private readonly string _previousDataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
        protected readonly string Assets;

        protected ViewerTest()
        {
            Assets = Path.Combine(DataFolder, "Assets");
            string repo = RepoAssets();
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "Viewer"), "*", SearchOption.AllDirectories).Append(Path.Combine(repo, "StreamingAssets/projects.json")))
            {
                string copy = Path.Combine(Assets, Path.GetRelativePath(repo, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Assets);
            Write(PrivateKeyFile, Publisher.ToXmlString(true));
            Write(Path.Combine(Assets, "StreamingAssets/Keys/publicKey.xml"), Publisher.ToXmlString(false));
            // A run of the program starts with its statics as a fresh process has them.
            UIPanelManager.blockHintText = false;
        }

        public override void Dispose()
        {
            // As the program quits: every object is disabled and destroyed, so static events forget them.
            foreach (GameObject go in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include).Where(go => !go.transform.parent))
                Object.DestroyImmediate(go);
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", _previousDataPath);
            base.Dispose();
        }

        /// <summary>Where RSAHelper reads the publisher's private key, under Application.dataPath.</summary>
        protected static string PrivateKeyFile => (string)typeof(RSAHelper).GetProperty("PrivateKeyPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>The package header that CryptoHelper writes and checks.</summary>
        protected static string Header => (string)typeof(CryptoHelper).GetField("HEADER", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static string RepoAssets([CallerFilePath] string source = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "Assets"));

        protected static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        protected string Persistent(string path) => Path.Combine(Application.persistentDataPath, path);

        /// <summary>A project already in the list: its folder under Projects, with client data, a save and a report if asked.</summary>
        protected void Project(string folder, string name, string client = null, bool save = false, bool report = false)
        {
            string root = Persistent("Projects/" + folder);
            Write(Path.Combine(root, "projectData.json"), $"{{\"projectName\":\"{name}\",\"thumbnail\":\"thumbnail.png\",\"bundleName\":\"scene.bundle\"}}");
            foreach (string file in new[] { "thumbnail.png", "scene.bundle" })
                File.Copy(Path.Combine(Assets, "Viewer/SampleProject", file), Path.Combine(root, file));
            if (client is not null) Write(Path.Combine(root, "clientData.json"), $"{{\"clientName\":\"{client}\"}}");
            if (save) Write(Persistent($"saves/{folder}/save_0.json"), "{}");
            if (report) Write(Path.Combine(root, "report.pdf"), "%PDF-1.4");
        }

        /// <summary>Packs the sample project (after an optional edit of its folder) as the README does; returns the package.</summary>
        protected string Pack(Action<string> edit = null)
        {
            string source = Path.Combine(DataFolder, "source-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(source);
            foreach (string file in Directory.GetFiles(Path.Combine(Assets, "Viewer/SampleProject")))
                File.Copy(file, Path.Combine(source, Path.GetFileName(file)));
            edit?.Invoke(source);
            string zip = source + ".zip", package = source + ".ltsproject";
            ZipFile.CreateFromDirectory(source, zip);
            CryptoHelper.EncryptProjectFile(zip, package);
            return package;
        }

        /// <summary>Starts the viewer and waits through the boot into the project list.</summary>
        protected string Boot()
        {
            Start("viewer");
            return Run("wait 10");
        }

        protected string Import(string package) => Run("button ImportButton", $"pick {package}");

        /// <summary>Boots, imports the sample project, opens it and closes the tutorial: the player faces the north wall.</summary>
        protected string OpenRoom()
        {
            Boot();
            Import(Pack());
            return Run("button Open", "wait 1.5", "button TutorialClose", "wait 0.5");
        }

        protected static T Find<T>(string name) where T : Component =>
            Object.FindObjectsByType<T>(FindObjectsInactive.Include).First(c => c.name == name);
    }
}
