// Stand-in for Microsoft.Owin.StaticFiles (StaticFileOptions, StaticFileResponseContext, UseStaticFiles) and
// Microsoft.Owin.FileSystems (IFileSystem, PhysicalFileSystem): serves GET/HEAD for files under RequestPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.FileSystems
{
	public interface IFileSystem
	{
		/// <summary>Finds the file at <paramref name="subpath"/> ("/a/b.html"); null path when there is none.</summary>
		bool TryGetFileInfo(string subpath, out string physicalPath);
	}

	public class PhysicalFileSystem : IFileSystem
	{
		readonly string _root;

		public PhysicalFileSystem(string root)
		{
			_root = Path.GetFullPath(root);
		}

		public bool TryGetFileInfo(string subpath, out string physicalPath)
		{
			physicalPath = null;
			var relative = (subpath ?? string.Empty).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
			var full = Path.GetFullPath(Path.Combine(_root, relative));
			// Nothing outside the root is served.
			if (!full.StartsWith(_root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || !File.Exists(full))
				return false;
			physicalPath = full;
			return true;
		}
	}
}

namespace Microsoft.Owin.StaticFiles
{
	public class StaticFileResponseContext
	{
		public IOwinContext OwinContext { get; internal set; }
	}

	public class StaticFileOptions
	{
		public PathString RequestPath { get; set; }
		public IFileSystem FileSystem { get; set; }
		public Action<StaticFileResponseContext> OnPrepareResponse { get; set; }
	}
}

namespace Owin
{
	public static class StaticFileExtensions
	{
		public static IAppBuilder UseStaticFiles(this IAppBuilder app, StaticFileOptions options)
		{
			var fileSystem = options.FileSystem ?? new PhysicalFileSystem(".");
			Func<IOwinContext, Func<Task>, Task> middleware = async (context, next) =>
			{
				var method = context.Request.Method;
				if ((method == "GET" || method == "HEAD")
					&& context.Request.Path.StartsWithSegments(options.RequestPath, out var subpath)
					&& fileSystem.TryGetFileInfo(subpath.Value, out var physicalPath))
				{
					context.Response.StatusCode = 200;
					// Any existing file is served with MimeMapping's type, whereas
					// Microsoft.Owin.StaticFiles by default passes unknown extensions on, and also
					// handles ETag, Last-Modified and Range headers, which this stub never sets or
					// reads.
					context.Response.ContentType = MimeMapping.GetMimeMapping(physicalPath);
					options.OnPrepareResponse?.Invoke(new StaticFileResponseContext { OwinContext = context });
					if (method == "GET")
						using (var file = File.OpenRead(physicalPath))
							await file.CopyToAsync(context.Response.Body).ConfigureAwait(false);
					return;
				}
				await next().ConfigureAwait(false);
			};
			return app.Use(middleware);
		}
	}
}
