/*
 * Carries what a modal component editor works with: a title, the component being edited, the
 * repository context, an event aggregator and two services, all fixed at construction. The editor
 * can also signal its host to close by calling RaiseCloseEvent.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows;

using Prism.Events;

using EvmeDex.Platform.Components;
using EvmeDex.Platform.Content;
using EvmeDex.Platform.Views.Common;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer
{
	public sealed class ModalComponentEditorRequestContext : RequestContextBase, IModalComponentEditorRequestContext
	{
		/// <summary>
		/// Title, component, repository context and event aggregator must be non-null or
		/// ArgumentNullException is thrown; the translation and test-browser services are stored
		/// unchecked and may be null.
		/// </summary>
		public ModalComponentEditorRequestContext(string title, Component component, IComponentRepositoryContext context, IEventAggregator eventAggregator, IComponentTranslationService componentTranslationService, ITestBrowserService testBrowserService)
		{
			if (title == null)
				throw new ArgumentNullException("title");
			if (component == null)
				throw new ArgumentNullException("component");
			if (context == null)
				throw new ArgumentNullException("context");
			if (eventAggregator == null)
				throw new ArgumentNullException("eventAggregator");

			this.Title = title;
			this.Component = component;
			this.ComponentRepositoryContext = context;
			this.EventAggregator = eventAggregator;
			this.ComponentTranslationService = componentTranslationService;
			this.TestBrowserService = testBrowserService;
		}

		public override string Title
		{
			get;
		}

		public event EventHandler CloseEvent;

		public Component Component
		{
			get;
		}

		public IComponentRepositoryContext ComponentRepositoryContext
		{
			get;
		}

		public IEventAggregator EventAggregator
		{
			get;
		}

		public IComponentTranslationService ComponentTranslationService
		{
			get;
		}

		public ITestBrowserService TestBrowserService
		{
			get;
		}


		public void RaiseCloseEvent()
		{
			// The null-conditional call makes raising with no subscribers a no-op; subscribers run
			// synchronously on the caller's thread.
			CloseEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
