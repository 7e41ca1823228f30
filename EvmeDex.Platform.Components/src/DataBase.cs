/*
 * Models a database-backed component: how to connect, which table or custom command to run, the
 * column, display-column, sort and filter lists, a prompt, a resource and an asked mode. How to
 * connect is not stored as its own field; GetConnectionStringType works it out from
 * _odbcDataSrcName and _connectString, and each Set…Name or Set…String method adjusts both fields
 * so that the derived type matches the call. The four lists and the resource stay null until their
 * property is first read, and the Count properties and HasResource check them without creating
 * them. The copy constructor and DeepCopy either deep-copy and re-own that state or share
 * read-only snapshots of it.
 */
using EvmeDex.Platform.Answers;
using EvmeDex.Platform.Language;
using EvmeDex.Platform.Utility;
using System;
using System.Collections.Generic;

namespace EvmeDex.Platform.Components {
    public class DataBase : Component {
        /// <summary>
        /// Only SET_ALL is used here, as the default set by every constructor; the other values are
        /// kept through the AskedMode property.
        /// </summary>
        public enum AskedModeType { SET_ALL, SET_ANSWERED, SET_NONE };
        /// <summary>
        /// Selects whether CommandText holds a table name (CTYPE_TABLE) or a full custom command
        /// (CTYPE_CUSTOM); the choice is stored as the _isUserCommand flag.
        /// </summary>
        public enum CommandType { CTYPE_TABLE, CTYPE_CUSTOM };
        /// <summary>
        /// Passed only to the full constructor; afterwards the type is derived by
        /// GetConnectionStringType rather than stored.
        /// </summary>
        public enum ConnectionStringType { CST_ADO, CST_ODBC, CST_UDL_FILE };

        /// <summary>
        /// True when _commandText is a custom command, false when it is a table name; GetTableName
        /// and GetCommandText use it to decide which one returns the text.
        /// </summary>
        private bool _isUserCommand;
        private bool _isMultipleSelect;
        private bool _isAutoSelectFiltered;
        private bool _isClientCursor;
        private bool _isUserSortAllowed;
        private bool _isUserFilterAllowed;
        private bool _isAutoRefreshAnswers;
        private bool _isAllowWriteback;
        /// <summary>
        /// Only a flag kept beside _password; nothing in this class encrypts or decrypts the
        /// password.
        /// </summary>
        private bool _isPasswordEncrypted;
        private bool _isOtherEncrypted;
        /// <summary>
        /// Holds an ADO connection string, or "File Name=&lt;udl&gt;" for a UDL file, or the ODBC
        /// connect options whenever _odbcDataSrcName is non-empty.
        /// </summary>
        private string _connectString;
        private string _username;
        private string _password;
        /// <summary>
        /// A non-empty value switches the component into ODBC mode and changes the meaning of
        /// _connectString.
        /// </summary>
        private string _odbcDataSrcName;
        private string _commandText;
        /// <summary>
        /// These four lists are left null by every constructor except the copy constructor, and are
        /// created lazily by their properties.
        /// </summary>
        private UndoableCollection<DataBaseColumn> _columns;
        private UndoableCollection<string> _displayColumns;
        private UndoableCollection<DataBaseSortItem> _sortItems;
        private UndoableCollection<DataBaseFilter> _filters;

        private string _prompt;
        /// <summary>
        /// Null until the Resource getter or the copy constructor supplies one.
        /// </summary>
        private Resource _resource;
        private AskedModeType _askedMode;

        /// <summary>
        /// Defaults: client cursor, user sorting and user filtering are on; every other flag is off
        /// and every string is empty.
        /// </summary>
        public DataBase() {
            _isUserCommand = false;
            _isMultipleSelect = false;
            _isAutoSelectFiltered = false;
            _isClientCursor = true;
            _isUserSortAllowed = true;
            _isUserFilterAllowed = true;
            _isAutoRefreshAnswers = false;
            _isAllowWriteback = false;
            _isPasswordEncrypted = false;
            _isOtherEncrypted = false;
            _connectString = string.Empty;
            _username = string.Empty;
            _password = string.Empty;
            _odbcDataSrcName = string.Empty;
            _commandText = string.Empty;
            _prompt = string.Empty;
            _resource = null;
            _askedMode = AskedModeType.SET_ALL;
        }

