/*
 * Plain data holder describing one document by type, file extension and title, plus its own and
 * its session's Guids.
 */
using System;
using EvmeDex.Core.Types;

namespace EvmeDex.InterviewServiceContracts.DataStructures
{
    public class DocumentResponseContract
    {     
        public DocumentType DocumentType { get; set; } 
        public string FileExtension { get; set; } 
        public Guid SessionId { get; set; } 
        public Guid DocumentId { get; set; } 
        public string Title { get; set; } 
    }
}
