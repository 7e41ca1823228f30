/*
 * Hosts either a plain wrapping text box or a single-line script editor, chosen by whether
 * ScriptEditContext holds a context. Each switch builds a new control, binds its text and error
 * outputs back to ExpressionText, ErrorText and HasError, and restyles the border to turn red
 * while HasError is true. Incoming ExpressionText changes are copied into whichever control is
 * current by the property-changed callback.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using EvmeDex.Platform.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace EvmeDex.Platform.Views.Developer
{
	/// <summary>
	/// Interaction logic for ExpressionOrTextEditor.xaml
	/// </summary>
	public partial class ExpressionOrTextEditor : UserControl
	{
		/// <summary>
		/// Changing the context can swap the hosted control; see the instance callback.
		/// </summary>
		public static readonly DependencyProperty ScriptEditContextProperty =
			DependencyProperty.Register("ScriptEditContext", typeof(ScriptEditContext), typeof(ExpressionOrTextEditor), new PropertyMetadata(null, ScriptEditContextSetCallBack));
		public static readonly DependencyProperty ExpressionTextProperty =
			DependencyProperty.Register("ExpressionText", typeof(string), typeof(ExpressionOrTextEditor), new PropertyMetadata(null, ExpressionTextSetCallBack));
		public static readonly DependencyProperty ErrorTextProperty =
			DependencyProperty.Register("ErrorText", typeof(string), typeof(ExpressionOrTextEditor));
		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.Register("HasError", typeof(bool), typeof(ExpressionOrTextEditor));

		public ExpressionOrTextEditor()
		{
			InitializeComponent();
			// Starts in text-box mode because ScriptEditContext is null until it is set.
			SetContentToTextBox();
		}

		public ScriptEditContext ScriptEditContext
		{
			get { return (ScriptEditContext)GetValue(ScriptEditContextProperty); }
			set { SetValue(ScriptEditContextProperty, value); }
		}

		private static void ScriptEditContextSetCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			ExpressionOrTextEditor editor = property as ExpressionOrTextEditor;

			if (editor != null)
			{
				editor.ScriptEditContextSetCallBack(args);
			}
		}
		/// <summary>
		/// A context value builds the script editor only if one isn't already hosted, then hands it
		/// the new context on every change. Null or any other value rebuilds the text box only when
		/// one isn't already shown, so a repeated null leaves the current text box alone.
		/// </summary>
		private void ScriptEditContextSetCallBack(DependencyPropertyChangedEventArgs args)
		{
			if (args.NewValue is ScriptEditContext)
			{
				if (!(Content is HDSingleLineScriptEditor))
				{
					SetContentToScriptEditor();
				}
				((HDSingleLineScriptEditor)Content).ScriptEditContext = args.NewValue as ScriptEditContext;
			}
			else
			{
				if (!(Content is TextBox))
				{
					SetContentToTextBox();
					ErrorText = string.Empty;
					HasError = false;
				}
			}
		}

		private void SetContentToScriptEditor()
		{
			// This clean up fixes the empty row/extra sapce issues.
			Content = null;
			var singleLineEditor = new HDSingleLineScriptEditor()
			{
				VerticalAlignment = VerticalAlignment.Stretch,
				HorizontalContentAlignment = HorizontalAlignment.Center,
				VerticalContentAlignment = VerticalAlignment.Center,
				IsTextDataBindingEnabled = true,
				IsLineNumberMarginVisible = false,
				BorderThickness = new Thickness(0),
				SelectionBorderActiveBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#503399FF"),
				SelectionBackgroundActive = (SolidColorBrush)new BrushConverter().ConvertFrom("#503399FF"),
				SelectionBorderInactiveBrush = Brushes.Transparent,
				SelectionBackgroundInactive = Brushes.Transparent,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				IsSelectionMarginVisible = false
			};

			// Replaces any style the control had: the border is zero normally and becomes 1 pixel
			// red while HasError is true, with the trigger bound to this control's own property.
			this.Style = new Style(typeof(ExpressionOrTextEditor))
			{
				Setters =
					{
						new Setter { Property = BorderThicknessProperty, Value = new Thickness(0) }
					},
				Triggers =
					{
						new DataTrigger
						{
							Value = true,
							Binding = new Binding("HasError") { Source = this },
							Setters =
							{
								new Setter{ Property = BorderBrushProperty, Value = Brushes.Red },
								new Setter{ Property = BorderThicknessProperty, Value = new Thickness(1) }
							}
						}
					}
			};

			ToolBarTray.SetIsLocked(singleLineEditor, true);
			singleLineEditor.IsMultiLine = false;
			// These bindings are one-way to source: the editor pushes text and errors into this
			// control, and incoming text is pushed back by ExpressionTextSetCallBack instead.
			var currentExpressionText = ExpressionText;
			// The text is captured first because creating a OneWayToSource binding immediately
			// writes the editor's own value into ExpressionText. For example, "a+b" is briefly
			// replaced by the editor's default, then setting ThrottledText to "a+b" flows back
			// through the binding. The change callback finds Content null meanwhile, so it does
			// nothing.
			var expressionTextBinding = new Binding("ExpressionText")
			{
				Source = this,
				Mode = BindingMode.OneWayToSource
			};
			singleLineEditor.SetBinding(HDScriptEditor.ThrottledTextProperty, expressionTextBinding);
			singleLineEditor.ThrottledText = currentExpressionText ?? string.Empty;

			// Error text and the error flag only flow from the editor into this control.
			var errorTextBinding = new Binding("ErrorText")
			{
				Source = this,
				Mode = BindingMode.OneWayToSource
			};
			singleLineEditor.SetBinding(HDScriptEditor.ScriptErrorProperty, errorTextBinding);
			var hasErrorBinding = new Binding("HasError")
			{
				Source = this,
				Mode = BindingMode.OneWayToSource
			};
			singleLineEditor.SetBinding(HDScriptEditor.HasErrorProperty, hasErrorBinding);

			Content = singleLineEditor;
		}

		public void SetContentToTextBox()
		{
			// This clean up fixes the empty row/extra sapce issues.
			Content = null;
			var textBox = new TextBox()
			{
				BorderThickness = new Thickness(0),
				VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
				TextWrapping = TextWrapping.Wrap
			};

			// Same capture-and-restore as the script editor path, since the new binding would
			// otherwise overwrite ExpressionText with the empty text box value.
			var currentExpressionText = ExpressionText;
			var textBinding = new Binding("ExpressionText")
			{
				Source = this,
				Mode = BindingMode.OneWayToSource
			};
			textBox.SetBinding(TextBox.TextProperty, textBinding);
			textBox.Text = currentExpressionText ?? string.Empty;
			// Text-box mode has no script checking, so error state is cleared here.
			ErrorText = string.Empty;
			HasError = false;

			this.Style = new Style(typeof(ExpressionOrTextEditor))
			{
				Setters =
					{
						new Setter { Property = BorderThicknessProperty, Value = new Thickness(0) }
					},
				Triggers =
					{
						new DataTrigger
						{
							Value = true,
							Binding = new Binding("HasError") { Source = this },
							Setters =
							{
								new Setter{ Property = BorderBrushProperty, Value = Brushes.Red },
								new Setter{ Property = BorderThicknessProperty, Value = new Thickness(1) }
							}
						}
					}
			};

			ToolBarTray.SetIsLocked(textBox, true);

			Content = textBox;
		}

		public string ExpressionText
		{
			get { return (string)GetValue(ExpressionTextProperty); }
			set { SetValue(ExpressionTextProperty, value); }
		}

		/// <summary>
		/// Null text is ignored. The control is written only when its text differs, so an edit that
		/// reaches ExpressionText through the control's binding comes back here with equal text and
		/// is skipped.
		/// </summary>
		public static void ExpressionTextSetCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			ExpressionOrTextEditor editor = property as ExpressionOrTextEditor;
			var text = args.NewValue as string;
			if (editor != null && text != null)
			{
				if (editor.Content is HDSingleLineScriptEditor)
				{
					var scriptEditor = editor.Content as HDSingleLineScriptEditor;
					if (scriptEditor.ThrottledText != (string)args.NewValue)
					{
						scriptEditor.ThrottledText = (string)args.NewValue;
					}
				}
				else
				{
					var textBox = editor.Content as TextBox;
					if (textBox != null)
					{
						if (textBox.Text != (string)args.NewValue)
						{
							{
								textBox.Text = (string)args.NewValue;
							}
						}
					}
				}
			}
		}

		public string ErrorText
		{
			get { return (string)GetValue(ErrorTextProperty); }
			set { SetValue(ErrorTextProperty, value); }
		}

		public bool HasError
		{
			get { return (bool)GetValue(HasErrorProperty); }
			set { SetValue(HasErrorProperty, value); }
		}
	}
}
