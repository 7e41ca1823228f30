using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Components;
using EvmeDex.Platform.Parser;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Import
  {
  // This class is designed to analyze a collection of components and try to fix issues.
  // One issue it analyzes for is computations that don't set the result, but assume they do.
  // This code automatically sets the result for the computations.
  // For developers: the general sequence of actions is translate the components, this
  // generates errors that are used to find the component and fix it.

  /// <summary>
  /// This class provides methods to analyze and fix issues in component collections.
  /// </summary>
  /// <exclude/>
  public static class ComponentAnalyzer
    {
    #region Public methods

    /// <summary>
    /// Analyzes and fixes issues in the component collection provided.
    /// </summary>
    /// <param name="componentCollection">The component collection being analyzed.</param>
    /// <param name="reportLog">The report log.</param>
    /// <param name="folderPath">The folder path of the collection.</param>
    /// <exception cref="System.ArgumentNullException">
    /// The componentCollection parameter is null.
    /// -or-
    /// The reportLog parameter is null.
    /// </exception>
    public static void Analyze(ComponentCollection componentCollection, Utility.IConversionLog reportLog, string folderPath)
      {
      if (componentCollection == null)
        {
        // reportLog is required because every fix logs an entry. folderPath is not checked here.
        throw new System.ArgumentNullException("componentCollection");
        }

      if (reportLog == null)
        {
        throw new System.ArgumentNullException("reportLog");
        }

      TranslatedComponents tc;
      var anyFixed = true;

      // repeated analysis, in case one fix causes another problem
      while (anyFixed)
        {
        // Each pass retranslates from the current collection, so the errors reflect the fixes from
        // earlier passes. The loop ends only when a full pass fixes nothing. A fix that kept
        // reporting success would never let the loop end.
        tc = Translate(componentCollection, folderPath);

        anyFixed = false;

        if (FixComputationsWithoutScriptSettingTheResult(componentCollection, tc, reportLog))
          {
          anyFixed = true;
          }
        if (FixSetNumVarToText(componentCollection, tc, reportLog))
          {
          anyFixed = true;
          }
        }
      }
    #endregion

    #region Private methods

    /// <summary>
    /// Creates the dummy component context.
    /// </summary>
    /// <param name="collection">The collection.</param>
    /// <param name="folderPath">The folder path.</param>
    static IComponentContext CreateDummyComponentContext(
      ComponentCollection collection, string folderPath)
      {
      var tempPath = Path.Combine(folderPath, "dummy.cmp");

      // The snapshot is wrapped in a TEMP-mode descriptor named "dummy.cmp" inside folderPath, so
      // translation can run as if the collection were stored there.
      return new ComponentContext(
        null,
        new ComponentCollectionDescriptor(tempPath, collection.Snapshot(), ComponentCollectionMode.Primary, null));
      }
      
    /// <summary>
    /// Translates the collection using dummy context.
    /// </summary>
    /// <param name="collection">The collection.</param>
    /// <param name="folderPath">The folder path.</param>
    static TranslatedComponents Translate(ComponentCollection collection, string folderPath)
      {
      return TranslatedComponents.Create(
        CreateDummyComponentContext(collection, folderPath),
        true,
        TranslatePartToJavascriptParser.TranslateComponent);
      }
    #region FixComputationsWithoutScriptSettingTheResult
    // this code attempts to fix the following pattern
    // using an expression to implicitly set the result

    // var myValue = Questions.Profile.Children.HealthCareDi.Children[1].FullName;
    // var result;   <-- inserted by this code

    /// <summary>
    /// Fixes configurations where a script does not explictly set the result of a computation,
    /// but depends on the last expression to compute the result. 
    /// </summary>
    /// <param name="componentCollection">The component collection.</param>
    /// <param name="translatedComponents">The translated components.</param>
    /// <param name="reportLog">The report log.</param>
    static bool FixComputationsWithoutScriptSettingTheResult(
      ComponentCollection componentCollection,
      TranslatedComponents translatedComponents,
      Utility.IConversionLog reportLog)
      {
      var errMsg = Parser.Properties.Resources.DA_EOF_EXPECT_RESULT_TYPE;

      // This matches the exact localized message text, so it must be built from the same resource
      // the parser uses.
      var components = translatedComponents
        .Errors
        .Where(e => e.Message == errMsg && !string.IsNullOrEmpty(e.ComponentName))
        .Select(e => e.ComponentName);

      bool fixedOne = false;

      foreach (var cName in components)
        {
        var c = componentCollection.FindComponent(cName, CompType.compVarType) as ComputedVariable;
        if (c == null)
          {
          continue;
          }

        // This is the 1-based number of the script's last line, which is where the missing result
        // was detected.
        var lns = Util.GetLineNumber(c.Script, c.Script.Length) + 1;
        reportLog.AddInfoEntry(
          string.Format(
            ImportReportMessages.ImportAnalyzerSetResultTypeNone,
            Component.CompTypeNameFull(c.CompType),
            cName,
            lns));

        // The computation is marked as producing no result instead of having its script changed.
        c.ResultType = ValType.None;
        fixedOne = true;
        }
      return fixedOne;
      }

    #endregion

    #region FixSetNumVarToText
    // this code attempts to fix the following pattern
    // using the substitute function to convert a number
    // to a string, which is used to set the value of a number variable.
    // EvmeDex answers are strongly typed, and setting the value
    // results in an answer of the specified, incompatible, type.
    //
    // var temp;
    // temp = 1;					<-- the problem
    // temp = Substitute("What's this, " + 123, "123", temp); <-- ignores the fact temp is a number; it's being set to string type
    // Output Require_DataStore(temp)		<--- caused this because temp is the wrong type    

    /// <summary>
    /// Determines whether the specified string is a number literal without an exponent.
    /// </summary>
    /// <param name="s">The string to check.</param>
    static bool IsHDNumberLiteral(string s)
      {
      double d;

      return double.TryParse(
          s,
          NumberStyles.AllowThousands
          | NumberStyles.AllowExponent
          | NumberStyles.AllowDecimalPoint
          | NumberStyles.AllowLeadingSign
          | NumberStyles.AllowLeadingWhite
          | NumberStyles.AllowTrailingWhite,
          NumberFormatInfo.InvariantInfo,
          out d)
          && s.IndexOf("e", StringComparison.OrdinalIgnoreCase) < 0;
      }

    /// <summary>
    /// Gets the script tokens.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="pos">The position.</param>
    /// <param name="count">The number of tokens to get.</param>
    static List<Token> GetTokens(string script, int pos, int count = int.MaxValue)
      {
      return ScannerFactory
            .GetScriptTokens(script.Substring(pos))
            .Take(count)
            .Select(ti => ti.Token)
            .ToList();
      }

    /// <summary>
    /// Determines whether specified expression is a matching set num variable to test statement.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="pos">The position.</param>
    static bool IsMatchingSetNumVarToTextStatement(string script, int pos)
      {
      // Statement should be "temp = Substitute(" and be on one line (one should be okay in this case).

      var tokens = GetTokens(script, Util.GetLineStart(script, pos), 5);
      // Fewer than five tokens cannot contain "name = Substitute(" followed by an argument.
      if (tokens.Count < 5)
        {
        return false;
        }

      if (tokens[0] != Token.identTkn
      || tokens[1] != Token.equalTkn
      || tokens[2] != Token.replaceTkn
      || tokens[3] != Token.leftParenTkn
      || tokens[4] == Token.textTkn)
        {
        return false;
        }

      return true;
      }

    /// <summary>
    /// Gets the statement that contains the specified position.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="pos">The position.</param>
    static string GetStatement(string script, int pos)
      {
      // This doesn't do full statement reconstruction, just returns the whole line

      var lines = Util.GetLines(script).ToList();
      var ln = Util.GetLineNumber(script, pos);
      // This guards against a line number outside the script's line list by returning an empty
      // string.
      if (ln < 0 || ln >= lines.Count)
        {
        return string.Empty;
        }

      return lines[ln].Trim();
      }

    /// <summary>
    /// Fixes configurations where scripts assign a string (e.g., using the Substitute function) to a number variable.
    /// </summary>
    /// <param name="componentCollection">The component collection.</param>
    /// <param name="translatedComponents">The translated components.</param>
    /// <param name="reportLog">The report log.</param>
    static bool FixSetNumVarToText(
      ComponentCollection componentCollection,
      TranslatedComponents translatedComponents,
      Utility.IConversionLog reportLog)
      {
      // The message is rebuilt the way the parser formats a number-versus-text type error, so that
      // equal strings match.
      var errMsg = string.Format(
        Parser.Properties.Resources.WRONG_EXPR_TYPE1,
        Value.ValueName(ValType.Number),
        Value.ValueName(ValType.Text));

      var fixedOne = false;

      var errorsToFix = translatedComponents
        .Errors
        .Where(e => e.Message == errMsg && !string.IsNullOrEmpty(e.ComponentName));

      foreach (var err in errorsToFix)
        {
        var c = componentCollection.FindComponent(err.ComponentName,
          CompMask.M_COMPUTED_VAR | CompMask.M_VARIABLE_LIST)
          as IScriptComponent;

        var topTokenEntry = err.Top as CompScriptParseContext;
        // Errors whose position falls inside text instead of script are skipped.
        if (c == null || topTokenEntry == null || topTokenEntry.InText())
          {
          continue;
          }

        var cpse = CParser.ToParserStackEntry(topTokenEntry) as ComponentScriptParserStackEntry;
        if (cpse == null)
          {
          continue;
          }

        int pos = cpse.ScriptPosition;

        var script = c.Script;

        var s = ScannerFactory.CreateTextScanner(script);
        s.SetScanPosition(pos);
        // The error position must point at a number literal. That number's token text is rewritten
        // below.
        if (s.GetToken(true) != Token.decimalTkn)
          {
          continue;
          }

        var txt = s.GetTokenText();
        if (string.IsNullOrWhiteSpace(txt))
          {
          txt = "0";
          }

        // Both the literal and the line shape must match before anything is changed. Any other
        // Number/Text error is left as it is.
        if (!IsHDNumberLiteral(txt) || !IsMatchingSetNumVarToTextStatement(script, pos))
          {
          continue;
          }

        // The line is captured before and after the change so the report can show both.
        var origStatement = GetStatement(script, pos);

        // The number is replaced by a text literal of its own text, or of "0" when that text was blank.
        s.SetTokenText("\"" + txt + "\"");
        script = s.GetSourceText();

        var newStatement = GetStatement(script, pos);

        // log the change

        reportLog.AddInfoEntry(
          string.Format(
            ImportReportMessages.ImportAnalyzerFixSetNumVarToText,
            new object[] 
              {
              Component.CompTypeNameFull(c.CompType),
              c.Name,
              Util.GetLineNumber(script, pos) + 1,
              origStatement,
              newStatement
              }));

        // Every applied change returns true, so Analyze retranslates and checks again.
        c.Script = script;
        fixedOne = true;
        }
      return fixedOne;
      }
    #endregion  
    #endregion
    }
  }
