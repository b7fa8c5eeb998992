/*
 * Serializable description of one project. Its folderName is what ClientPanelManager stores as the
 * selected project.
 */
using System;

[Serializable]
public class ProjectData
{
    public string projectId;
    public string viewerVersion;

    public string projectName;
    public string clientName;
    public string description;

    public string sceneName;
    public string thumbnail;
    public string bundleName;

    public string version;
    public string folderName;
}
