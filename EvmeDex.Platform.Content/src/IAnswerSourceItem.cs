/*
 * Declares the contract for an answer source item: settable state that places it under a
 * FolderAnswerSourceItem parent, and a Copy that returns the concrete AnswerSourceItem type.
 */
using System;
using EvmeDex.Platform.Utility;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Content
{
    /// <summary>
    /// Defines an answer source item.
    /// </summary>
    public interface IAnswerSourceItem
    {
        AnswerSourceItem Copy();
        bool IsLocked { get; set; }
        bool IsNew { get; set; }
        string FullPath { get; set; }
        DateTime LastUsedDateTime { get; set; }
        string Name { get; set; }
        FolderAnswerSourceItem ParentFolder { get; set; }
    }
}
