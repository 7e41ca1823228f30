/*
 * A note with two ranges: its reference mark in the text and the note's own text.
 */
using System;

namespace EvmeDex.Platform.WordInterface {
	public interface IWordNote {
		IWordRange ReferenceRange { get; }
		IWordRange Range { get; }
	}
}
