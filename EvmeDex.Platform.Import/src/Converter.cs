/*
 * Converts legacy templates and component collections to the newer format, saving templates back
 * over their own path. Each template method picks a form processor from the template type, runs a
 * TextTemplateConverter over it, then saves and closes it. Null-argument checks throw, but
 * exceptions raised inside the try blocks are written to the report as error entries instead of
 * propagating. Form-template conversion also opens a form session with assembly callbacks
 * attached, and releases the session and the factory in finally. Component collections are
 * converted first and analyzed only when the log holds no error.
 */
using System;
using System.Collections.Generic;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.FormProc;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Import
{
	/// <summary>
	/// Contains method for converting legacy instructions and labels.
	/// </summary>
	public static class Converter
	{

		/// <summary>
		/// Converts an HD 11 linear template to HD 12.
		/// </summary>
		public static void ConvertTextTemplateFrom11To12(string filePath,
			ComponentCollection collection,
			ISet<FileDependency> dependencies, 
			string sourceFolderPath, 
			IConversionLog report)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (report == null)
			{
				throw new ArgumentNullException("report");
			}

			try
			{
				// An unsupported template type makes GetTextConverterFormProc throw
				// ArgumentException inside the try, so it is logged rather than thrown to the
				// caller. The using disposes the processor even when conversion fails.
				using (ITextConverterFormProc formProc = GetTextConverterFormProc(filePath, report))
				{
					// When Open returns false, nothing is converted or logged and the method
					// returns quietly.
					if (formProc.Open(filePath))
					{
						TextTemplateConverter converter = new TextTemplateConverter(formProc, collection, dependencies, 
							sourceFolderPath, report, true, string.Empty);
						converter.ConvertFrom11To12();
						// Saving to filePath overwrites the source, so the conversion happens in
						// place.
						formProc.SaveAs(filePath);
						formProc.Close();
					}
				}
			}
			catch (Exception e)
			{
				report.AddErrorEntry(e.Message);
			}
		}

		private static ITextConverterFormProc GetTextConverterFormProc(string filePath, IConversionLog report)
		{
			FileType templateType = Util.GetTemplateType(filePath);
			// Only Word .docx-style and plain text templates are accepted here. Graphic form
			// templates go through GetFormConverterFormProc.
			if (templateType == FileType.MSWordTemplateX)
			{
				return new DocxConverterFormProc(report, new IdGenerator());
			}
			else if (templateType == FileType.PlainTextTemplate)
			{
				return new PlainTextConverterFormProc();
			}
			else
			{
				throw new ArgumentException("Invalid template type.", "filePath");
			}
		}

		/// <summary>
		/// Converts an HD 11 form template to HD 12.
		/// </summary>
		/// <remarks>Only use this method to convert template (.tmplt) files.
		/// Use the other overload to convert component (.cmp) files.
		/// </remarks>
		public static void ConvertFormTemplateFrom11To12(string filePath,
			ComponentCollection collection,
			ISet<FileDependency> dependencies, 
			string sourceFolderPath, 
			IConversionLog report)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}
			if (report == null)
			{
				throw new ArgumentNullException("report");
			}

			// This runs before the try, so a null collection throws instead of being logged. The
			// descriptor path swaps the extension, turning "a.tmplt" into "a.cmp".
			ComponentCollectionDescriptor cmpDesc = new ComponentCollectionDescriptor(
				System.IO.Path.ChangeExtension(filePath, ".cmp"), collection.Snapshot(), ComponentCollectionMode.Primary, null); 
			ITemplateContext context = new TemplateContext(filePath, null, cmpDesc, null);

			// The factory is created outside the try, and finally frees it on every path that
			// enters the try.
			IFormProcFactory formProcFactory = CFormProcFactory.CreateFormProcFactory();

			IHotFormsSession hotFormsSession = null;
			AssemblyBase assemblyBase = null;

			try
			{
				string sessionError;
				// A failed session is turned into an exception so the catch logs it together with
				// the session's error text.
				hotFormsSession = HotForms.CreateSession(HF_STYPE.AUTOMATOR, out sessionError);
				if (hotFormsSession == null)
				{
					throw new Exception("Failed to create form session: " + sessionError);
				}
				assemblyBase = new AssemblyBase(context);
				hotFormsSession.SetEvmeDexAsmCallbacks(assemblyBase);

				using (ITextConverterFormProc formProc = GetFormConverterFormProc(filePath, formProcFactory, hotFormsSession, report))
				{
					if (formProc.Open(filePath))
					{
						TextTemplateConverter converter = new TextTemplateConverter(formProc, collection, dependencies,
							sourceFolderPath, report, true, string.Empty);
						converter.ConvertFrom11To12();
						formProc.SaveAs(filePath);
						formProc.Close();
					}
				}
			}
			catch (Exception e)
			{
				report.AddErrorEntry(e.Message);
			}
			finally
			{
				if (hotFormsSession != null)
				{
					// The assembly callbacks are detached before the session is destroyed.
					hotFormsSession.SetEvmeDexAsmCallbacks(null);
					HotForms.DestroySession(hotFormsSession);
				}
				CFormProcFactory.FreeFormProcFactory(formProcFactory);
			}
		}

		private static ITextConverterFormProc GetFormConverterFormProc(string filePath, IFormProcFactory formProcFactory, IHotFormsSession session, IConversionLog report)
		{
			FileType templateType = Util.GetTemplateType(filePath);
			// Automator templates are the only type this accepts. Any other type throws, and the
			// caller's catch logs it.
			if (templateType == FileType.AutomatorTemplate)
			{
				return new GraphicFormConverterFormProc(formProcFactory, session);
			}
			else
			{
				throw new ArgumentException("Invalid template type.", "filePath");
			}
		}

		/// <summary>
		/// Converts an HD 11 component collection file (.cmp) to HD 12.
		/// </summary>
		/// <remarks>Only use this method to convert component collection (.cmp) files.
		/// Use the other overloads to convert template (.tmplt) files that have not yet been standardized.
		/// </remarks>
		public static void ConvertComponentCollectionTo12(
			ComponentCollection components,
			ISet<FileDependency> dependencies, 
			string sourceFolderPath, 
			IConversionLog report)
		{
			if (components == null)
			{
				throw new ArgumentNullException("components");
			}
			if (dependencies == null)
			{
				throw new ArgumentNullException("dependencies");
			}
			if (sourceFolderPath == null)
			{
				throw new ArgumentNullException("sourceFolderPath");
			}
			if (report == null)
			{
				throw new ArgumentNullException("report");
			}

			try
			{
				ComponentCollectionConverter converter = new ComponentCollectionConverter(components,
					dependencies, sourceFolderPath, report);
				converter.Convert();

				// If no errors occurred during conversion, run some analyses
				if (!report.HasError())
				{
					ComponentAnalyzer.Analyze(components, report, sourceFolderPath);
				}
			}
			catch (Exception e)
			{
				report.AddErrorEntry(e.Message);
			}
		}
	}
}
