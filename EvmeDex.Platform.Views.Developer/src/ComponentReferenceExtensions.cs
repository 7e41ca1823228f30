/*
 * Reduces component references to one per key, ordered in three groups. Component-to-component
 * references come first, then local template references, then non-local ones. The input is split
 * by runtime type in one pass, and each group is de-duplicated and sorted ignoring case. The first
 * matching reference in input order stands for each key, and references of any other type are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Platform.Views.Developer
{
  public static class ComponentReferenceExtensions
  {
    public static IEnumerable<ComponentReference> TrimAndSort(this IEnumerable<ComponentReference> references)
    {
      // A null sequence throws, while an empty one yields an empty list.
      if (references == null)
        throw new ArgumentNullException("references");

      List<ComponentToComponentReference> componentReferences = new List<ComponentToComponentReference>();
      List<TemplateToComponentReference> localTemplateReferences = new List<TemplateToComponentReference>();
      List<TemplateToComponentReference> otherTemplateReferences = new List<TemplateToComponentReference>();
      List<ComponentReference> result = new List<ComponentReference>();
      foreach (ComponentReference componentReference in references)
      {
        ComponentToComponentReference componentToComponent = componentReference as ComponentToComponentReference;
        if (componentToComponent != null)
        {
          componentReferences.Add(componentToComponent);
        }
        else
        {
          TemplateToComponentReference templateReference = componentReference as TemplateToComponentReference;
          if (templateReference != null)
          {
            if (templateReference.IsLocal)
            {
              localTemplateReferences.Add(templateReference);
            }
            else
            {
              otherTemplateReferences.Add(templateReference);
            }
          }
        }
      }

      // Component references are grouped by file name, then by component name, both ignoring case.
      // For example, (b.dll,X), (A.dll,Y), (a.dll,y) yields (A.dll,Y), then (b.dll,X).
      foreach (string fileName in componentReferences.Select(r => r.FileName).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
      {
        foreach (string componentName in componentReferences.Where(r => fileName.Equals(r.FileName, StringComparison.OrdinalIgnoreCase)).Select(r => r.ComponentName).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
        {
          // The exact-case match finds the reference that Distinct kept, which is the first casing
          // seen.
          result.Add(componentReferences.Where(r => fileName.Equals(r.FileName, StringComparison.OrdinalIgnoreCase) && r.ComponentName == componentName).First());
        }
      }

      // Template references are keyed by file name alone, and local ones always precede non-local
      // ones.
      foreach (string fileName in localTemplateReferences.Select(r => r.FileName).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
      {
        result.Add(localTemplateReferences.Where(r => fileName.Equals(r.FileName, StringComparison.OrdinalIgnoreCase)).First());
      }

      foreach (string fileName in otherTemplateReferences.Select(r => r.FileName).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
      {
        result.Add(otherTemplateReferences.Where(r => fileName.Equals(r.FileName, StringComparison.OrdinalIgnoreCase)).First());
      }

      return result;
    }
  }
}
