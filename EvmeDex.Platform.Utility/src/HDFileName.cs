using System;
using System.IO;
using System.Security.Permissions;

namespace EvmeDex.Platform.Utility
{
    public class HDFileName : IEquatable<HDFileName>
    {
        public const Int32 ACCESS_EXISTS = 0;
        public const Int32 ACCESS_READ = 4;
        public const Int32 ACCESS_WRITE = 2;
        public const String FILE = "file";
        public const String HTTP = "http";
        public const String HTTPS = "https";
        public const String FTP = "ftp";
        public const String MAILTO = "mailto";
        public const String NEWS = "news";
        public const String RES = "res";
        public const String HDINTERNAL = "hdinternal";
        public const String ODMADOCID = @"::ODMA\";
        public const String PLUGIN = @"PLUGIN\{";

        protected String _scheme = String.Empty;
        protected String _root = String.Empty;
        protected String _path = String.Empty;
        protected String _name = String.Empty;
        protected String _extension = String.Empty;
        protected String _params = String.Empty;

        protected Boolean _bHasExt;
        protected Boolean _bIsRemote;

        protected String _szRootDelimiter;
        protected String _szPathDelimiter;
        
        public HDFileName()
        {
            _szRootDelimiter = _szPathDelimiter = String.Empty;
            _bIsRemote = _bHasExt = false;
        }

        public HDFileName(String szFullFileName)
        {
            _szRootDelimiter = _szPathDelimiter = String.Empty;
            SetPathAndFileName(szFullFileName);
        }

        public HDFileName(String szPath, String szName, String szExtension)
        {
            _szRootDelimiter = _szPathDelimiter = String.Empty;
            SetPath(szPath);
            _name = szName;
            // SetExtension always sets _bHasExt, so an empty szExtension still gives a file name
            // ending in ".".
            SetExtension(szExtension);
        }

        public HDFileName(HDFileName other)
        {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            // Delimiters are copied too, so the copy rebuilds exactly the same text.
            _szRootDelimiter = other._szRootDelimiter;
            _szPathDelimiter = other._szPathDelimiter;
            _scheme = other._scheme;
            _root = other._root;
            _path = other._path;
            _name = other._name;
            _extension = other._extension;
            _params = other._params;
            _bHasExt = other._bHasExt;
            _bIsRemote = other._bIsRemote;
        }

        public String GetScheme()
        {
            return _scheme;
        }

        public String GetRoot()
        {
            // Note this function does not use _abszolute path delimiter in constructing the return string, because
            // it returns the root path of the PathAndFileName, i.e. if the file name is a UNC name it will return the
            // server name part of the file path, and if it is a local path it will return the drive component of the file name.
            // The _szRootDelimiter which stores the delimiter used, i.e. absolute path delimiter '\'
            // will be added to the root path both in the case of UNC share names and the drive component.
            if (!string.IsNullOrEmpty(_root)) {
                return _root + _szRootDelimiter;
            }
            else {
                return string.Empty;
            }
        }

        public String GetPath()
        {
            
            // a plugin file name has no path
            if (String.IsNullOrEmpty(_scheme) || String.Equals(_scheme, PLUGIN, StringComparison.OrdinalIgnoreCase)) {
                return String.Empty;
            } 
            else if (String.Equals(_scheme, FILE, StringComparison.OrdinalIgnoreCase)) {
                    // "C:" + "\" + "dir" + "\" gives "C:\dir\"; for a relative path the root and
                    // root delimiter are empty, giving "dir\".
                    return _root + _szRootDelimiter + _path + _szPathDelimiter;
            }
            else if (String.Equals(_scheme, MAILTO, StringComparison.OrdinalIgnoreCase) || String.Equals(_scheme, NEWS, StringComparison.OrdinalIgnoreCase))
            {
                return _scheme + ":" + _root;
            }
            else if (String.Equals(_scheme, ODMADOCID, StringComparison.OrdinalIgnoreCase))
            {
                return ODMADOCID;         
            }
            else {
                return _scheme + "://" + _root + _szRootDelimiter + _path + _szPathDelimiter;
            }
        }

