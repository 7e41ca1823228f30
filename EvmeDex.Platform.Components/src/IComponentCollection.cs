/*
 * Describes an enumerable set of components with its security flags, expiration settings and
 * preferences. It offers lookups by name, optionally filtered by mask, component type or dialog
 * item type, plus searches for a component's linked dialog or database.
 */
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Components
{
	public interface IComponentCollection : IEnumerable<Component>
	{
		bool IsReadOnly { get; }
		SecurityOption SecurityFlags { get; }
		DateTime? ExpirationDate { get; }
		int WarningDays { get; }
		int ExtensionDays { get; }
		Preferences Preferences { get; }
		Component FindComponent(string name);
		Component FindComponentOrThrow(string name);
		Component FindComponent(string name, CompMask componentTypes);
		Component FindComponent(string name, CompType componentType);
		Component FindComponent(string name, DialogItemType dialogItemType);
		Dialog FindLinkedDialog(Component component);
		DataBase FindLinkedDataBase(Component component);
	}
}