        public DataBase(string name) 
            : base(name) {
            _isUserCommand = false;
            _isMultipleSelect = false;
            _isAutoSelectFiltered = false;
            _isClientCursor = true;
            _isUserSortAllowed = true;
            _isUserFilterAllowed = true;
            _isAutoRefreshAnswers = false;
            _isAllowWriteback = false;
            _isPasswordEncrypted = false;
            _isOtherEncrypted = false;
            _connectString = string.Empty;
            _username = string.Empty;
            _password = string.Empty;
            _odbcDataSrcName = string.Empty;
            _commandText = string.Empty;
            _prompt = string.Empty;
            _resource = null;
            _askedMode = AskedModeType.SET_ALL;
        }


        /// <summary>
        /// Fields are set directly first; only the connection is then applied through the setter
        /// methods, so those methods see a component that is otherwise initialised.
        /// </summary>
        public DataBase(string name, ConnectionStringType conType, string conString, CommandType cmdType, string commandText) 
            : base(name) {
            _isUserCommand = false;
            _isMultipleSelect = false;
            _isAutoSelectFiltered = false;
            _isClientCursor = true;
            _isUserSortAllowed = true;
            _isUserFilterAllowed = true;
            _isAutoRefreshAnswers = false;
            _isAllowWriteback = false;
            _isPasswordEncrypted = false;
            _isOtherEncrypted = false;
            _connectString = string.Empty;
            _username = string.Empty;
            _password = string.Empty;
            _odbcDataSrcName = string.Empty;
            _commandText = commandText;
            _prompt = string.Empty;
            _resource = null;
            _askedMode = AskedModeType.SET_ALL;

            // Assigned straight to the field, as in the other constructors, not through the
            // IsUserCommand setter.
            if (cmdType == CommandType.CTYPE_CUSTOM)
                _isUserCommand = true;

            // Set the connect string info:
            switch (conType) {
                // _odbcDataSrcName is still empty here, so SetODBCDataSrcName also clears
                // ConnectString before it stores the name.
                case ConnectionStringType.CST_ODBC:
                    SetODBCDataSrcName(conString);
                    break;

                case ConnectionStringType.CST_UDL_FILE:
                    SetUDLFilename(conString);
                    break;

                case ConnectionStringType.CST_ADO:
                    SetADOConnectionString(conString);
                    break;

                // Reached only by casting an undefined value to ConnectionStringType, which leaves
                // both connection fields empty.
                default:
                    break;
            }
        }

        /// <summary>
        /// With readOnly the collections are taken as snapshots and keep no owner link to this
        /// copy, so edits are not tracked through it; otherwise they are deep-copied and re-owned
        /// so undo records go to the new component. The resource is shared by reference only with
        /// readOnly; otherwise it is copied into a new resource owned by this copy.
        /// </summary>
        public DataBase(DataBase other, bool readOnly = false)
            : base(other, readOnly) {
            _isUserCommand = other._isUserCommand;
            _isMultipleSelect = other._isMultipleSelect;
            _isAutoSelectFiltered = other._isAutoSelectFiltered;
            _isClientCursor = other._isClientCursor;
            _isUserSortAllowed = other._isUserSortAllowed;
            _isUserFilterAllowed = other._isUserFilterAllowed;
            _isAutoRefreshAnswers = other._isAutoRefreshAnswers;
            _isAllowWriteback = other._isAllowWriteback;
            _isPasswordEncrypted = other._isPasswordEncrypted;
            _isOtherEncrypted = other._isOtherEncrypted;
            _connectString = other._connectString;
            _username = other._username;
            _password = other._password;
            _odbcDataSrcName = other._odbcDataSrcName;
            _commandText = other._commandText;
            // A list that is null on the source stays null on the copy, so it is still created
            // lazily there.
            if (other._columns != null) {
                // In the non-readOnly branch readOnly is false, so DeepCopy always receives false
                // here.
                _columns = readOnly ? other._columns.Snapshot() : other._columns.DeepCopy(readOnly);
                if (!readOnly)
                    _columns.Owner = this;
            }
            if (other._displayColumns != null) {
                _displayColumns = readOnly ? other._displayColumns.Snapshot() : other._displayColumns.DeepCopy(readOnly);
                if (!readOnly)
                    _displayColumns.Owner = this;
            }
            if (other._sortItems != null) {
                _sortItems = readOnly ? other._sortItems.Snapshot() : other._sortItems.DeepCopy(readOnly);
                if (!readOnly)
                    _sortItems.Owner = this;
            }
            if (other._filters != null) {
                _filters = readOnly ? other._filters.Snapshot() : other._filters.DeepCopy(readOnly);
                if (!readOnly)
                    _filters.Owner = this;
            }

            _prompt = other._prompt;
            // The reference is shared first; below, a mutable copy replaces it with its own owned
            // resource when the source has one.
            _resource = other._resource;
            if (!readOnly && other._resource != null) {
                _resource = new Resource();
                _resource.Assign(other._resource);
                _resource.Owner = this;
            }

            _askedMode = other._askedMode;
        }