        public String GetDir()
        {
            return _path;
        }

        public String GetFileName()
        {
            if (_bHasExt) {
                return _name + "." + _extension;
            }
            else {
                return _name;
            }
        }

        public String GetName()
        {
            return _name;
        }

        public Boolean GetExtension(out String ext)
        {
            if (!_bHasExt) {
                ext = String.Empty;
                return false;
            }
            else {
                ext = "." + _extension;
                return true;
            }
        }


        public String GetPathAndFileName()
        {
            // Only web addresses carry the '?' or '#' part back out; for every other scheme the
            // params are dropped.
            if (String.Equals(_scheme, HTTP, StringComparison.OrdinalIgnoreCase) || String.Equals(_scheme, HTTPS, StringComparison.OrdinalIgnoreCase)) {
                return GetPath() + GetFileName() + _params;
            }
            else if (String.Equals(_scheme, NEWS, StringComparison.OrdinalIgnoreCase) || String.Equals(_scheme, MAILTO, StringComparison.OrdinalIgnoreCase))
            {
                // A mail or news location is only the scheme and address; it has no file name
                // part.
                return GetPath();
            }
            else {
                return GetPath() + GetFileName();
            }
        }

        /// <summary>
        ///   <para>SetPath takes a string which is a path that may contain a scheme, a root(drive or servername) and a directory or 
        ///      directories.  The method parses the string and separates each of the parts into their appropriate member variable.
        ///      The test for scheme is based on ':', if colon exists and it is not in the second position of the string, for 
        ///      example C:\Test.txt, then the first part to the left of the colon is used as the scheme and the string is processed
        ///      based on scheme file:// or http://.
        ///      After determining the scheme, the next step is to split the string into root and path.  If the scheme is file, then the
        ///      root is going to be the server name or drive.  (ideally follow this convention: file:\\servername|drive\path)
        ///      If there is no scheme for the path that is passed i.e no ':' detected, then the scheme is defaulted to file.
        ///  </para>
        /// </summary>
        /// <param name="szPath"></param>

