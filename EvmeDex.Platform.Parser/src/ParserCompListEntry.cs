namespace EvmeDex.Platform.Parser;

using System;

using Components;

/**
 * Specifies a component.  Doesn't store the component.
 */
public class ParserCompListEntry : IEquatable<ParserCompListEntry>
{
    // **************************************************************************
    // The data held in this object.

    protected readonly string CompName;

    protected readonly CompType CompType = CompType.lastType;

    //---------------------------------------------------------------------------

    /**
   	 * Constructs a ParserCompListEntry with no properties.
   	 */
    public ParserCompListEntry()
    {
        CompName = string.Empty;
        CompType = CompType.lastType;
    }

    //---------------------------------------------------------------------------

    /**
   	 * Creates a copy of a ParserCompListEntry.
   	 */
    public ParserCompListEntry(ParserCompListEntry obj)
    {
        CompName = obj.CompName;
        CompType = obj.CompType;
    }

    //---------------------------------------------------------------------------

    /**
   	 * Creates a new ParserCompListEntry from the specified name and type.
   	 */
    public ParserCompListEntry(string compName, CompType compType = CompType.lastType)
    {
        CompName = compName;
        CompType = compType;
    }
    //---------------------------------------------------------------------------

    /**
   	 * Determines whether or not the specified object is equal to this
   	 * ParserCompListEntry.
   	 */
    override public bool Equals(object obj)
    {
        // Objects of any other type become null here and so compare unequal.
        return Equals(obj as ParserCompListEntry);
    }
    //---------------------------------------------------------------------------

    /**
   	 * Determines if the given ParserCompListEntry is equal to this one.
   	 */
    public bool Equals(ParserCompListEntry other)
    {
        // The object cast avoids the overloaded ==, which would call back into Equals and recurse.
        if ((object)other == null)
        {
            // Cannot be equal if no object passed in
            return false;
        }

        if ((object)this == (object)other)
        {
            return true;
        }

        // Only the other entry's type acts as a wildcard. With a = ("X", Unspecified) and b =
        // ("X", T), b.Equals(a) is true but a.Equals(b) is false, so == depends on operand order.
        return CompName == other.GetCompName() && (other.GetCompType() == CompType.lastType || other.GetCompType() == CompType);
    }
    //---------------------------------------------------------------------------

    /**
   	 * Returns a reasonable hash code for objects.
   	 */
    override public int GetHashCode()
    {
        // The hash uses only the name because entries with different types can still compare
        // equal, and equal entries must hash alike. A null name throws here.
        return CompName.GetHashCode();
    }
    //---------------------------------------------------------------------------

    /**
   	 * Determines if the given ParserCompListEntries are equal to each other.
   	 */
    public static bool Equals(ParserCompListEntry a, ParserCompListEntry b)
    {
        // Two nulls are equal; null against a non-null entry is never equal.
        return (object)a == null ? (object)b == null : a.Equals(b);
    }
    //---------------------------------------------------------------------------

    /**
   	 * Determines whether two items are equal.
   	 */
    public static bool operator ==(ParserCompListEntry a, ParserCompListEntry b)
    {
        return ParserCompListEntry.Equals(a, b);
    }
    //---------------------------------------------------------------------------

    /**
   	 * Determines the inverse of Equal().
   	 */
    public static bool operator !=(ParserCompListEntry a, ParserCompListEntry b)
    {
        return !ParserCompListEntry.Equals(a, b);
    }
    //---------------------------------------------------------------------------

    /**
   	 * Returns the entry's name.
   	 */
    public string GetCompName()
    {
        return CompName;
    }
    //---------------------------------------------------------------------------

    /**
   	 * Returns the entry's component type.
   	 */
    public CompType GetCompType()
    {
        return CompType;
    }
}
