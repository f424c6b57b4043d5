/*
 * Describes one file by size, name parts and path. FileId and FullFileName are read-only, while
 * implementers may set the rest.
 */
namespace Plugin
{
    public interface ICompactFileInfo
    {
        long FileSize { get; set; }       
        string FileName { get; set; }       
        string FileNameWithoutExtension { get; set; }
        string FileId { get; }
        string FileExtension { get; set; }   
        string FilePath { get; set; }       
        string FullFileName { get; }
    }
}
