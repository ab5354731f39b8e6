/*
 * Data contracts for the JSON config: a list of folder entries, each holding a path and whether
 * that folder is locked.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FolderLock
{
    [DataContract]
    internal class AppConfig
    {
        [DataMember]
        public List<FolderEntry> Folders { get; set; }
    }

    [DataContract]
    internal class FolderEntry
    {
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public bool Locked { get; set; }
    }
}