        /// <summary>
        /// Routes through the copy constructor, so the readOnly rules in its summary apply to every
        /// DeepCopy.
        /// </summary>
        public override Component DeepCopy(bool readOnly = false) {
            return new DataBase(this, readOnly);
        }

        /// <summary>
        /// Checked by priority: a non-empty ODBC name wins even when _connectString starts with
        /// "File Name". Next, a case-insensitive "File Name" prefix means UDL, so "file name=a.udl"
        /// also counts. Anything else, including an empty or null string, is ADO.
        /// </summary>
        public ConnectionStringType GetConnectionStringType() {
            if (!string.IsNullOrEmpty(_odbcDataSrcName))
                return ConnectionStringType.CST_ODBC;
            else if (_connectString != null && _connectString.StartsWith("File Name", StringComparison.OrdinalIgnoreCase))
                return ConnectionStringType.CST_UDL_FILE;
            else
                return ConnectionStringType.CST_ADO;
        }

        public string GetODBCDataSrcName() {
            return _odbcDataSrcName;
        }
        /// <summary>
        /// Does nothing when the name is unchanged. When moving from a non-ODBC state (empty name),
        /// the old ADO or UDL string is cleared first so that it is not read as ODBC options. When
        /// changing from one ODBC name to another, the options are kept. Setting an empty name from
        /// a non-empty one keeps ConnectString, which is then read as ADO or UDL.
        /// </summary>
        public void SetODBCDataSrcName(string dataSourceName) {
            if (_odbcDataSrcName != dataSourceName) {
                if (string.IsNullOrEmpty(_odbcDataSrcName))
                    ConnectString = string.Empty;
                OdbcDataSrcName = dataSourceName;
            }
        }

        /// <summary>
        /// Example: "File Name = a.udl;X" gives pos 11, just after '=', and end at the ';'. The
        /// substring " a.udl" is trimmed to "a.udl". With no ';' the rest of the string is taken.
        /// With no '=', IndexOf gives -1, pos becomes 0, and an empty string is returned. The ODBC
        /// name is not checked.
        /// </summary>
        public string GetUDLFilename() {
            string filename = string.Empty;
            if (_connectString != null && _connectString.StartsWith("File Name", StringComparison.OrdinalIgnoreCase)) {
                int pos = 1 + _connectString.IndexOf('=');
                if (pos > 0) {
                    int end = _connectString.IndexOf(";", pos);
                    if (end == -1)
                        end = _connectString.Length;
                    filename = _connectString.Substring(pos, end - pos);
                    return filename.Trim(' ');
                }
            }
            return filename;
        }
        /// <summary>
        /// A null or empty filename leaves ConnectString empty, so the derived type becomes ADO.
        /// Otherwise "a.udl" is stored as "File Name=a.udl", which GetUDLFilename parses back to
        /// "a.udl". The ODBC name is cleared so that the prefix decides the type.
        /// </summary>
        public void SetUDLFilename(string udlFilename) {
            string newConnectString = string.Empty;
            if (!string.IsNullOrEmpty(udlFilename))
                newConnectString = "File Name=" + udlFilename;
            if (!string.IsNullOrEmpty(_odbcDataSrcName))
                OdbcDataSrcName = string.Empty;
            ConnectString = newConnectString;
        }

