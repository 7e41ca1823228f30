using System;

namespace EvmeDex.Platform.Components
{
    /// <summary>
    /// Associates file path, component collection, and stored collection mode.
    /// Used, for example, by initialization method. Success of reading is 
    /// when the component collection is non-null.
    /// </summary>
    public class ComponentCollectionDescriptor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath">path to the (expected) file</param>
        /// <param name="componentCollection">the collection</param>
        /// <param name="collectionMode">the special mode, if any</param>
        /// <param name="timeStamp">last time written</param>
        public ComponentCollectionDescriptor(string filePath, ComponentCollection componentCollection, ComponentCollectionMode collectionMode, DateTime? timeStamp)
        {
            // An empty path is rejected the same way as a null one, so a descriptor always names
            // some file.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }
            FilePath = filePath;
            // The collection is required here, so any descriptor that exists holds a non-null
            // collection.
            Collection = componentCollection ?? throw new ArgumentNullException("componentCollection");
            Mode = collectionMode;
            // The time stamp may be null, for example when no file has been written yet.
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// The path to the desired collection's file
        /// </summary>
        public string FilePath { get; }
        /// <summary>
        /// Desired collection
        /// </summary>
        public ComponentCollection Collection { get; }
        /// <summary>
        /// Mode for stored collection
        /// </summary>
        public ComponentCollectionMode Mode { get; }
        /// <summary>
        /// Date/time comp file was last modified
        /// </summary>
        public DateTime? TimeStamp { get; }
    }
}
