/*
 * Holds a computation parameter's name, value type and text value for binding. Each setter raises
 * a change notification only when the new value differs from the stored one.
 */
using Prism.Mvvm;
using EvmeDex.Platform.Components;

namespace EvmeDex.Platform.Views.Developer
{
	public class ComputationParameter: BindableBase
	{
		/// <summary>
		/// Copies the definition's name and type through the main constructor, while Value keeps
		/// its empty-string default.
		/// </summary>
		public ComputationParameter(CompParameterDef parm) : this(parm.Name, parm.Type) { }
        private string _name = "";
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					RaisePropertyChanged(nameof(Name));
				}
			}
		}

		private Answers.ValType _type = Answers.ValType.Undefined;
		public Answers.ValType Type
		{
			get { return _type; }
			set
			{
				if (_type != value)
				{ 
					_type = value;
					RaisePropertyChanged(nameof(Type));
				}
			}
        }

        private string _value = "";
        public string Value
		{
			get { return _value; }
			set
			{
				if (_value != value)
				{
					_value = value;
					RaisePropertyChanged(nameof(Value));
				}
			}
        }


        public ComputationParameter(string name, Answers.ValType valType)
		{
			Name = name;
			Type = valType;
		}
	}
}
