/*
 * Pairs a file name with a de-duplicated list of component references and a bindable Update flag.
 * The flag starts true and raises change notification only when its value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace EvmeDex.Platform.Views.Developer.ComponentStudio
{
    public class ComponentFileReference : BindableBase
    {
        public ComponentFileReference(string fileName, List<ComponentReference> references)
        {
            // Empty or whitespace-only names are rejected too, but they are still reported as
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (references == null)
            {
                throw new ArgumentNullException(nameof(references));
            }

            FileName = fileName;
            // Distinct uses ComponentReference's default equality, and ToList builds a new list,
            // so the caller's list is not shared.
            References = references.Distinct().ToList();
        }

        public string FileName { get; set; }

        public bool Update
        {
            get => _update;
            set
            {
                if (_update != value)
                {
                    _update = value;
                    RaisePropertyChanged();
                }
            }
        }

        public List<ComponentReference> References { get; set; }

        private bool _update = true;
    }
}
