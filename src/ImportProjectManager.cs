/*
 * Imports a project package, chosen through a file browser, into
 * persistentDataPath/<projectsFolder>. CryptoHelper decrypts the file into a temporary zip, which
 * is extracted into a temporary folder. Its projectData.json names the target folder, the whole
 * extraction is copied there, and the project list reloads. Any exception along the way is caught
 * and logged. Nothing is copied unless the target folder is new and the package holds both
 * required files.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using SimpleFileBrowser;

public class ImportProjectManager : MonoBehaviour
{
    [Header("Managers")]
    public ProjectListManager projectListManager;

    [Header("Folders")]
    public string projectsFolder = "Projects";

    public void OpenImportBrowser()
    {
        FileBrowser.SetFilters(
            true,
            new FileBrowser.Filter(
                "ELLEVIK Project",
                ".ltsproject"
            )
        );

        // Makes the package extension the preselected filter.
        FileBrowser.SetDefaultFilter(".ltsproject");

        // Opens in file-pick mode; OnImportSuccess imports only the first path it receives.
        FileBrowser.ShowLoadDialog(
            OnImportSuccess,
            OnImportCancel,
            FileBrowser.PickMode.Files,
            false,
            null,
            null,
            "Selecionar Projeto",
            "Importar"
        );
    }

    private void OnImportSuccess(string[] paths)
    {
        // An empty selection does nothing.
        if (paths.Length == 0)
            return;

        ImportProject(paths[0]);
    }

    private void OnImportCancel()
    {
        Debug.Log("Importação cancelada.");
    }

    private void ImportProject(string filePath)
    {
        try
        {
            Debug.Log("Importando projeto criptografado...");

            // Pasta destino
            string projectsPath = Path.Combine(
                Application.persistentDataPath,
                projectsFolder
            );

            if (!Directory.Exists(projectsPath))
            {
                Directory.CreateDirectory(projectsPath);
            }

            // Caminho temporário do ZIP
            string tempZip = Path.Combine(
                Application.temporaryCachePath,
                "tempProject.zip"
            );

            // The temporary names are fixed, so leftovers from an earlier import are removed
            // first; ZipFile.ExtractToDirectory would throw on files that already exist.
            if (File.Exists(tempZip))
            {
                File.Delete(tempZip);
            }

            // Descriptografa arquivo
            CryptoHelper.DecryptProjectFile(
                filePath,
                tempZip
            );

            Debug.Log("Projeto descriptografado.");

            // Pasta temporária de extração
            string tempExtractPath = Path.Combine(
                Application.temporaryCachePath,
                "ImportedProject"
            );

            if (Directory.Exists(tempExtractPath))
            {
                Directory.Delete(
                    tempExtractPath,
                    true
                );
            }

            ZipFile.ExtractToDirectory(
                tempZip,
                tempExtractPath
            );

            Debug.Log("Projeto extraído.");

            // The package must hold projectData.json and scene.bundle at the root of the zip, not
            // inside a subfolder.
            string extractedRoot = tempExtractPath;

            string jsonPath = Path.Combine(
                extractedRoot,
                "projectData.json"
            );

            // A missing projectData.json throws here, before ValidateProject runs, and the import
            // ends in the catch block.
            string json = File.ReadAllText(jsonPath);

            ProjectData project =
                JsonUtility.FromJson<ProjectData>(json);

            if (project == null)
            {
                Debug.LogError(
                    "Falha ao ler projectData.json"
                );

                return;
            }

            // =====================================
            // GARANTE QUE O PROJETO TENHA UUID
            // =====================================

            string projectId =
                string.IsNullOrEmpty(project.projectId)
                ? Guid.NewGuid().ToString("N").Substring(0, 8)
                : project.projectId;

            // Without a stored id, a random 8-character hex id is taken from a GUID, so a project
            // "Casa" could become "Casa_3f9a1c2e"; a stored id gives the same folder on every
            // import, which the duplicate check below relies on.
            string folderName =
                project.projectName + "_" + projectId;

            string finalProjectPath = Path.Combine(
                projectsPath,
                folderName
            );

            // projectName comes from the package, so a name containing ".." or separators could
            // resolve outside projectsPath; any folder whose full path does not start with
            // projectsPath is rejected.
            if (!IsInsideFolder(projectsPath, finalProjectPath))
            {
                Debug.LogError(
                    "Nome de projeto inválido: " +
                    folderName
                );

                return;
            }

            // Já existe projeto com mesmo UUID
            if (Directory.Exists(finalProjectPath))
            {
                // An existing folder is left untouched, and the import stops with a warning.
                Debug.LogWarning(
                    "Projeto já importado: " +
                    folderName
                );

                return;
            }

            // Runs before copying, so a package missing projectData.json or scene.bundle throws
            // before any project folder is made.
            ValidateProject(extractedRoot);

            CopyDirectory(
                extractedRoot,
                finalProjectPath
            );

            // Remove arquivo temporário
            if (File.Exists(tempZip))
            {
                File.Delete(tempZip);
            }

            // Remove extração temporária
            if (Directory.Exists(tempExtractPath))
            {
                Directory.Delete(
                    tempExtractPath,
                    true
                );
            }

            Debug.Log(
                "Projeto importado com sucesso!"
            );

            // Runs only after a successful copy; projectListManager must be assigned in the
            // inspector.
            projectListManager.LoadProjects();
        }
        catch (Exception ex)
        {
            Debug.LogError(
                "Erro ao importar projeto:\n" +
                ex.Message
            );
        }
    }

    private static bool IsInsideFolder(
        string baseFolder,
        string path)
    {
        // Both paths are made absolute and the base gets exactly one trailing separator, so the
        // prefix test is exact: /data/Projects2/x does not count as inside /data/Projects/.
        string basePath =
            Path.GetFullPath(baseFolder).TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            ) + Path.DirectorySeparatorChar;

        string fullPath = Path.GetFullPath(path);

        // Ordinal comparison is case-sensitive, so paths that differ only in letter case do not
        // match.
        return fullPath.StartsWith(
            basePath,
            StringComparison.Ordinal
        );
    }

    private void ValidateProject(string path)
    {
        string jsonPath = Path.Combine(
            path,
            "projectData.json"
        );

        string bundlePath = Path.Combine(
            path,
            "scene.bundle"
        );

        // Checked in this order, so a package missing both files reports only projectData.json.
        if (!File.Exists(jsonPath))
        {
            throw new Exception(
                "projectData.json não encontrado."
            );
        }

        if (!File.Exists(bundlePath))
        {
            throw new Exception(
                "scene.bundle não encontrado."
            );
        }
    }

    private void CopyDirectory(
        string source,
        string destination)
    {
        // Recursive copy: files at each level are copied with overwrite, then each subfolder is
        // recursed into; CreateDirectory also creates any missing parent folders.
        Directory.CreateDirectory(destination);

        foreach (string file in
            Directory.GetFiles(source))
        {
            string fileName =
                Path.GetFileName(file);

            string destFile =
                Path.Combine(destination, fileName);

            File.Copy(file, destFile, true);
        }

        foreach (string dir in
            Directory.GetDirectories(source))
        {
            string dirName =
                Path.GetFileName(dir);

            string destDir =
                Path.Combine(destination, dirName);

            CopyDirectory(dir, destDir);
        }
    }
}
