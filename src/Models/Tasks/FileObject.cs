/*
 * Holds a file's name and URL; ImageUri and Content simply return Url and FileName under other
 * names.
 */
namespace GarroVia.Core.Models.Tasks
{
    public class FileObject
    {
        public string FileName { get; set; }
        public string Url { get; set; }
        // The names AddTaskView binds to.
        public string ImageUri => Url;
        public string Content => FileName;
    }
}
