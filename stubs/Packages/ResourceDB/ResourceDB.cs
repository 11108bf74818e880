// Stand-in for the ResourceDB utility (an index of the project's Resources folders): a folder's
// children are the assets that Resources.LoadAll finds under that path (those registered with the
// Resources stand-in); a folder with nothing registered has no children.
using System.Collections.Generic;
using UnityEngine;

public static partial class ResourceDB
{
    public static ResourceItem GetFolder(string path)
    {
        ResourceItem folder = new ResourceItem();
        foreach (Object asset in Resources.LoadAll(path))
            folder.childs.Add(new ResourceItem());
        return folder;
    }
}

public partial class ResourceItem
{
    public List<ResourceItem> childs = new List<ResourceItem>();
}