        public void SetPath(String szPath)
        {
            // make a copy of the original string.
            String szPathCopy = szPath;

            // Nullify the delimiters
            _szRootDelimiter = String.Empty;
            _szPathDelimiter = String.Empty;
            
            // Environment variables are expanded before parsing, so separators and colons in their
            // values are parsed like the rest of the text.
            HDFileName.SubstPathPlaceholders(ref szPathCopy);

            Int32 i = szPathCopy.Length;
            Int32 index;

            // case 1 we are a UNC share path name
            if (i > 1 && (szPathCopy[0] == '\\' || szPathCopy[0] == '/') && (szPathCopy[1] == '\\' || szPathCopy[1] == '/'))
            {
                this._scheme = FILE;
                String schemepart = szPathCopy.Substring(0, 2);
                szPathCopy = szPathCopy.Substring(2, i - 2);
                Int32 p = szPathCopy.IndexOf('\\');
                Int32 q = szPathCopy.IndexOf('/');
                if (q != -1){
                    if (p == -1 || q < p)
                        p = q;
                }
                if (p == -1)
                    p = szPathCopy.Length;                
                this._root = schemepart + szPathCopy.Substring(0, p);
                if (p != 0 && p < szPathCopy.Length)
                    szPathCopy = szPathCopy.Substring(p, szPathCopy.Length - p);
                else if (p == szPathCopy.Length)
                    szPathCopy = String.Empty;
                
                this._bIsRemote = false;
            }
            // case 2 check for a scheme progressively overriding the first default assumption
            else
            {
                // find the first instance of ':', if it exists, so that we can test for a scheme.
                index = szPathCopy.IndexOf(':');
                // in this case we have a colon and the scheme we might have found is not a drive
                // and not UNC naming, now what scheme did we find?
                // case 2.1 we found a real scheme
                if (index != -1 && index > 1)
                {
                    // we checked for mailto and news
                    if (String.Equals(szPathCopy.Substring(0, index), MAILTO, StringComparison.OrdinalIgnoreCase) || String.Equals(szPathCopy.Substring(0, index), NEWS, StringComparison.OrdinalIgnoreCase))
                    {
                        this._scheme = szPathCopy.Substring(0, index);
                        szPathCopy = szPathCopy.Substring(index + 1, i - index - 1);
                        this._root = szPathCopy;
                        szPathCopy = String.Empty;
                        this._bIsRemote = true;
                        this._scheme = this._scheme.ToLower();

                    }
                    // any other scheme
                    else
                    {
                        this._scheme = szPathCopy.Substring(0, index);
                        Int32 schemedelimiter = 1;
                        if (i > index + 1)
                        {
                            if (szPathCopy[index + 1] == '\\' || szPathCopy[index + 1] == '/')
                            {
                                schemedelimiter++;
                            }
                        }
                        if (i > index + 2)
                        {
                            if (szPathCopy[index + 2] == '\\' || szPathCopy[index + 2] == '/')
                            {
                                schemedelimiter++;
                            }
                        }
                        szPathCopy = szPathCopy.Substring(index + schemedelimiter, i - (index + schemedelimiter));
                        Int32 p = szPathCopy.IndexOf('\\');
                        Int32 q = szPathCopy.IndexOf('/');
                        if (q != -1){
                            if (p == -1 || q < p)
                                p = q;
                        }
                        if (p == -1)
                            p = szPathCopy.Length;
                        this._root = szPathCopy.Substring(0, p);
                        if (p != 0 && p < szPathCopy.Length)
                            szPathCopy = szPathCopy.Substring(p, szPathCopy.Length - p);
                        else if (p == szPathCopy.Length)
                            szPathCopy = String.Empty;
                        this._bIsRemote = true;
                        this._scheme = this._scheme.ToLower();
                    }


                }
                // case 2.2 drive spec
                else if (index != -1 && i > 1 && szPathCopy[1] == ':')
                {
                    this._scheme = FILE;
                    this._root = szPathCopy.Substring(0, 2);
                    szPathCopy = szPathCopy.Substring(2, i - 2);
                    this._bIsRemote = false;
                }
                // case 2.3 we were wrong, there really is no scheme
                else
                {
                    this._scheme = FILE;
                    this._root = String.Empty;
                    this._bIsRemote = false;
                }
            }
            // extra sanity checks to see if we have materials left over
            i = szPathCopy.Length;
            // take out the last slash so we are left with a path
            if (i > 0)
            {
                // The first separator left after the root becomes the root delimiter, and the last
                // one becomes the path delimiter; GetPath and GetRoot put them back unchanged so
                // the text round-trips.
                if (szPathCopy[0] == '\\' || szPathCopy[0] == '/')
                {
                    this._szRootDelimiter = szPathCopy.Substring(0, 1);
                    szPathCopy = szPathCopy.Substring(1, szPathCopy.Length - 1);
                }
            }
            i = szPathCopy.Length;
            if (i > 0)
            {
                if (szPathCopy[i - 1] == '\\' || szPathCopy[i - 1] == '/')
                {
                    this._szPathDelimiter = szPathCopy.Substring(i - 1, 1);
                    if (i > 1)
                        szPathCopy = szPathCopy.Substring(0, i - 1);
                    else
                        szPathCopy = String.Empty;
                }
            }
            this._path = szPathCopy;

            // if we do have a path property write a dir delimiter
            if (!String.IsNullOrEmpty(this._path) && String.IsNullOrEmpty(this._szPathDelimiter))
                this._szPathDelimiter = "\\";
        }

