// Stand-in for the file-browser sample that SPAXRIS/AgeQuiz/Resources/FilesScripts came with: its `Item`,
// the type of `Disk.it`. Nothing in src/ uses a member of it.
public class Item
{
}
