using Autofac;
using EvmeDex.Core.Assembler.Pipelines;
using EvmeDex.Core.Assembler.Pipelines.Steps;
using EvmeDex.Core.Assembler.Pipelines.Steps.Docx;
using EvmeDex.Core.Assembler.Pipelines.Steps.Intake;
using EvmeDex.Core.Assembler.Pipelines.Steps.Pdf;
using EvmeDex.Core.Assembler.Pipelines.Steps.PlainText;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Core.Assembler.Autofac
{
	/// <summary>
	/// Autofac module that wires each template kind to its pipeline and its steps. Steps register
	/// against the document type the pipeline works on, so a step only reaches pipelines of that
	/// type.
	/// </summary>
	public class BasicAssemblyPipelineModule : Module
	{
		/// <summary>
		/// Set up DI for assembly pipelines
		/// </summary>
		protected override void Load( ContainerBuilder builder )
		{
			// General classes and objects
			builder.Register( c => CFormProcFactory.CreateFormProcFactory() ).As<IFormProcFactory>();

			// Register TemplateContextFactory which requires an instance of TemplateContext, which might require various infrastructure components.
			builder.Register( c => new EvmeDex.Platform.Components.TemplateContextFactory( EvmeDex.Platform.Components.TemplateContext.CreateReadOnly ) ).SingleInstance();

			// Register pipeline factory.
			builder.RegisterType<CorePipelineFactory>();

			// Register various shared infrastructure components
			builder.RegisterType<IdGenerator>().As<IIdGenerator>();

			// Register the DOCX assembly pipeline, as well as supporting steps
			builder.RegisterType<DocxAssemblyPipeline>().As<AssemblyPipelineBase<DocxFile>>();
			// Add DOCX specific steps here
			builder.RegisterType<ExecuteDocxTemplateStep>().As<IAssemblyStep<DocxFile>>();
			// Two steps share the DOCX service, so resolving a collection of DOCX steps yields
			// both. Their order follows registration order, so the template is executed before
			// image fields are resolved.
			builder.RegisterType<ResolveImageFieldsStep>().As<IAssemblyStep<DocxFile>>();

			// Register the PDF assembly pipeline, as well as supporting steps
			builder.RegisterType<PdfAssemblyPipeline>().As<AssemblyPipelineBase<PdfAssemblyDocument>>();
			// Add PDF specific steps here
			builder.RegisterType<ExecutePdfTemplateStep>().As<IAssemblyStep<PdfAssemblyDocument>>();

			// Register the Intake assembly pipeline, as well as supporting steps
			builder.RegisterType<IntakeAssemblyPipeline>().As<AssemblyPipelineBase<string>>();
			// Add Intake specific steps here
			builder.RegisterType<ExecuteIntakeTemplateStep>().As<IAssemblyStep<string>>();

			// Register the plain text assembly pipeline, as well as supporting steps
			builder.RegisterType<PlainTextAssemblyPipeline>().As<AssemblyPipelineBase<TCharVFile>>();
			// Add Plain Text specific steps here
			builder.RegisterType<ExecutePlainTextTemplateStep>().As<IAssemblyStep<TCharVFile>>();
		}
	}
}
