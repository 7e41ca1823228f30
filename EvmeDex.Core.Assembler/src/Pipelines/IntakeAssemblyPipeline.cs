using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvmeDex.Core.Assembler.Pipelines.Steps;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Pipelines
{
    /// <summary>
    /// A specialized AssemblyPipeline that assembles Intake Wizard templates.
    /// </summary>
    public class IntakeAssemblyPipeline : AssemblyPipelineBase<string>
    {
        /// <summary>
        /// Temporary files made during preparation; Dispose deletes them.
        /// </summary>
        private readonly IList<string> _cleanupFilePaths = new List<string>();

        /// <summary>
        /// Creates an instance of an IntakeAssemblyPipeline
        /// </summary>
        /// <param name="formProcFactory">A factory used to create form processors.</param>
        /// <param name="templateContextFactory">A factory used to create templates to assemble.</param>
        /// <param name="steps">A collection of assembly steps to use when assembling intake wizards.</param>
        public IntakeAssemblyPipeline(IFormProcFactory formProcFactory, TemplateContextFactory templateContextFactory, IEnumerable<IAssemblyStep<string>> steps)
            : base(formProcFactory, templateContextFactory, steps)
        {
        }

        /// <summary>
        /// Prepares an Intake template for assembly
        /// </summary>
        /// <param name="templateFilePath">The path to the template being assembled</param>
        /// <param name="assembly">(optional) The asssembly context in use</param>
        /// <returns>The path to the intake template</returns>
        public override string OnPipelineStarting(string templateFilePath, AssemblyBase assembly)
        {
            // The document type is the path of a temporary pseudo-template and not content.
            return PrepareInterviewComponent(templateFilePath, assembly);
        }

        /// <summary>
        /// There's no document to convert; there's nothing to do here.
        /// </summary>
        /// <param name="assembledDocument">The assembled document</param>
        /// <returns>null</returns>
        public override Stream OnPipelineEnding(string assembledDocument) => null;

        /// <summary>
        /// Releases any files that were created during assembly
        /// </summary>
        public override void Dispose()
        {
            // Delete failures are swallowed so that one locked file does not stop the rest of the
            // cleanup or the base dispose.
            foreach (var cleanupFile in _cleanupFilePaths)
            {
                try
                {
                    File.Delete(cleanupFile);
                }
                catch (Exception)
                {
                    // Nothing to do if the file didn't get deleted
                }
            }
            _cleanupFilePaths.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Builds a temporary template in the template's own directory that only references the
        /// interview component.
        /// </summary>
        private string PrepareInterviewComponent(string templateFilePath, AssemblyBase assembly)
        {
            // Get directory for intake template
            var templateDir = Path.GetDirectoryName(templateFilePath);

            // Get preferences file for intake template (ttx)
            var intakeConfigPath = Util.GetTemplateConfigFilePath(templateFilePath);

            // Create temporary intake template name and path
            var tmpFileName = $"~TMP~{Guid.NewGuid()}{".ttx"}";
            // A GUID name keeps concurrent assemblies of the same template from overwriting each
            // other's temporary files.
            var tmpIntakeTemplatePath = Path.Combine(templateDir, tmpFileName);
            var tmpTtxPath = Util.GetTemplateConfigFilePath(tmpIntakeTemplatePath);

            // Track files for cleanup afterwards
            _cleanupFilePaths.Add(tmpIntakeTemplatePath);
            // Both files are added before they are created, so a failure later in this method
            // still leaves them queued for cleanup.
            _cleanupFilePaths.Add(tmpTtxPath);

            // Copy the intake component (ttx) to the temporary ttx file
            File.Copy(intakeConfigPath, tmpTtxPath, true);
            // The copy keeps the source's attributes, so a read-only source would otherwise give a
            // read-only temporary file.
            Util.MakeFileWritable(tmpTtxPath);

            // Get the name of the interview component for this intake by using the assembly "engine"
            assembly.GetIntvwName(templateFilePath, out var intvwCompName);

            // "Compile" the pseudo-template that points to the interview component to run
            File.WriteAllText(tmpIntakeTemplatePath, "«" + intvwCompName + "»", Encoding.UTF8);
            // The returned path becomes AssembledDocument and TemplateFilePath stays the original;
            // steps that need the pseudo-template must read AssembledDocument.
            return tmpIntakeTemplatePath;
        }
    }
}
