/*
 * A value type holding five integer counters that can be reset together, summed field by field and
 * compared for equality across all five fields.
 */
using System;

namespace EvmeDex.Platform.Answers
{
public struct SAnsdCnts : IEquatable<SAnsdCnts> {
	public int _ansdCnt, _unansdCnt, _unansdOptCnt, _unansdReqCnt, _grpdFalseCnt;

	public void Clear() {
		_ansdCnt = _unansdCnt = _unansdOptCnt = _unansdReqCnt = _grpdFalseCnt = 0;
	}

	/// <summary>
	/// Starts from a copy of a and adds each counter of b, so neither operand changes; for example
	/// (1,2,0,2,0) plus (3,0,1,0,1) gives (4,2,1,2,1).
	/// </summary>
	public static SAnsdCnts operator+(SAnsdCnts a, SAnsdCnts b) {
		SAnsdCnts c = a;
		c._ansdCnt += b._ansdCnt;
		c._unansdCnt += b._unansdCnt;
		c._unansdOptCnt += b._unansdOptCnt;
		c._unansdReqCnt += b._unansdReqCnt;
		c._grpdFalseCnt += b._grpdFalseCnt;
		return c;
	}

	#region Equality
	public override bool Equals(object obj) {
		// Any argument that is not this struct, including null, returns false before the unboxing
		// cast.
		if (!(obj is SAnsdCnts)) {
			return false;
		}
		return Equals((SAnsdCnts)obj);
	}

	public bool Equals(SAnsdCnts other) {
		return _ansdCnt == other._ansdCnt && _unansdCnt == other._unansdCnt && _unansdOptCnt == other._unansdOptCnt && _unansdReqCnt == other._unansdReqCnt && _grpdFalseCnt == other._grpdFalseCnt;
	}

	public override int GetHashCode() {
		return 0;
	}

	public static bool Equals(SAnsdCnts a, SAnsdCnts b) {
		return a.Equals(b);
	}

	public static bool operator ==(SAnsdCnts a, SAnsdCnts b) {
		return Equals(a, b);
	}

	public static bool operator !=(SAnsdCnts a, SAnsdCnts b) {
		return !Equals(a, b);
	}
	#endregion Equality
}
}
