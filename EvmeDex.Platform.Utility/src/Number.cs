using System;

namespace EvmeDex.Platform.Utility
{
  [Serializable]
  public class EVMEDEX_DIVZERO : Exception
  {
    public EVMEDEX_DIVZERO()
    {
    }

    public EVMEDEX_DIVZERO(int i)
    {
    }
  }

  /// <summary>
  /// Number can be in the range -1e100 to 1e100 with 15 significant digits of precision. This is the range
  /// and precision that Excel supports. EvmeDex doesn't support complex numbers, so the square root
  /// of a negative number is a null expression. A number can be null, in which case it has value -1e101.
  /// (Excel treats -1e101 as an ordinary number.)
  /// </summary>
  public class Number
  {
    public const double MinNumber = -1e100;
    public const double MaxNumber = 1e100;
    /// <summary>
    /// NoNumber, -1e101, lies below MinNumber, -1e100, so it marks null outside the valid range.
    /// Arithmetic results are not clamped to that range.
    /// </summary>
    public const double NoNumber = -1e101;
    double m_number;

    /// <summary>
    /// default constructor: initialize number with -1e101, a null value
    /// </summary>
    public Number()
    {
      m_number = NoNumber;
    }

    /// <summary>
    /// constructor. Initialize to n.
    /// </summary>
    /// <param name="n"></param>
    public Number( double n )
    {
      m_number = n;
    }

    /// <summary>
    /// copy constructor
    /// </summary>
    /// <param name="other"></param>
    public Number(Number other)
    {
      if ((object)other == null)
      {
        throw new ArgumentNullException("other");
      }

      m_number = other.m_number;
    }

    public bool IsNull()
    {
      return (m_number == NoNumber);
    }

    public void SetNull()
    {
      m_number = NoNumber;
    }

    public bool IsMax()
    {
      return (m_number == MaxNumber);
    }

    public void SetMax()
    {
      m_number = MaxNumber;
    }

    public bool IsMin()
    {
      return (m_number == MinNumber);
    }

    public void SetMin()
    {
      m_number = MinNumber;
    }

    public double GetDouble()
    {
      return m_number;
    }

    public void SetDouble( double newNum )
    {
      m_number = newNum;
    }

    public static bool operator ==( Number a,Number b )
    {
      if( (object)a == null || (object)b == null )
        return (object)a == (object)b;
      // Follow the rule that null == null should be false even when a == b
      if( a.IsNull() || b.IsNull() )
        return false;

      return a.m_number == b.m_number;
    }

    public static bool operator !=( Number a,Number b )
    {
      // != also returns false when either side holds NoNumber, so such a value is neither equal
      // nor unequal to anything.
      if( (object)a == null || (object)b == null )
        return (object)a != (object)b;
      // Follow the rule that null == null should be false even when a == b
      if( a.IsNull() || b.IsNull() )
        return false;

      return !( a.m_number == b.m_number );
    }

    public static bool operator <( Number a,Number b )
    {
      // Every ordering operator returns false when either side is null, so !(a < b) does not imply
      // a >= b.
      if( a.IsNull() || b.IsNull() )
        return false;

      return a.m_number < b.m_number;
    }

    public static bool operator >( Number a,Number b )
    {
      if( a.IsNull() || b.IsNull() )
        return false;

      return a.m_number > b.m_number;
    }

    public static bool operator <=( Number a,Number b )
    {
      if( a.IsNull() || b.IsNull() )
        return false;

      return a.m_number <= b.m_number;
    }

    public static bool operator >=( Number a,Number b )
    {
      if( a.IsNull() || b.IsNull() )
        return false;

      return a.m_number >= b.m_number;
    }

    public static Number operator -( Number a )
    {
      if( a.IsNull() )
        return new Number( NoNumber );

      return new Number( -(a.m_number) );
    }

    public static Number operator +( Number a,Number b )
    {
      if( a.IsNull() || b.IsNull() )
        return new Number( NoNumber );

      return new Number( a.m_number + b.m_number );
    }

    public static Number operator -( Number a,Number b )
    {
      if( a.IsNull() || b.IsNull() )
        return new Number( NoNumber );

      return new Number( a.m_number - b.m_number );
    }

    public static Number operator *( Number a,Number b )
    {
      if( a.IsNull() || b.IsNull() )
        return new Number( NoNumber );

      return new Number( a.m_number * b.m_number );
    }

    public static Number operator /( Number a,Number b )
    {
      // Throw an exception in this case because the nearly semantics
      // for this are defined oddly in the spec.
      if( b.m_number == 0.0 )
        throw new EVMEDEX_DIVZERO( 0 );

      if( a.IsNull() || b.IsNull() )
        return new Number( NoNumber );

      return new Number( a.m_number / b.m_number );
    }

    public override bool Equals( object obj )
    {
      if( !(obj is Number) ) return false;
      return Equals( (Number)obj );
    }

    private bool Equals( Number other )
    {
      if( IsNull() || other.IsNull() )
        return false;
      return m_number == other.m_number;
    }

    public override int GetHashCode()
    {
      // A constant hash stays consistent with Equals for every value, null ones included.
      return 0;
    }
  }
}
