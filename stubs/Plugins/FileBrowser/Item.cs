// Stand-in for the file-browser sample that src/Disk.cs, FileFormat.cs, FileItem.cs and FolderItem.cs came with: its `Item`,
// the type of `Disk.it`. Nothing in src/ uses a member of it.
public class Item
{
}
