using System;
using EvmeDex.Platform.Utility;

namespace EvmeDex.Platform.Answers
    {   // AnswerKey
    //////////////////////////////////////////////////////////////////////////
    // Answer Key Component
    public sealed class AnswerKey : IEquatable<AnswerKey>, IComparable<AnswerKey>
           {    // AnswerKey Component
           //////////////////////////////////////////////////////////////////
           // AnswerKey Public Ctor and Dtor
           public AnswerKey()
                  {    // AnswerKey
                  // A default key has an empty name and an Undefined value type.
                  _name = string.Empty;
                  _valType = ValType.Undefined;
                  _nameFromCmpFile = false;
                  _shortName = string.Empty;
                  _attemptedShortNameGen = false;
                  }    // AnswerKey
           //
           public AnswerKey(string name, ValType valType, bool nameFromCmpFile = false)
                  {    // AnswerKey
                  // Names are capped at 100 characters here, as in SetName.
                  _name = Util.Clip(name, Answer.ANSWER_KEY_LENGTH);
                  _valType = valType;
                  _nameFromCmpFile = false;
                  _shortName = string.Empty;
                  // The short name is derived on the first Compare, not here.
                  _attemptedShortNameGen = false;
                  }    // AnswerKey
           //////////////////////////////////////////////////////////////////
           // Public Methods
           // Comparison methods, allow answer keys to be compared to one another
           public int Compare(AnswerKey right)
                  { // Compare
                  // Keys order first by value type, then by name. Keys of different types never
                  // compare equal, even with the same name.
                  AnswerKey left;
                  left = this;
                  //
                  // First compare based on answer type:
                  if (left._valType < right._valType)
                         return -1;
                  else
                         if (left._valType > right._valType)
                                return 1;
                  // If we didn't bail on Valtype comparison, we need to do a string comparison:
                  int         retVal;
                  // Compare the left answer name to the right.
                  retVal = string.Compare(left._name, right._name, StringComparison.Ordinal);
                  // The comparison is ordinal, so "Name" and "name" are different keys and sort by
                  // character code.
                  if (retVal == 0)
                         return 0;
                    
                  // If shortname wasn't generated yet, generate them
                  // Generate shortname for new answer if it's needed
                  left.CreateShortName();
                  // Compare based on shortname of left to name of right
                  int         secRetVal = 0;
                  // CreateShortName caches its result on both keys, so Compare changes object
                  // state. This step is skipped while the short name is empty.
                  if (!string.IsNullOrEmpty(left._shortName))
                         {   // has shortname
                         secRetVal = string.Compare(left._shortName, right._name, StringComparison.Ordinal);
                         if (secRetVal == 0)
                                return 0;
                         }   // has shortname
                             //
                  // Generate shortname for new answer if it's needed
                  right.CreateShortName();
                  // Compare based on shortname of right to name of left
                  int         thirdRetVal = 0;
                  if (!string.IsNullOrEmpty(right._shortName))
                         {   // has shortname
                         thirdRetVal = string.Compare(left._name, right._shortName, StringComparison.Ordinal);
                         if (thirdRetVal == 0)
                                return 0;
                         }   // has shortname
                             //
                             // Compare based on shortnames, if they exist
                  if (!string.IsNullOrEmpty(left._shortName) && !string.IsNullOrEmpty(right._shortName))
                         {
                         // Once both keys have short names, these decide the order in place of the
                         // full names.
                         return string.Compare(left._shortName, right._shortName, StringComparison.Ordinal);
                         }
                  else if (!string.IsNullOrEmpty(left._shortName))
                         return secRetVal;
                  else if (!string.IsNullOrEmpty(right._shortName))
                         return thirdRetVal;
                  
                  
                  // Return value at query 
                  return retVal;
                  }    // Compare
           //
           // Overload Equals
           public override bool Equals(object obj)
                  { // Equals
                  // Any object that is not an AnswerKey becomes null here and compares unequal.
                  return Equals(obj as AnswerKey);
                  }	// Equals
           //
           // Custom compare to see if keys are equal 
           public bool Equals(AnswerKey other)
                  { // Equals
                  // If passed NULL parameter, we don't equal
                  if (other is null)
                         return false;
                  //
                  // If we're comparing to a reference, see if it's pointing
                  // to ourselves
                  if (ReferenceEquals(this, other))
                         return true;
                  //
                  AnswerKey left = this;
                  // Equality is exactly Compare returning 0, so it also requires the same value
                  // type.
                  AnswerKey right = other;
                  // Return value of compare
                  return left.Compare(right) == 0;
                  }	// Equals
           //
           // Returns a hash code as derived from the name
           public override int GetHashCode()
                  { // GetHashCode
                  // Only the name is hashed, so keys with the same name and different types share
                  // a hash but are unequal.
                  return _name.GetHashCode();
                  }	// GetHashCode
           //
           // Static method so that two keys can be compared directly
           public static bool Equals(AnswerKey a, AnswerKey b)
                  { // Equals
                  if (!(a is null))
                           return a.Equals(b);
                  // Two nulls are equal; null and non-null are not.
                  return (b is null) ? true : false;
                  }	// Equals
           //
           public static bool operator ==(AnswerKey a, AnswerKey b) => Equals(a, b);

           //
           public static bool operator !=(AnswerKey a, AnswerKey b) => !Equals(a, b);

           public int CompareTo(AnswerKey other)
                  {
                  // Sorting uses Compare: by value type first, then by ordinal name.
                  return this.Compare(other);
                  }
           //
           //////////////////////////////////////////////////////////////////
           // Public Name property
           public string Name
                  {
                  get { return _name; }
                  }

           public void SetName(string answerName, bool nameFromCmpFile = false)
                  {
                  _name = Util.Clip(answerName, Answer.ANSWER_KEY_LENGTH);  // Answer names have a non-trivial per-project cost,
                  _nameFromCmpFile = nameFromCmpFile;			// so we restrict their size.
                  // Clearing the short name and its flag makes the next Compare derive the short
                  // name from the new name instead of reusing the old one.
                  _shortName = string.Empty;
                  _attemptedShortNameGen = false;
                  }
           //
           //////////////////////////////////////////////////////////////////
           // Public Value Type property
           public ValType ValueType
                  {
                  get { return _valType; }
                  }

           public void SetValueType(ValType valType)
                  {
                  // A new type changes order and equality, so a key already held in a sorted
                  // collection would be out of place after this.
                  _valType = valType;
                  }
           //
           //////////////////////////////////////////////////////////////////
           // Private Helper Methods
           // Handles short name generation for answer names that are ansi only
           // and longer than 30 chars; the short name is left empty.
           private void CreateShortName()
                  { // CreateShortName
                  // If we already tried to generate a shortname, bail
                  if (_attemptedShortNameGen)
                         return;
                  // else, go ahead and generate.
                  _attemptedShortNameGen = true;
                  // Names that contain unicode chars or are 30 chars or shorter get no shortname.
                  if (!Util.IsAnsiOnly(_name))
                         return;
                  //
                  if (_name.Length <= Answer.OLD_ANSWER_KEY_LENGTH)
                         return;

                  _shortName = string.Empty;

                  return;
                  }	// CreateShortName
           //
           //////////////////////////////////////////////////////////////////
           // Private Data Members
           private string _name;
           private ValType _valType;
           private bool _nameFromCmpFile;
           private string _shortName;
           /// <summary>
           /// Set on the first CreateShortName call so its checks run at most once per name.
           /// SetName clears it.
           /// </summary>
           private bool _attemptedShortNameGen;
           //
           }    // AnswerKey Component
    //
    }   // AnswerKey
