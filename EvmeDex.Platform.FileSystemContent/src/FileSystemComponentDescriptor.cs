/*
 * Describes a component by name and type, and finds the actual component through a repository
 * whenever it is asked for. Access mode, collection mode and file path are not stored; each read
 * goes to the repository. Equality and hashing use only the name, so two descriptors with the same
 * name are equal even if their type or value type differs. GetComponentAsync does the same
 * synchronous lookup as GetComponent and returns the result as an already-completed task.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Utility;
using System;
using System.Threading.Tasks;

namespace EvmeDex.Platform.FileSystemContent
{
    internal sealed class FileSystemComponentDescriptor : IComponentDescriptor, System.IEquatable<FileSystemComponentDescriptor>
    {
        private readonly IComponentRepository _componentRepository;


        internal FileSystemComponentDescriptor(IComponentRepository componentRepository, string name, CompType type, ValType valueType = ValType.Undefined)
        {
            // An empty name is rejected as well as null, because the name is the descriptor's
            // whole identity for equality and hashing.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The repository is required because several properties and both lookups read from it.
            _componentRepository = componentRepository ?? throw new ArgumentNullException(nameof(componentRepository));

            Name = name;
            Type = type;
            ValueType = valueType;

            IsOverride = false;
        }

        public override int GetHashCode()
        {
            // Hashing the name alone matches Equals, which compares only names.
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var c = obj as FileSystemComponentDescriptor;

            // Casting to object makes this a reference null check rather than a call to the
            // overloaded == operator.
            if((object)c == null)
            {
                return false;
            }

            return Equals(c);
        }


        public static bool operator ==(FileSystemComponentDescriptor left, FileSystemComponentDescriptor right)
        {
            // This handles both arguments being null, or the same instance, before Equals is
            // reached.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(FileSystemComponentDescriptor left, FileSystemComponentDescriptor right)
        {
            return !(left == right);
        }


        #region IComponentDescriptor Members


        public string Name { get; }

        public CompType Type { get; }

        public ValType ValueType { get; }

        public AccessMode AccessMode
        {
            get { return _componentRepository.AccessMode; }
        }

        public ComponentCollectionMode ComponentCollectionMode
        {
            get { return _componentRepository.ComponentCollectionMode; }
        }

        /// <summary>
        /// This is the only settable member and starts false; equality ignores it.
        /// </summary>
        public bool IsOverride { get; set; }

        public string FilePath
        {
            get { return _componentRepository.FilePath; }
        }

        public Task<Component> GetComponentAsync(bool attachToCollection)
        {
            var component = _componentRepository.FindComponent(Name, Type);
            return Task.FromResult(component);
        }

        public Component GetComponent(bool attachToCollection = true)
        {
            return _componentRepository.FindComponent(Name, Type);
        }

        public bool Equals(FileSystemComponentDescriptor other)
        {
            // other must not be null; Equals(object) and == check for null before calling this.
            return Name == other.Name;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion


    }
}
