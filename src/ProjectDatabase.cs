/*
 * Serializable wrapper holding the list of projects, which starts empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ProjectDatabase
{
    public List<ProjectData> projects = new List<ProjectData>();
}
