// Stand-in for MvvmValidation's ValidationHelper and NotifyDataErrorInfoAdapter: holds rules per target (a property named by a
// lambda or string, any object, or none), runs them all or per target, keeps the last result per target and tells of changes;
// the adapter exposes the errors of property targets through INotifyDataErrorInfo.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MvvmValidation
{
	public class ValidationHelper
	{
		static readonly object NoTarget = new object();

		readonly List<KeyValuePair<object, Func<RuleResult>>> _rules = new List<KeyValuePair<object, Func<RuleResult>>>();
		readonly Dictionary<object, ValidationResult> _results = new Dictionary<object, ValidationResult>();

		public event EventHandler<ValidationResultChangedEventArgs> ResultChanged;

		static object TargetOf(Expression<Func<object>> expression)
		{
			var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
			return body is MemberExpression member ? member.Member.Name : throw new ArgumentException("The expression must name a property.", nameof(expression));
		}

		public void AddRule(Func<RuleResult> validateDelegate) => AddRule(NoTarget, validateDelegate);

		public void AddRule(object target, Func<RuleResult> validateDelegate)
		{
			if (validateDelegate == null)
				throw new ArgumentNullException(nameof(validateDelegate));
			_rules.Add(new KeyValuePair<object, Func<RuleResult>>(target ?? NoTarget, validateDelegate));
		}

		public void AddRule(Expression<Func<object>> target, Func<RuleResult> validateDelegate) => AddRule(TargetOf(target), validateDelegate);

		/// <summary>The target must hold a value: not null, and for text not empty or blank.</summary>
		public void AddRequiredRule(Expression<Func<object>> target, string errorMessage)
		{
			var read = target.Compile();
			AddRule(target, () =>
			{
				var value = read();
				return value == null || (value is string text && string.IsNullOrWhiteSpace(text)) ? RuleResult.Invalid(errorMessage) : RuleResult.Valid();
			});
		}

		public void RemoveAllRules()
		{
			_rules.Clear();
			Reset();
		}

		/// <summary>Forgets all results, telling of each target that had errors.</summary>
		public void Reset()
		{
			var hadErrors = _results.Where(r => !r.Value.IsValid).Select(r => r.Key).ToList();
			_results.Clear();
			foreach (var target in hadErrors)
				OnResultChanged(target, new ValidationResult());
		}

		public ValidationResult Validate(Expression<Func<object>> target) => Validate(TargetOf(target));

		public ValidationResult Validate(object target)
		{
			target = target ?? NoTarget;
			return Run(_rules.Where(r => Equals(r.Key, target)).Select(r => r.Key).Distinct().DefaultIfEmpty(target));
		}

		public ValidationResult ValidateAll() => Run(_rules.Select(r => r.Key).Distinct());

		/// <summary>The rules are plain functions, so they run at once on the caller's thread.</summary>
		public Task<ValidationResult> ValidateAsync(object target) => Task.FromResult(Validate(target));

		ValidationResult Run(IEnumerable<object> targets)
		{
			var errors = new List<ValidationError>();
			foreach (var target in targets.ToList())
			{
				var targetErrors = _rules.Where(r => Equals(r.Key, target)).ToList()
					.SelectMany(r => r.Value().Errors.Select(text => new ValidationError(text, target == NoTarget ? null : target)))
					.ToList();
				errors.AddRange(targetErrors);
				var newResult = new ValidationResult(targetErrors);
				_results.TryGetValue(target, out var oldResult);
				_results[target] = newResult;
				if (oldResult == null || !oldResult.ErrorList.Select(e => e.ErrorText).SequenceEqual(targetErrors.Select(e => e.ErrorText)))
					OnResultChanged(target, newResult);
			}
			return new ValidationResult(errors);
		}

		void OnResultChanged(object target, ValidationResult newResult) =>
			ResultChanged?.Invoke(this, new ValidationResultChangedEventArgs(target == NoTarget ? null : target, newResult));

		/// <summary>The last result of every target validated so far.</summary>
		public ValidationResult GetResult() => new ValidationResult(_results.Values.SelectMany(r => r.ErrorList));

		public ValidationResult GetResult(object target) =>
			_results.TryGetValue(target ?? NoTarget, out var result) ? result : new ValidationResult();

		public ValidationResult GetResult(Expression<Func<object>> target) => GetResult(TargetOf(target));
	}

	public class NotifyDataErrorInfoAdapter : INotifyDataErrorInfo
	{
		readonly ValidationHelper _validator;

		public NotifyDataErrorInfoAdapter(ValidationHelper validator)
		{
			_validator = validator ?? throw new ArgumentNullException(nameof(validator));
			_validator.ResultChanged += (s, e) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(e.Target as string));
		}

		public bool HasErrors => !_validator.GetResult().IsValid;

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>The error texts of one property; of the whole object when the name is empty.</summary>
		public IEnumerable GetErrors(string propertyName)
		{
			var result = string.IsNullOrEmpty(propertyName) ? _validator.GetResult() : _validator.GetResult(propertyName);
			return result.ErrorList.Select(e => e.ErrorText).ToList();
		}
	}
}
