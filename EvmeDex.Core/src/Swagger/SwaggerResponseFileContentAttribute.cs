using System;
using System.Net;

namespace EvmeDex.Core.Swagger;

/// <summary>Documents that an API action answers a status code with file content of the given content types.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class SwaggerResponseFileContentAttribute : Attribute
{
  public SwaggerResponseFileContentAttribute(HttpStatusCode statusCode)
  {
    StatusCode = statusCode;
  }

  public HttpStatusCode StatusCode { get; }
  public string[] ContentTypes { get; set; }
  public string Description { get; set; }
}
