/*
 * Replaces picture content controls that are HD fields with their images, passing over the main
 * body first, then each header part, then each footer part, because each part keeps its own image
 * relationships. For each field, the image is fetched from the image source by the GUID in the
 * field's answer. An image part is added under the relationship id "I" plus that answer only when
 * the owning part lacks one, and the control is then swapped for the drawing it contains. The
 * imageSizes dictionary is shared by all three passes and caches pixel sizes per answer, so an
 * image whose part already exists and whose size is known is not fetched again.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using EvmeDex.Core.FileStorage;
using EvmeDex.Core.ImageStorage;
using EvmeDex.Platform.FormProc.OpenXml;
using EvmeDex.Platform.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvmeDex.Core.Assembler.Pipelines.Steps.Docx
{
	/// <summary>
	/// Replaces Image fields in a DOCX package with images from the image storage service.
	/// </summary>
	public class ResolveImageFieldsStep : IAssemblyStep<DocxFile>
	{
		private readonly IAssemblyImageSource _imageSource;

		public ResolveImageFieldsStep(IAssemblyImageSource imageSource)
		{
			_imageSource = imageSource;
		}

		public async Task<AssemblyStepResult> Execute(AssemblyPipelineContext<DocxFile> context, CancellationToken cancellationToken)
		{
			var mainDocumentPart = context.AssembledDocument.Doc.MainDocumentPart;
			Dictionary<string, Size> imageSizes = new Dictionary<string, Size>();

			// Iterate over the images within the Main Document Part of the DOCX
			await AddImagesToMainDocument(mainDocumentPart, imageSizes, cancellationToken);

			// Iterate over the images within the Header(s) of the DOCX
			await AddImagesToHeader(mainDocumentPart, imageSizes, cancellationToken);

			// Iterate over the images within the Footer(s) of the DOCX
			await AddImagesToFooter(mainDocumentPart, imageSizes, cancellationToken);

			return AssemblyStepResult.Success;
		}

		private async Task AddImagesToMainDocument(
			MainDocumentPart mainDocumentPart, 
			Dictionary<string, Size> imageSizes, 
			CancellationToken cancellationToken
			)
		{
			List<SdtElement> imageFields = GetImageFields(mainDocumentPart.Document);
			// Select is lazy, so this sequence enumerates Parts again on every Contains call
			// instead of being captured once here.
			IEnumerable<string> existingPartIds = GetExistingPartIds(mainDocumentPart.Parts);
			foreach (var imageField in imageFields)
			{
				await ReplaceContentControlWithImages(imageField, mainDocumentPart.AddImagePart, existingPartIds, imageSizes, cancellationToken);
			}
		}

		private async Task AddImagesToHeader(
			MainDocumentPart mainDocumentPart, 
			Dictionary<string, Size> imageSizes, 
			CancellationToken cancellationToken
			)
		{
			using (var headerPartEnumerator = mainDocumentPart.HeaderParts.GetEnumerator())
			{
				while (headerPartEnumerator.MoveNext())
				{
					var headerPart = headerPartEnumerator.Current;
					IEnumerable<string> existingPartIds = GetExistingPartIds(headerPart.Parts);
					List<SdtElement> imageFields = GetImageFields(headerPart.Header);
					foreach (var imageField in imageFields)
					{
						await ReplaceContentControlWithImages(imageField, headerPart.AddImagePart, existingPartIds, imageSizes, cancellationToken);
					}
				}
			}
		}

		private async Task AddImagesToFooter(
			MainDocumentPart mainDocumentPart, 
			Dictionary<string, Size> imageSizes, 
			CancellationToken cancellationToken
			)
		{
			using (var footerPartEnumerator = mainDocumentPart.FooterParts.GetEnumerator())
			{
				while (footerPartEnumerator.MoveNext())
				{
					var footerPart = footerPartEnumerator.Current;
					IEnumerable<string> existingPartIds = GetExistingPartIds(footerPart.Parts);
					List<SdtElement> imageFields = GetImageFields(footerPart.Footer);
					foreach (var imageField in imageFields)
					{
						await ReplaceContentControlWithImages(imageField, footerPart.AddImagePart, existingPartIds, imageSizes, cancellationToken);
					}
				}
			}
		}

		private List<SdtElement> GetImageFields(OpenXmlPartRootElement rootElement)
		{
			// A field qualifies only if it is an HD field and its properties hold a picture
			// element; other content controls are left untouched.
			return rootElement.Descendants<SdtElement>()
				.Where(e => DocxBaseFormProc.IsHDField(e) && IsPictureControl(e)).ToList<SdtElement>();
		}

		private IEnumerable<string> GetExistingPartIds(IEnumerable<IdPartPair> parts)
		{
			return parts.Select(p => p.RelationshipId);
		}

		private async Task ReplaceContentControlWithImages(
			SdtElement imageField, 
			Func<string,string,ImagePart> addImagePartDelegate,
			IEnumerable<string> existingPartIds, 
			Dictionary<string, Size> imageSizes, 
			CancellationToken cancellationToken
			)
		{
			string imageAnswer;
			if (imageField.TryGetAnswerData(out imageAnswer))
			{
				// The answer doubles as the relationship id suffix, so every field with the same
				// answer in one part shares a single image part.
				string imagePartId = "I" + imageAnswer;
				int imageWidth = 0;
				int imageHeight = 0;

				if (imageSizes.TryGetValue(imageAnswer, out Size imageSize))
				{
					imageWidth = imageSize.Width;
					imageHeight = imageSize.Height;
				}

				bool partExists = existingPartIds.Contains(imagePartId);

				// Fetching is needed when the part must be created or when no usable size is
				// cached; otherwise the cached size and existing part are reused without any I/O.
				if (!partExists || imageWidth <= 0 || imageHeight <= 0)
				{
					// An answer that is not a GUID makes Guid.Parse throw, and the whole step
					// fails.
					using (var image = await _imageSource.GetImageAsync(Guid.Parse(imageAnswer), asThumbnail: false, cancellationToken: cancellationToken))
					{
						// When the source returns no image, the content control stays in the
						// document unchanged.
						if (image is object)
						{
							using (var imageStream = new MemoryStream())
							{
								// The source stream is disposed as soon as it has been copied into
								// memory, so the buffered copy is read twice below.
								using (image.File)
								{
									await image.File.CopyToAsync(imageStream);
								}

								// Get image dimensions if needed
								if (imageWidth <= 0 || imageHeight <= 0)
								{
									// The stream is rewound before measuring, and again before
									// feeding the part, because each read leaves it at the end.
									imageStream.Position = 0;
									if (TryGetImageSize(imageStream, imageAnswer, out imageWidth, out imageHeight))
									{
										if (imageWidth > 0 && imageHeight > 0)
										{
											// Only positive sizes are cached, so a failed
											// measurement is retried the next time this answer is
											// met.
											imageSizes[imageAnswer] = new Size(imageWidth, imageHeight);
										}
									}
								}

								imageStream.Position = 0;
								if (!partExists)
								{
									// If the image HD Field wasn't used anywhere else then we need to add the image part
									AddImage(addImagePartDelegate, imagePartId, image.MetaInfo.MimeType, imageStream);
								}

								// If the size is still zero, ReplaceFieldWithImage skips scaling
								// and the placeholder keeps its own extent.
								ReplaceFieldWithImage(imageField, imagePartId, imageWidth, imageHeight);
							}
						}
					}
				}
				else
				{
					ReplaceFieldWithImage(imageField, imagePartId, imageWidth, imageHeight);
				}
			}
		}

		private void ReplaceFieldWithImage(SdtElement imageField, string imagePartId, int imageWidth, int imageHeight)
		{
            var sdtContent = imageField.Elements().First(e => e.LocalName == "sdtContent");

			// If we know both the image and content control dimensions then calculate the aspect ratio
			long cHeight, cWidth;
			if (imageWidth > 0 && imageHeight > 0 && 
				TryGetPlaceholderSize(sdtContent, out cWidth, out cHeight) && cHeight > 0 && cWidth > 0)
			{
				// Only one placeholder dimension is shrunk, so the image fits inside it without
				// growing. With a 200x100 image in a 1,000,000 by 1,000,000 EMU placeholder, the
				// ratio is 2.0, newHeight is 500,000 and the height is reduced. With a 100x200
				// image, the ratio is 0.5, newHeight is 2,000,000, which is not smaller, so the
				// width drops to 500,000.
				double aspectRatio = ((double)imageWidth) / imageHeight;

				// Calculate the new height and width based on the aspect ratio
				long newWidth = (long)(cHeight * aspectRatio);
				long newHeight = (long)(cWidth / aspectRatio);
				if (newHeight < cHeight)
				{
					SetPlaceholderHeight(sdtContent, newHeight);
				}
				else if (newWidth < cWidth)
				{
					SetPlaceholderWidth(sdtContent, newWidth);
				}
			}

			// First throws if the placeholder holds no blip; pointing Embed at the relationship id
			// is what makes the drawing show the new image.
			var blip = sdtContent.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First();
			blip.Embed = imagePartId;

			// The parent and next sibling are read before removal so the drawing lands exactly
			// where the control was.
			var parent = imageField.Parent;
			var nextSibling = imageField.NextSibling();
			// Move the content out of the sdtContent, and replace the sdt with it.
			imageField.Remove();
			// Only the first child of sdtContent is kept; any other children are dropped with the
			// control.
			var content = sdtContent.FirstChild;
			content.Remove(); // detach from sdtContent
			if (nextSibling == null)
			{
				parent.AppendChild(content);
			}
			else
			{
				parent.InsertBefore(content, nextSibling);
			}
		}

		private static void AddImage(Func<string, string, ImagePart> newImagePart, string imageId, string mimeType, Stream imageContent)
		{
			using (imageContent)
			{
				// The delegate is AddImagePart of the owning part, so the relationship is created
				// in the body, header or footer being processed.
				var part = newImagePart(mimeType, imageId);
				part.FeedData(imageContent);
			}
		}

		private static bool IsPictureControl(SdtElement element)
		{
			return element.SdtProperties.GetFirstChild<SdtContentPicture>() != null;
		}

		private static bool TryGetImageSize(Stream imageContent, string imageAnswer, out int width, out int height)
		{
			try
			{
				// Only pixel dimensions are needed. Any decode error is logged, and zeros are
				// returned instead of an exception.
				using (var image = System.Drawing.Image.FromStream(imageContent))
				{
					width = image.Width;
					height = image.Height;
				}
				return true;
			}
			catch (Exception e)
			{
				Logger.Log.Error(SubSystem.DocumentAssembly, "Failed to read image stream {ImageId} with error {Message}.", imageAnswer, e.Message);
				width = 0;
				height = 0;
				return false;
			}
		}

		private static bool TryGetPlaceholderSize(OpenXmlElement element, out long width, out long height)
		{
			// The first wp:extent gives the placeholder's displayed size in EMUs; with none, the
			// size is reported as unknown and no scaling happens.
			var extent = element.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
			if (extent != null)
			{
				width = extent.Cx;
				height = extent.Cy;
				return true;
			}
			width = 0;
			height = 0;
			return false;
		}

		private static void SetPlaceholderWidth(OpenXmlElement element, long width)
		{
			// Both wp:extent and the picture's spPr transform extents are updated, so the layout
			// box and the drawn picture keep the same size.
			var extent = element.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
			if (extent != null)
			{
				extent.Cx = width;
			}
			var extents = element.Descendants<DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties>().FirstOrDefault()?.Transform2D?.Extents;
			if (extents != null)
			{
				extents.Cx = width;
			}
		}

		private static void SetPlaceholderHeight(OpenXmlElement element, long height)
		{
			var extent = element.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
			if (extent != null)
			{
				extent.Cy = height;
			}
			var extents = element.Descendants<DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties>().FirstOrDefault()?.Transform2D?.Extents;
			if (extents != null)
			{
				extents.Cy = height;
			}
		}
	}
}