        public string GetADOConnectionString() {
            return _connectString;
        }
        /// <summary>
        /// The ODBC name is always cleared. A connStr that starts with "File Name" will still be
        /// reported as a UDL type by GetConnectionStringType.
        /// </summary>
        public void SetADOConnectionString(string connStr) {
            OdbcDataSrcName = string.Empty;
            ConnectString = connStr;
        }

        /// <summary>
        /// In the fallback branch _odbcDataSrcName is null or empty, so callers get an empty or
        /// null result when not in ODBC mode.
        /// </summary>
        public string GetODBCConnectOptions() {
            if (!string.IsNullOrEmpty(_odbcDataSrcName))
                return _connectString;
            return _odbcDataSrcName;
        }
        /// <summary>
        /// Ignored unless an ODBC name is already set, so SetODBCDataSrcName has to be called
        /// before this; otherwise the options are lost.
        /// </summary>
        public void SetODBCConnectOptions(string newConnectOptions) {
            if (!string.IsNullOrEmpty(_odbcDataSrcName))
                ConnectString = newConnectOptions;
        }

        /// <summary>
        /// This method and GetCommandText split the one CommandText field by IsUserCommand, so at
        /// most one of them returns the text.
        /// </summary>
        public string GetTableName() {
            if (IsUserCommand)
                return string.Empty;
            return CommandText;
        }
        public string GetCommandText() {
            if (IsUserCommand)
                return CommandText;
            return string.Empty;
        }
        /// <summary>
        /// Returns true only when the text itself changed. A change of command type alone updates
        /// IsUserCommand and returns false. Example: the text "Orders" is stored as a table, and
        /// the call is ("Orders", CTYPE_CUSTOM). The type clause passes, the text is left as it is,
        /// IsUserCommand becomes true, and the result is false.
        /// </summary>
        public bool SetCommandText(string cmdText, CommandType cmdType) {
            bool wasRedundant = false;
            if (_commandText != cmdText || (cmdType == CommandType.CTYPE_CUSTOM && !IsUserCommand) || (cmdType == CommandType.CTYPE_TABLE && IsUserCommand)) {
                if (_commandText != cmdText) {
                    CommandText = cmdText;
                    wasRedundant = true;
                }
                // Assigned through the property whenever the outer condition holds, including when
                // only the text differed and the mode already matched.
                IsUserCommand = (cmdType == CommandType.CTYPE_CUSTOM);
            }
            return wasRedundant;
        }

        /// <summary>
        /// Every setter below calls the base SetValue with its property name instead of writing the
        /// field, while the constructors write fields directly.
        /// </summary>
        public bool IsUserCommand {
            get { return _isUserCommand; }
            set { SetValue(ref _isUserCommand, value, "IsUserCommand"); }
        }
        public bool IsMultipleSelect {
            get { return _isMultipleSelect; }
            set { SetValue(ref _isMultipleSelect, value, "IsMultipleSelect"); }
        }
        public bool IsAutoSelectFiltered {
            get { return _isAutoSelectFiltered; }
            set { SetValue(ref _isAutoSelectFiltered, value, "IsAutoSelectFiltered"); }
        }
        public bool IsClientCursor {
            get { return _isClientCursor; }
            set { SetValue(ref _isClientCursor, value, "IsClientCursor"); }
        }
        public bool IsUserSortAllowed {
            get { return _isUserSortAllowed; }
            set { SetValue(ref _isUserSortAllowed, value, "IsUserSortAllowed"); }
        }
        public bool IsUserFilterAllowed {
            get { return _isUserFilterAllowed; }
            set { SetValue(ref _isUserFilterAllowed, value, "IsUserFilterAllowed"); }
        }
        public bool IsAutoRefreshAnswers {
            get { return _isAutoRefreshAnswers; }
            set { SetValue(ref _isAutoRefreshAnswers, value, "IsAutoRefreshAnswers"); }
        }
        public bool IsAllowWriteback {
            get { return _isAllowWriteback; }
            set { SetValue(ref _isAllowWriteback, value, "IsAllowWriteback"); }
        }
        public bool IsPasswordEncrypted {
            get { return _isPasswordEncrypted; }
            set { SetValue(ref _isPasswordEncrypted, value, "IsPasswordEncrypted"); }
        }
        public bool IsOtherEncrypted {
            get { return _isOtherEncrypted; }
            set { SetValue(ref _isOtherEncrypted, value, "IsOtherEncrypted"); }
        }

