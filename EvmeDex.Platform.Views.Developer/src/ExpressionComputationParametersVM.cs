/*
 * Keeps the computation parameter rows of a branch expression field in step with its if-field
 * specification in both directions. Changes coming from the specification's ParametersLoaded event
 * or from the component repository rebuild the rows for the resolved variable name. Edits to any
 * row are pushed back into the specification. A flag set during that push makes the
 * ParametersLoaded handler return early, so a load raised by the push is ignored.
 */
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser.Fields;
using EvmeDex.Platform.Views.Developer.Common;
using EvmeDex.Platform.Views.Developer.Common.Interfaces;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Component = EvmeDex.Platform.Components.Component;

namespace EvmeDex.Platform.Views.Developer
{
  public class ExpressionComputationParametersVM : ComputationParametersVM<BranchExpressionField>
  {
    #region Constructors
    public ExpressionComputationParametersVM( IIfFieldSpecification fieldSpec,
                      IFindReplaceModel findReplaceModel,
                      IFieldPropertyGovernor fieldPropertyGovernor,
                      IFieldEditorRepositoryHelper repositoryHelper,
                      WritableTrimmedStringFieldProperty<IVariableField> variableName,
                      IDialogService dialogService,
                      IEventAggregator eventAggregator )
      : base( fieldPropertyGovernor, repositoryHelper, variableName, dialogService, eventAggregator )
    {
      if( fieldSpec == null ) { throw new ArgumentNullException( "fieldSpec" ); }

      if( findReplaceModel == null ) { throw new ArgumentNullException( "findReplaceModel" ); }

      _modelHelper = findReplaceModel;
      IfFieldSpec = fieldSpec;
      IfFieldSpec.ParametersLoaded += this.IfFieldSpecification_ParametersLoaded;
      eventAggregator.GetEvent<ComponentCollectionChangedEvent>().Subscribe( OnRepositoryComponentCollectionChanged );
    }
    #endregion Constructors

    #region EventHandling
    void OnRepositoryComponentCollectionChanged( ComponentCollectionChangedEventArgs args )
    {
      Component component = args.Item;
      // Because && binds tighter than ||, any Update action refreshes, while other actions refresh
      // only when the component is non-null and its name equals the resolved variable name.
      if( args.Action == ComponentCollectionChangedAction.Update ||
        component != null && component.Name == IfFieldSpec.VariableName.ResolvedChoice )
      {
        UpdateParametersForView( IfFieldSpec.VariableName.ResolvedChoice );
      }
    }

    /// <summary>
    ///   Fires when the fieldspecification has finished loading the parameters from the selectfield.
    /// </summary>
    private void IfFieldSpecification_ParametersLoaded( object sender, EventArgs e )
    {
      if( this._ignoreComputationParameterUpdates )
        return;

      var temp = _modelHelper.SelectedField;
      UpdateParametersForView( IfFieldSpec.VariableName.ResolvedChoice );
      // The as cast leaves SelectedField null when the model's selected field is not a branch
      // expression field.
      SelectedField = _modelHelper.SelectedField as BranchExpressionField;
    }
    #endregion EventHandling

    #region Public Properties
    IIfFieldSpecification IfFieldSpec { get; }
    #endregion Public Properties

    #region Protected Helper Methods
    protected override void Parameters_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      base.Parameters_CollectionChanged( sender, e );

      if( e.NewItems != null )
      {
        // Added rows are hooked so their edits reach the specification; removed rows below are
        // unhooked so they stop pushing. The typed foreach casts each item, so an item of another
        // type throws InvalidCastException.
        foreach( FieldComputationParameter<BranchExpressionField> item in e.NewItems )
        {
          item.PropertyChanged += this.FieldComputationParameter_PropertyChanged;
        }
      }

      if( e.OldItems != null )
      {
        foreach( FieldComputationParameter<BranchExpressionField> o in e.OldItems )
        {
          o.PropertyChanged -= this.FieldComputationParameter_PropertyChanged;
        }
      }
    }

    private void FieldComputationParameter_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if( IfFieldSpec != null )
      {
        this._ignoreComputationParameterUpdates = true;
        // Every row is sent, not just the changed one, as a name/type/expression value in
        // collection order; then the specification reapplies its properties.
        this.IfFieldSpec.UpdateParameters( this.Parameters.Select( p => new ComputationParmValue( p.Name, p.Type, p.Expression ) ).ToList() );
        this.IfFieldSpec.UpdatePropertiesFromWizard();
        this._ignoreComputationParameterUpdates = false;
      }
    }

    protected sealed override void SetFieldParameters()
    {
      // The base class works on the specification's own Parameters collection from here on.
      this.FieldParameters = IfFieldSpec.Parameters;
    }
    #endregion Protected Helper Methods

    private IFindReplaceModel _modelHelper;
    private bool _ignoreComputationParameterUpdates;

    /// <summary>
    /// This method should be called after the new and old values have been updated.
    /// </summary>
    public override void UpdateFieldParametersForSelectedField( BranchExpressionField field )
    {
      if( field != null )
      {
        // With no rows the specification's Parameters are left untouched; otherwise they are
        // cleared and refilled with each row's Expression in order, so names and types are not
        // written by this method.
        if( HasParameters )
        {
          IfFieldSpec.Parameters.Clear();
          foreach( FieldComputationParameter<BranchExpressionField> p in Parameters )
          {
            IfFieldSpec.Parameters.Add( p.Expression );
          }
        }
      }
    }
  }
}
