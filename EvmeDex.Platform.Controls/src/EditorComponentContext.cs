/*
 * Adapts either a template repository context or a component repository context to
 * IEditorComponentContext, depending on which constructor is used. Each member checks the template
 * context first and falls back to the component context. The workspace folder is the directory of
 * the chosen context's file path. In template mode, the component repository comes from the
 * template context. Subscriptions to the collection-changed event are forwarded to the wrapped
 * context.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using System;
using System.IO;

namespace EvmeDex.Platform.Controls
{
    public class EditorComponentContext : IEditorComponentContext
    {
        private ITemplateRepositoryContext _templateRepositoryContext;
        private IComponentRepositoryContext _componentRepositoryContext;

        public EditorComponentContext(IComponentRepositoryContext componentRepositoryContext)
        {
            // A null argument throws; the template field stays null, so every member uses this
            // component context.
            _componentRepositoryContext = componentRepositoryContext ?? throw new ArgumentNullException("componentRepositoryContext");
        }

        public EditorComponentContext(ITemplateRepositoryContext templateRepositoryContext)
        {
            _templateRepositoryContext = templateRepositoryContext ?? throw new ArgumentNullException("templateRepositoryContext");
        }

        public string WorkspaceFolderPath
        {
            get {
                if (_templateRepositoryContext != null)
                {
                    // For a FilePath of C:\Work\Main.x, this returns C:\Work.
                    return Path.GetDirectoryName(_templateRepositoryContext.FilePath);
                }
                if (_componentRepositoryContext != null)
                {
                    return Path.GetDirectoryName(_componentRepositoryContext.FilePath);
                }
                // Both constructors reject null, so one field is always set and this null is not
                // reached through the shown constructors.
                return null;
            }
        }

        public IComponentRepositoryContext ComponentRepositoryContext
        {
            get
            {
                if (_templateRepositoryContext != null)
                {
                    return _templateRepositoryContext.ComponentRepositoryContext;
                }
                if (_componentRepositoryContext != null)
                {
                    return _componentRepositoryContext;
                }
                return null;
            }
        }

        /// <summary>
        /// Adding and removing handlers is forwarded to the wrapped context, which holds the
        /// handlers. The else branch relies on the component context being set whenever the
        /// template context is not.
        /// </summary>
        public event EventHandler<ComponentCollectionChangedEventArgs> ComponentCollectionChanged {
            add
            {
                if (_templateRepositoryContext != null)
                {
                    _templateRepositoryContext.ComponentCollectionChanged += value;
                }
                else
                {
                    _componentRepositoryContext.ComponentCollectionChanged += value;
                }
            }
            remove
            {
                if (_templateRepositoryContext != null)
                {
                    _templateRepositoryContext.ComponentCollectionChanged -= value;
                }
                else
                {
                    _componentRepositoryContext.ComponentCollectionChanged -= value;
                }
            }
        }
    }
}