        public void SetFileName(String szFilename)
        {
            Int32 paramsPos = szFilename.LastIndexOf('?');
            Int32 refPos = szFilename.LastIndexOf('#');
            Int32 extPos = szFilename.LastIndexOf('.');

            if ((paramsPos != -1) || (refPos != -1))
            {
                // Make sure params is positioned before any file extension...
                // Assumes that a filename does not contain either chars  ':' or '?' ...
                Int32 idxBuf = -1;
                // A '?' or '#' starts the params only when it comes after the last '.'; otherwise
                // it stays in the name. If both come after the dot, the earlier one starts the
                // params: "p.htm?q#r" gives params "?q#r" and file name "p.htm".
                if (paramsPos != -1 && refPos != -1 && (extPos == -1 || extPos < paramsPos && extPos < refPos))
                {
                    idxBuf = paramsPos < refPos ? paramsPos : refPos;
                }
                else if (paramsPos != -1 && (extPos == -1 || extPos < paramsPos))
                {
                    idxBuf = paramsPos;
                }
                else
                {
                    if (extPos == -1 || extPos < refPos)
                        idxBuf = refPos;
                }
                // _params is only assigned when a split happens, so a call without '?' or '#'
                // keeps the earlier value.
                if (idxBuf != -1)
                {
                    this._params = szFilename.Substring(idxBuf, szFilename.Length - idxBuf);
                    szFilename = szFilename.Substring(0, idxBuf);
                }
            }

            HDFileName.SubstPathPlaceholders(ref szFilename);
            extPos = szFilename.LastIndexOf('.');

            // The last '.' wins: "a.b.c" gives name "a.b", extension "c". "file." still sets
            // _bHasExt with an empty extension, so GetFileName rebuilds "file.", and ".profile"
            // gives an empty name with extension "profile".
            if (extPos != -1)
            {
                if (extPos < (szFilename.Length - 1))
                    this.SetExtension(szFilename.Substring(extPos + 1, szFilename.Length - extPos - 1));
                else
                    this._extension = String.Empty;

                if (extPos > 0)
                {
                    szFilename = szFilename.Substring(0, extPos);
                }
                else
                {
                    szFilename = String.Empty;
                }

                this._bHasExt = true;
            }
            else
            {
                this._extension = String.Empty;
                this._bHasExt = false;
            }

            // what is left over is the file name part (excludes extension and params)
            this._name = szFilename;
        }

        /// <summary>
        /// A leading dot and trailing spaces are removed: ".txt " gives "txt". _bHasExt is set even
        /// for an empty string, so GetFileName then ends with ".".
        /// </summary>
        public void SetExtension(String szExt)
        {
            if (szExt.Length > 0 && szExt[0] == '.') {
                _extension = szExt.Substring(1, szExt.Length - 1);
            }
            else {
                _extension = szExt;	
            }
            
            _extension = _extension.TrimEnd(' ');
            _bHasExt = true;
        }

