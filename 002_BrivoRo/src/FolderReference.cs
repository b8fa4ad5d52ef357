using System;

/// <summary>
/// An inspector field naming a project folder; assets only hold it.
/// </summary>
[Serializable]
public class FolderReference
{
}
