/*
 * Builds an in-memory tree of IIS metabase web directories and virtual directories from a
 * DirectoryServices entry, recursing through child entries so that each node links to its parent
 * and to its children.
 */
using System.DirectoryServices;

namespace LanteDex.WordFrame.Install.IIS.V6
{
    public class IisSiteDirectory
    {
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public IisSiteDirectoryType DirectoryType { get; set; } //app or vdir
        public IisSiteDirectory ParentDirectory { get; set; }
        public IisSiteDirectoryCollection Children { get; set; }

        /// <summary>
        /// Reads the name and AppFriendlyName through the native ADSI object and classifies the
        /// entry by schema class. Children of any other schema class are skipped, so the
        /// IisException can only come from the entry passed in at the top-level call. The result is
        /// passed as the parent before recursing, so each child's ParentDirectory points at the
        /// node being filled.
        /// </summary>
        public static IisSiteDirectory CreateFromDirectoryEntry(DirectoryEntry dirEntry, IisSiteDirectory parentDirectory)
        {
            IisSiteDirectory result = new IisSiteDirectory();

            ActiveDs.IADs adsDirEntryNativeObject = (ActiveDs.IADs)dirEntry.NativeObject;

            result.Id = adsDirEntryNativeObject.Name;
            result.FriendlyName = (string)adsDirEntryNativeObject.Get("AppFriendlyName");
            result.ParentDirectory = parentDirectory;
            result.Children = new IisSiteDirectoryCollection();

            if (dirEntry.SchemaClassName == "IIsWebDirectory")
            {
                result.DirectoryType = IisSiteDirectoryType.ApplicationDirectory;
            }
            else if (dirEntry.SchemaClassName == "IIsWebVirtualDir")
            {
                result.DirectoryType = IisSiteDirectoryType.VirtualDirectory;
            }
            else
            {
                throw new IisException("Unable to enlist folders of site");
            }

            foreach (DirectoryEntry subDir in dirEntry.Children)
            {
                if (subDir.SchemaClassName == "IIsWebDirectory" || subDir.SchemaClassName == "IIsWebVirtualDir")
                {
                    result.Children.Add(CreateFromDirectoryEntry(subDir, result));
                }
            }

            return result;
        }

    }
}