        public void SetPathAndFileName(String szFullFileName)
        {
            this._scheme = String.Empty;
            this._root = String.Empty;
            this._path = String.Empty;
            this._name = String.Empty;
            this._extension = String.Empty;
            this._params = String.Empty;
            this._bHasExt = false;
            this._bIsRemote = false;

            if (szFullFileName == null)
                return;

           String szFile = szFullFileName;

            if (String.IsNullOrEmpty(szFile))
                return;

            // strip spaces around file
            szFile = szFile.Trim(' ');
            // if string becomes NULL return
            if (String.IsNullOrEmpty(szFile))
                return;

            // strip quotes around file name
            if (szFile[0] == '\"')
            {
                szFile = szFile.Substring(1, szFile.Length - 1);
            }
            // if string becomes NULL return
            if (String.IsNullOrEmpty(szFile))
                return;
            // strip quotes around file name
            if (szFile[szFile.Length - 1] == '\"')
            {
                szFile = szFile.Substring(0, szFile.Length - 1);
            }

            // strip spaces around file
            szFile = szFile.Trim(' ');
            // if string becomes NULL return
            if (String.IsNullOrEmpty(szFile))
                return;

            // case 1 it is an odma doc id
            if (szFile.Length > 7 && szFile.StartsWith(HDFileName.ODMADOCID, StringComparison.OrdinalIgnoreCase))
            {
                this._scheme = HDFileName.ODMADOCID;
                this._root = String.Empty;
                this._path = String.Empty;
                this._name = szFile.Substring(7, szFile.Length - 7);
                return;
            }
            // case 2 it a plugin
            else if (szFile.Length > 9 && szFile.StartsWith(HDFileName.PLUGIN))
            {
                this._scheme = HDFileName.PLUGIN;
                this._root = String.Empty;
                this._path = String.Empty;
                this._name = szFile;
                return;

            }
            else
            {
                // find the last occurrence of:
                // '\' or '/' or ':'
                int fileNameIndex = szFile.LastIndexOf('\\');
                int index = szFile.LastIndexOf('/');
                if (index != -1)
                {
                    if (fileNameIndex == -1 || index > fileNameIndex)
                        fileNameIndex = index;
                }
                if (fileNameIndex == -1)
                    fileNameIndex = szFile.LastIndexOf(':');
                
                // no index for the file name found, it might be just a filename - good.
                if (fileNameIndex == -1)
                {
                    this.SetFileName(szFile);
                    return;
                }
                else
                {
                    // first check for terminal delimitation
                    // drive spec
                    // webserver thing with :port??
                    // check for a UNC share name
                    if ((fileNameIndex == 1 && (szFile[1] == '\\' || szFile[1] == '/') && (szFile[0] == '\\' || szFile[0] == '/')) // case 1
                        || (fileNameIndex >= 2 && szFile[fileNameIndex] == ':') // case 2 drive spec
                        || (fileNameIndex >= 3 && szFile[fileNameIndex-1] == ':') // case 3 webserver port spec
                        || (fileNameIndex >= 4 && szFile[fileNameIndex-2] == ':' && (szFile[fileNameIndex-1] == '\\' || szFile[fileNameIndex-1] == '/')) // case 4
                        || (fileNameIndex >=  szFile.Length-1 )) // came with just terminal path delimiting
                    {
                        // eventually take care of path delimitation
                        this.SetPath(szFile);
                        return;
                    }
                    
                    // after the delimitation check we have either a valid full path or just a file name
                    this.SetFileName(szFile.Substring(fileNameIndex + 1, szFile.Length - fileNameIndex - 1));
                    // The path part keeps its trailing separator so SetPath records it as the path
                    // delimiter: "C:\dir\a.txt" gives name "a", extension "txt", root "C:", path
                    // "dir", and both delimiters "\".
                    szFile = szFile.Substring(0, fileNameIndex + 1);
                    this.SetPath(szFile);
                    
                }
            }
        }

        public void SetPathAndFileName(HDFileName fileName)
        {
            this.SetPathAndFileName(fileName.GetPathAndFileName());
        }

        public void SetTempPath()
        {
            this.SetPath(Path.GetTempPath());
        }

        private static Boolean CreateEmptyFile(String filePath)
        {
            try {
                // File.Create truncates an existing file; the stream is closed at once so the file
                // is not left open. Any failure counts as false.
                using (File.Create(filePath)) {}
            }
            catch (Exception) {
                return false;
            }
            return true;
        }

        public void SetTempFileName(Boolean bCreate = false)
        {
            // Without a path the system temp directory is used.
            if (string.IsNullOrEmpty(this.GetPath())) 
                this.SetTempPath();

            String ext;
            this.GetExtension(out ext);

            Boolean bValidName = false;
            while (!bValidName)
            {
                String fileName = "~hd12";
                fileName += Guid.NewGuid().ToString();
                // An existing extension is kept, with its dot as returned by GetExtension; ".tmp"
                // is used when there is none.
                fileName += (String.IsNullOrEmpty(ext))?(".tmp"):(ext);

                this.SetFileName(fileName);

                // A name is accepted only when no such file exists yet; otherwise a new GUID is
                // tried. If asked for, the empty file is then created, and a failure throws.
                bValidName = !Exists();
                if (bValidName && bCreate && !CreateEmptyFile(GetPathAndFileName()))
                    throw new IOException("Could not create file " + GetPathAndFileName());
            }
        }

