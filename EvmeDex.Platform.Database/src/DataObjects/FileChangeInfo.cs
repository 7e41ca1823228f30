/*
 * Pairs a file name with the time it was last modified.
 */
using System;

namespace EvmeDex.Platform.Database.DataObjects
{
    public class FileChangeInfo
    {
        public string FileName { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }
}
