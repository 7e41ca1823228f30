// Stand-in for MvvmValidation's RuleResult, ValidationError, ValidationResult, ValidationResultChangedEventArgs and IValidatable:
// the outcome of one rule, and the errors of a validation run keyed by the target they belong to.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MvvmValidation
{
	/// <summary>
	/// Holds validation outcomes: a RuleResult gathers one rule's error strings and is valid when
	/// it has none, while a ValidationResult copies a list of ValidationErrors, each pairing its
	/// text with a target.
	/// </summary>
	public class RuleResult
	{
		readonly List<string> _errors = new List<string>();

		public bool IsValid => _errors.Count == 0;

		public IEnumerable<string> Errors => _errors;

		public static RuleResult Valid() => new RuleResult();

		public static RuleResult Invalid(string error)
		{
			var result = new RuleResult();
			result.AddError(error);
			return result;
		}

		public void AddError(string error)
		{
			if (string.IsNullOrEmpty(error))
				throw new ArgumentNullException(nameof(error));
			_errors.Add(error);
		}
	}

	public class ValidationError
	{
		public ValidationError(string errorText, object target)
		{
			ErrorText = errorText;
			Target = target;
		}

		public string ErrorText { get; }

		public object Target { get; }

		public override string ToString() => ErrorText;

		public static implicit operator string(ValidationError error) => error?.ErrorText;
	}

	public class ValidationResult
	{
		public ValidationResult()
			: this(Enumerable.Empty<ValidationError>())
		{
		}

		public ValidationResult(IEnumerable<ValidationError> errors)
		{
			ErrorList = new ReadOnlyCollection<ValidationError>(errors.ToList());
		}

		public static ValidationResult Valid => new ValidationResult();

		public ReadOnlyCollection<ValidationError> ErrorList { get; }

		public bool IsValid => ErrorList.Count == 0;

		public override string ToString() => string.Join(Environment.NewLine, ErrorList);
	}

	public class ValidationResultChangedEventArgs : EventArgs
	{
		public ValidationResultChangedEventArgs(object target, ValidationResult newResult)
		{
			Target = target;
			NewResult = newResult;
		}

		public object Target { get; }

		public ValidationResult NewResult { get; }
	}

	public interface IValidatable
	{
		Task<ValidationResult> Validate();
	}
}
