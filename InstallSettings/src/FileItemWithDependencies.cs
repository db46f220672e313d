/*
 * A file item that owns other items, such as the barcode files tied to a rack type; adding a
 * dependant makes this item its parent, so the dependant's install action then follows this item's
 * action.
 */
using System.Collections.Generic;

namespace InstallSettings
{
    public class FileItemWithDependencies : FileItem
    {
        public List<FileItem> Dependants
        {
            get
            {
                return _dependants;
            }
        }

        private readonly List<FileItem> _dependants = new List<FileItem>();

        public FileItemWithDependencies(DirectoryItem sourceRoot, DirectoryItem destinationRoot, string sourceFilePath) 
            : base(sourceRoot, destinationRoot, sourceFilePath)
        {
        }

        public void AddDependant(FileItem dependant)
        {
            dependant.Parent = this;
            _dependants.Add(dependant);
        }
    }
}
