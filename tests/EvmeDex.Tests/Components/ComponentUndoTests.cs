/*
 * Turns on UndoEnabled for a ComponentCollection, makes one change, then calls Undo and Redo and
 * checks both the contents and the kinds sent through ComponentsUndone. Each event names the
 * action that undoing or redoing carried out, not the change it reverses: undoing an add reports a
 * removal.
 */
using System.Collections.Generic;
using EvmeDex.Platform.Components;
using Xunit;

namespace EvmeDex.Tests.Components
{
	public class ComponentUndoTests
	{
		[Fact]
		public void UndoingAnAddedComponent_RemovesItAndReportsTheRemoval_RedoBringsItBack()
		{
			var collection = new ComponentCollection();
			// Undo is enabled before the add, so the add is recorded and CanUndo turns true.
			collection.UndoEnabled = true;
			var kinds = new List<ComponentUndoneKind>();
			collection.ComponentsUndone += (s, e) => kinds.Add(e.Kind);

			collection.AddComponent(new TextVariable("Client Name"));
			Assert.True(collection.CanUndo);

			collection.Undo();
			Assert.Null(collection.FindComponent("Client Name"));
			Assert.Equal(ComponentUndoneKind.RemoveComponent, Assert.Single(kinds));

			collection.Redo();
			Assert.NotNull(collection.FindComponent("Client Name", CompType.textVarType));
			Assert.Equal(ComponentUndoneKind.AddComponent, kinds[1]);
		}

		[Fact]
		public void UndoingARemovedComponent_PutsItBack()
		{
			var collection = new ComponentCollection();
			collection.AddComponent(new NumberVariable("Fee"));
			// Enabling undo only after Fee is added leaves the add unrecorded, so Undo reverses
			// just the removal.
			collection.UndoEnabled = true;

			collection.RemoveComponent("Fee");
			Assert.Null(collection.FindComponent("Fee"));

			collection.Undo();
			Assert.NotNull(collection.FindComponent("Fee", CompType.numberVarType));
		}

		[Fact]
		public void UndoingAnAddedOption_ReportsItsRemoval_RedoOrUndoingARemovedOne_ReportsTheAdd()
		{
			var collection = new ComponentCollection();
			var choice = new MultipleChoiceVariable("Colour");
			choice.AddOption("Red", "Red");
			collection.AddComponent(choice);
			collection.UndoEnabled = true;
			var kinds = new List<ComponentUndoneKind>();
			collection.ComponentsUndone += (s, e) => kinds.Add(e.Kind);

			choice.AddOption("Blue", "Blue");
			collection.Undo();
			Assert.Equal(1, choice.OptionsCount);
			collection.Redo();
			Assert.Equal(2, choice.OptionsCount);
			// A removal made straight through the Options collection is recorded too.
			choice.Options.RemoveAt(0);
			collection.Undo();
			Assert.Equal(2, choice.OptionsCount);
			// Undoing Blue's add reports ItemRemove, redoing it reports ItemAdd, and undoing the
			// removal reports ItemAdd.
			Assert.Equal(new List<ComponentUndoneKind> { ComponentUndoneKind.ItemRemove, ComponentUndoneKind.ItemAdd, ComponentUndoneKind.ItemAdd }, kinds);
		}
	}
}