        public  void SetTempPathAndFileName(Boolean bCreate = false)
        {
            this.SetTempFileName(bCreate);
        }
     
        public Boolean IsODMADocId()
        {
            return String.Equals(this._scheme, HDFileName.ODMADOCID, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(this._name);
        }
        
        public Boolean IsPluginFileType()
        {
            return String.Equals(this._scheme, HDFileName.PLUGIN, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(this._name);
        }

        // helper method to allow HDFileName to do some general argument substitution or to prepocess filenames or paths.
        public static void SubstPathPlaceholders(ref String str)
        {
            // expand environment variables
            str = System.Environment.ExpandEnvironmentVariables(str);
        }

        public virtual String GetCmdLine()
        {
            // get the unencoded full path and name
            String cmdLine = this.GetPathAndFileName();

            // if the path has a slash option character in it we need to enclose the whole string in quotes
            if (cmdLine.IndexOf(" /") != -1)
                cmdLine = ('\"' + cmdLine + '\"');

            return cmdLine;
        }

        public void ToUpper()
        {
            this._scheme = this._scheme.ToLower();
            this._root = this._root.ToUpper();
            this._path = this._path.ToUpper();
            this._name = this._name.ToUpper();
            this._extension = this._extension.ToUpper();
            this._params = this._params.ToUpper();
        }

        public void ToLower()
        {
            this._scheme = this._scheme.ToLower();
            this._root = this._root.ToLower();
            this._path = this._path.ToLower();
            this._name = this._name.ToLower();
            this._extension = this._extension.ToLower();
            this._params = this._params.ToLower();

        }

        public virtual Boolean IsNull()
        {
            // Params and the remote flag are not looked at.
            return (string.IsNullOrEmpty(this._scheme) && string.IsNullOrEmpty(this._root) && string.IsNullOrEmpty(this._path) && string.IsNullOrEmpty(this._name) && !this._bHasExt && string.IsNullOrEmpty(this._extension));
        }

        public Boolean IsRemote()
        {
            return this._bIsRemote;
        }

        public Boolean HasRoot()
        {
            return (!string.IsNullOrEmpty(this._root));
        }

        public Boolean HasExtension()
        {
            return this._bHasExt;
        }

        public Boolean CanAccess(Int32 nAccessMode)
        {
            // remote file names can not be accessed
            if (this._bIsRemote)
                return false;

            // the file name must have a path
            if (String.IsNullOrEmpty(GetRoot()))
                return false;

            String szPath;            

            // if this is a directory, make sure trailing '\' bar is removed
            if (String.IsNullOrEmpty(this._name) && !this.HasExtension())
            {
                szPath = GetPath();
                // Only a trailing '\' is removed here.
                if (szPath[szPath.Length - 1] == '\\')
                    szPath = szPath.Substring(0, szPath.Length - 1);
            }
            else
            {
                szPath = this.GetPathAndFileName();
            }

            // ACCESS_EXISTS is 0, so it must be tested before the flag combinations; 4 is read, 2
            // is write, 6 is both, and any other value throws.
            if (nAccessMode == ACCESS_EXISTS) 
                return File.Exists(szPath);

            if (!File.Exists(szPath))
                return false;

            FileIOPermissionAccess permissionAccess;

            if (nAccessMode == ACCESS_WRITE) 
                permissionAccess = FileIOPermissionAccess.Write;
            else if (nAccessMode == ACCESS_READ) 
                permissionAccess = FileIOPermissionAccess.Read;
            else if (nAccessMode == (ACCESS_WRITE | ACCESS_READ)) 
                permissionAccess = FileIOPermissionAccess.Read | FileIOPermissionAccess.Write;
            else 
                throw new ArgumentOutOfRangeException("nAccessMode");

            FileIOPermission permission = new FileIOPermission(permissionAccess, szPath);                
            Boolean result = true;
            try{
                permission.Demand();
            }
            catch (Exception ){
                result = false;
            } 

            if (result == false) 
                return false;

            FileAccess fileAccess;

            if (nAccessMode == ACCESS_WRITE) 
                fileAccess = FileAccess.Write;
            else if (nAccessMode == ACCESS_READ) 
                fileAccess = FileAccess.Read;
            else if (nAccessMode == (ACCESS_WRITE | ACCESS_READ)) 
                fileAccess = FileAccess.ReadWrite;
            else 
                throw new ArgumentOutOfRangeException("nAccessMode");

            FileStream fileStream = null;
            try
            {
                // Opening the file is what finally decides; with FileShare.Read the open fails
                // while another handle holds the file for writing.
                fileStream = new FileStream(szPath, FileMode.Open, fileAccess, FileShare.Read, 4096);                    
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            // The stream is closed before returning so the check leaves no handle open.
            if (fileStream != null)
                fileStream.Close();
            
            return result;
            
        }

        public Boolean Exists()
        {                                        
            // A location with no file name part reports false.
            if (string.IsNullOrEmpty(GetFileName()))
                return false;

            return CanAccess(ACCESS_EXISTS);                        
        }

        public override bool Equals(object obj) {
            return Equals(obj as HDFileName);
        }

        public bool Equals(HDFileName other) {
            if ((object)other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// A constant hash stays consistent with the case-insensitive Equals, at the cost of every
        /// instance falling into the same bucket.
        /// </summary>
        public override int GetHashCode() {
            return 0;
        }

        public static bool Equals(HDFileName a, HDFileName b) {
            if ((object)a != null) {
                return a.Equals(b);
            }
            // Two null references are equal.
            return (object)b == null;
        }

        public static bool operator ==(HDFileName a, HDFileName b) {
            return Equals(a, b);
        }

        public static bool operator !=(HDFileName a, HDFileName b) {
            return !Equals(a, b);
        }

        /// <summary>
        /// Params, delimiters and the remote flag are ignored, and "a.TXT" equals "A.txt". A name
        /// with an extension sorts after one without, and extensions are compared only when both
        /// have one. A null argument throws, so Equals checks for null first.
        /// </summary>
        public int CompareTo(HDFileName fileName)
        {
            int cmp = String.Compare(this._scheme, fileName._scheme, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0)
                return cmp;

            cmp = String.Compare(this._root, fileName._root, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0)
                return cmp;

            cmp = String.Compare(this._path, fileName._path, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0)
                return cmp;

            cmp = String.Compare(this._name, fileName._name, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0)
                return cmp;

            cmp = ((this._bHasExt == fileName._bHasExt)?(0):((this._bHasExt)?(1):(-1)));
            if (cmp != 0)
                return cmp;

            if (this._bHasExt)
            {
                cmp = String.Compare(this._extension, fileName._extension, StringComparison.OrdinalIgnoreCase);
                if (cmp != 0)
                    return cmp;
            }

            return 0;
        }

        public virtual void Reset()
        {
            this._scheme = String.Empty;
            this._root = String.Empty;
            this._path = String.Empty;
            this._name = String.Empty;
            this._extension = String.Empty;
            this._params = String.Empty;

            this._bHasExt = false;
            this._bIsRemote = false;

            this._szRootDelimiter = String.Empty;
            this._szPathDelimiter = String.Empty;
        }

        public Boolean IsDirectory()
        {                                    
            Boolean bIsDirectory = false;

            if (this.IsNull() == false && Directory.Exists(GetPathAndFileName()) == true)
            {
                FileAttributes fa;
                fa = File.GetAttributes(GetPathAndFileName());                
                bIsDirectory = ((fa & FileAttributes.Directory) != 0);
            }

            return bIsDirectory;
        }        
    }
}