        public string ConnectString {
            get { return _connectString; }
            set { SetValue(ref _connectString, value, "ConnectString"); }
        }
        public string Username {
            get { return _username; }
            set { SetValue(ref _username, value, "Username"); }
        }
        public string Password {
            get { return _password; }
            set { SetValue(ref _password, value, "Password"); }
        }
        public string OdbcDataSrcName {
            get { return _odbcDataSrcName; }
            set { SetValue(ref _odbcDataSrcName, value, "OdbcDataSrcName"); }
        }
        public string CommandText {
            get { return _commandText; }
            set { SetValue(ref _commandText, value, "CommandText"); }
        }

        /// <summary>
        /// Reads the field without creating the list, so a list that was never touched counts as 0.
        /// </summary>
        public int ColumnsCount {
            get {
                if (_columns != null)
                    return _columns.Count;
                return 0;
            }
        }
        public int GetNumCols() {
            return ColumnsCount;
        }

        /// <summary>
        /// First read creates the list. A read-only component gets the shared Empty instance with
        /// no owner. A mutable one gets a new list owned by this component. The setter copies items
        /// into that list instead of replacing the reference, so the owner link is kept.
        /// </summary>
        public UndoableCollection<DataBaseColumn> Columns {
            get {
                if (_columns == null) {
                    _columns = _isReadOnly ? UndoableCollection<DataBaseColumn>.Empty : new UndoableCollection<DataBaseColumn>();
                    if (!_isReadOnly)
                        _columns.Owner = this;
                }
                return _columns;
            }
            set { Columns.AssignItems(value); }
        }
        /// <summary>
        /// Wraps the sequence in a new collection whose items the Columns setter then copies in; a
        /// null sequence is passed on as null.
        /// </summary>
        public void SetColumns(IEnumerable<DataBaseColumn> columns) {
            Columns = columns == null ? null : new UndoableCollection<DataBaseColumn>(columns);
        }

        /// <summary>
        /// Skips the call when the list is null or empty, so clearing never creates the list.
        /// </summary>
        public void ClearColumns() {
            if (ColumnsCount > 0)
                _columns.Clear();
        }

        public void AddColumn(DataBaseColumn column) {
            Columns.Add(column);
        }

        /// <summary>
        /// With no type given the column is typed as a Number, and it has no linked variable.
        /// </summary>
        public void AddColumn(string name, ValType type = ValType.Number, string linkedVariable = null) {
            AddColumn(new DataBaseColumn(name, type, linkedVariable));
        }

        public int DisplayColumnsCount {
            get {
                if (_displayColumns != null)
                    return _displayColumns.Count;
                return 0;
            }
        }
        public int GetNumDisplayCols() {
            return DisplayColumnsCount;
        }

        /// <summary>
        /// Same lazy, owner-aware pattern as Columns, holding the display columns as plain strings.
        /// </summary>
        public UndoableCollection<string> DisplayColumns {
            get {
                if (_displayColumns == null) {
                    _displayColumns = _isReadOnly ? UndoableCollection<string>.Empty : new UndoableCollection<string>();
                    if (!_isReadOnly)
                        _displayColumns.Owner = this;
                }
                return _displayColumns;
            }
            set { DisplayColumns.AssignItems(value); }
        }
        public void SetDisplayColumns(IEnumerable<string> columns) {
            DisplayColumns = columns == null ? null : new UndoableCollection<string>(columns);
        }

        /// <summary>
        /// Like ClearColumns, goes through the count so that an untouched list stays null.
        /// </summary>
        public void ClearDisplayColumns() {
            if (DisplayColumnsCount > 0)
                _displayColumns.Clear();
        }

        public void AddDisplayColumn(string column) {
            DisplayColumns.Add(column);
        }

