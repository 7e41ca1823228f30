/*
 * Compares template links by Source.Id, Target.Id and TemplateType, reading the navigations rather
 * than the key columns, so both navigations must be set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace EvmeDex.Platform.Database.Models
{
	public class TemplateToTemplateRefsComparer : EqualityComparer<TemplateToTemplateRefs>
	{

        public override bool Equals(TemplateToTemplateRefs x, TemplateToTemplateRefs y)
		{
			return x.Source.Id == y.Source.Id
				&& x.Target.Id == y.Target.Id
				&& x.TemplateType == y.TemplateType;
		}

		public override int GetHashCode(TemplateToTemplateRefs obj)
		{
			// The digits are joined without separators, so Source 1, Target 23, type 4 and Source
			// 12, Target 3, type 4 both hash the string "1234", and Equals tells them apart.
			return (obj.Source.Id.ToString() + obj.Target.Id.ToString() + obj.TemplateType.ToString()).GetHashCode();
		}
	}
}
