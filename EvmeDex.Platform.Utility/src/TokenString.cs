namespace EvmeDex.Platform.Utility;

using System.Text;

/// <summary>
/// Splits a string on any of a set of delimiter characters. Text in double quotes is returned
/// without its quotes as one token, even if it holds delimiters.
/// </summary>
public class TokenString
{
    // Private member variables.

    private string _str;         // Pointer to source string.
    private int _pos;            // Current next token position.
    private string _delim;       // Pointer to delimiter string.
    private int _numDelims;      // Number of delimiter characters.
    private int _len;            // Length of source string.

    public TokenString(string str, string del)
    {
        _str = str;
        _pos = 0;
        _delim = del;
        _numDelims = _delim.Length;
        _len = _str.Length;
    }   // end of constructor

    public void Init()
    {
        _pos = 0;
    }   // end of method Init

    public void NewDelims(string newdels)
    {
        _delim = newdels;
        _numDelims = _delim.Length;
    }   // end of NewDelims method

    // Returns true if string[ind] is currently a delimiter.
    private bool IsDelim(int ind)
    {
        // Guards the _pos == _len step in Next, which would otherwise index past the end.
        if (ind >= _str.Length)
        {
            return false;
        }

        var character = _str[ind];

        for (var i = 0; i < _numDelims; ++i)
        {
            if (character == _delim[i])
            {
                return true;
            }
        }

        return false;
    }   // end of IsDelim method

    // Return next string token.
    // At the end of the string, we will pass back an empty string.
    public string Next()
    {
        var buf = new StringBuilder();

        while (_pos <= _len && IsDelim(_pos))
        {
            ++_pos;
        }

        if (_pos >= _len)
        {
            return "";
        }

        if (_str[_pos] == '"')
        {
            for (++_pos; _pos < _len && _str[_pos] != '"';)
            {
                buf.Append(_str[_pos++]);
            }

            // Steps past the closing quote, or just past the end if there is none.
            ++_pos;
        }
        else
        {
            do
            {
                buf.Append(_str[_pos++]);
            } while (_pos < _len && !IsDelim(_pos));
        }

        return buf.ToString();
    }   // end of method Next
}   // end of class TokenString