        public int SortItemsCount {
            get {
                if (_sortItems != null)
                    return _sortItems.Count;
                return 0;
            }
        }
        public int GetNumSortCols() {
            return SortItemsCount;
        }

        /// <summary>
        /// Same lazy pattern as Columns; a read-only component reads from the shared Empty
        /// collection.
        /// </summary>
        public UndoableCollection<DataBaseSortItem> SortItems {
            get {
                if (_sortItems == null) {
                    _sortItems = _isReadOnly ? UndoableCollection<DataBaseSortItem>.Empty : new UndoableCollection<DataBaseSortItem>();
                    if (!_isReadOnly)
                        _sortItems.Owner = this;
                }
                return _sortItems;
            }
            set { SortItems.AssignItems(value); }
        }
        public void SetSortItems(IEnumerable<DataBaseSortItem> items) {
            SortItems = items == null ? null : new UndoableCollection<DataBaseSortItem>(items);
        }

        public void ClearSortItems() {
            if (SortItemsCount > 0)
                _sortItems.Clear();
        }

        public void AddSortItem(DataBaseSortItem item) {
            SortItems.Add(item);
        }

        /// <summary>
        /// With no type or order given, the item sorts as a Number in ascending order.
        /// </summary>
        public void AddSortItem(string columnName, ValType type = ValType.Number, SortOrder sortOrder = SortOrder.Ascending) {
            AddSortItem(new DataBaseSortItem(columnName, type, sortOrder));
        }

        public int FiltersCount {
            get {
                if (_filters != null)
                    return _filters.Count;
                return 0;
            }
        }
        /// <summary>
        /// Counts the filters, one per column condition.
        /// </summary>
        public int GetNumColConds() {
            return FiltersCount;
        }

        /// <summary>
        /// Same lazy pattern as Columns; the setter copies items into the existing list.
        /// </summary>
        public UndoableCollection<DataBaseFilter> Filters {
            get {
                if (_filters == null) {
                    _filters = _isReadOnly ? UndoableCollection<DataBaseFilter>.Empty : new UndoableCollection<DataBaseFilter>();
                    if (!_isReadOnly)
                        _filters.Owner = this;
                }
                return _filters;
            }
            set { Filters.AssignItems(value); }
        }
        public void SetFilters(IEnumerable<DataBaseFilter> filters) {
            Filters = filters == null ? null : new UndoableCollection<DataBaseFilter>(filters);
        }

        /// <summary>
        /// Clears only a list that exists and is non-empty.
        /// </summary>
        public void ClearFilters() {
            if (FiltersCount > 0)
                _filters.Clear();
        }

        public void AddFilter(DataBaseFilter filter) {
            Filters.Add(filter);
        }

        /// <summary>
        /// With no comparison given, the filter uses NO_OP and the column is typed as a Number.
        /// </summary>
        public void AddFilter(DBLogicalOps logicalOp, string columnName, ValType columnType = ValType.Number, DBComparisonOps comparisonOp = DBComparisonOps.NO_OP) {
            AddFilter(new DataBaseFilter(logicalOp, columnName, columnType, comparisonOp));
        }

        public string Prompt {
            get { return _prompt; }
            set { SetValue(ref _prompt, value, "Prompt"); }
        }

        /// <summary>
        /// Tests the field directly; unlike the Resource getter it never creates a resource.
        /// </summary>
        public bool HasResource() {
            return _resource != null;
        }

        /// <summary>
        /// A read-only component gets the shared Resource.Empty with no owner; a mutable one gets a
        /// new owned resource. The setter copies into that object through Assign, so the reference
        /// and the owner never change.
        /// </summary>
        public Resource Resource {
            get {
                if (_resource == null) {
                    _resource = _isReadOnly ? Resource.Empty : new Resource();
                    if (!_isReadOnly)
                        _resource.Owner = this;
                }
                return _resource;
            }
            set { Resource.Assign(value); }
        }

        public AskedModeType AskedMode {
            get { return _askedMode; }
            set { SetValue(ref _askedMode, value, "AskedMode"); }
        }

        /// <summary>
        /// Fixed at dataBaseType for every instance of this class.
        /// </summary>
        public override CompType CompType {
            get { return CompType.dataBaseType; }
        }
    }
}
